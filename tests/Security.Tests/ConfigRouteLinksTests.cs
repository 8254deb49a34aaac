/*
 * Covers the table of app route links. A link is added, found in the full list, looked up through
 * the per-app map, edited, refused when its name is blank, and deleted. The link is built from
 * Unique so the rows can be found with a LIKE on AppLink.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ConfigRouteLinksTests
    {
        [Fact]
        public void RouteLinksAreAddedListedByAppEditedAndDeleted()
        {
            // Spaces are removed so the generated value can serve as a host name.
            string link = "http://" + Unique("ketqua").Replace(" ", "") + ".local";
            Post("api/v1/CauHinhToanUngDung/AddConfigRouteLink", new { AppName = "KetQua", AppLink = link, AppApiLink = link + "/api" });
            var row = (JObject)Get("api/v1/CauHinhToanUngDung/GetConfigRouteLink").Single(t => (string)t["AppLink"] == link);
            int id = (int)row["Id"];
            // GetConfigLink returns an object keyed by app name. Here TTHCApp comes back as JSON
            // null.
            var apps = Get("api/v1/CauHinhToanUngDung/GetConfigLink", null);
            Assert.Equal(link, (string)apps["KetQua"]["AppLink"]);
            Assert.Equal(JTokenType.Null, apps["TTHCApp"].Type);

            row["AppLink"] = link + "/moi";
            Put("api/v1/CauHinhToanUngDung/EditConfigRouteLink", row);
            Assert.Equal(link + "/moi", NDContext.ConfigRouteLinks.Single(id).AppLink);
            var blank = Send("PUT", "api/v1/CauHinhToanUngDung/EditConfigRouteLink", new { Id = id, AppName = " " });
            Assert.Equal(HttpStatusCode.InternalServerError, blank.Status);
            Assert.Equal("Vui lòng nhập tên", blank.Text);
            Assert.Equal("Vui lòng nhập tên", Send("POST", "api/v1/CauHinhToanUngDung/AddConfigRouteLink", new { AppLink = link }).Text);
            // The count stays at 1. The refused add inserted nothing, and the refused edit did not
            // blank AppLink, which would have dropped the row from this LIKE match.
            Assert.Equal(1, NDContext.ConfigRouteLinks.Count("AppLink LIKE @0", link + "%"));

            Delete("api/v1/CauHinhToanUngDung/DeleteConfigRouteLink?id=" + id);
            Assert.Null(NDContext.ConfigRouteLinks.Single(id));
        }
    }
}
