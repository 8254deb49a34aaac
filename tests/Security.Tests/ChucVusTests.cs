/*
 * Exercises the positions (ChucVu) API. It covers paging order, search by name, update through the
 * Href taken from a listing, and deletion one at a time or as a list. It also checks the refusal
 * of blank names, the name-existence check, and the 401 reply when no token is sent. Names are
 * built from Unique, and the filters match on that part so only the rows made here are counted.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ChucVusTests
    {
        [Fact]
        public void PositionsArePagedNewestFirstAndChangedThroughTheirHref()
        {
            string u = Unique("phòng"), a = "Trưởng " + u, b = "Phó " + u;
            Post("api/v1/ChucVus", new { Ten = a });
            Post("api/v1/ChucVus", new { Ten = b });
            // Two rows match. With pageSize 1, page 2 holds a, the first one posted, so the list
            // is newest first: page 1 holds b and page 2 holds a.
            var page = Get("api/v1/ChucVus?pageSize=1&page=2&filter=" + Uri.EscapeDataString("Ten LIKE '%" + u + "'"));
            Assert.Equal(2, (int)page["TotalRow"]);
            var first = page["ApiChucVus"].Single();
            Assert.Equal(a, (string)first["Ten"]);
            int id = (int)first["Id"];

            var found = Get("api/v1/ChucVus/GetDSChucVu?expand=" + Uri.EscapeDataString(u), null);
            // Both names are sorted before comparing, so the order of the reply does not matter.
            // "Phó …" sorts before "Trưởng …", which gives { b, a }.
            Assert.Equal(new[] { b, a }, found.Select(t => (string)t["Ten"]).OrderBy(t => t));

            // The PUT body carries the Href from the listing together with the new name.
            Put("api/v1/ChucVus/" + id, new { Href = (string)first["Href"], Ten = a + " mới" });
            Assert.Equal(a + " mới", NDContext.ChucVus.Single(id).Ten);
            Delete("api/v1/ChucVus/" + id);
            Assert.Null(NDContext.ChucVus.Single(id));

            // A name made only of a space is refused with 500, and the message comes back as plain
            // text.
            var blank = Send("POST", "api/v1/ChucVus", new { Ten = " " });
            Assert.Equal(HttpStatusCode.InternalServerError, blank.Status);
            Assert.Equal("Vui lòng nhập tên", blank.Text);
        }

        [Fact]
        public void PositionRulesListAllWithoutPagingCheckNamesAndDeleteLists()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/ChucVus", null, null).Status);
            string u = Unique("Chức vụ");
            int id = new ChucVu { Ten = u }.Insert();

            // Without pageSize, TotalRow is 0 but every position is still returned, along with
            // ApiDonVis, which includes unit 1.
            var all = Get("api/v1/ChucVus");
            Assert.Equal(0, (int)all["TotalRow"]);
            Assert.Contains(all["ApiChucVus"], t => (int)t["Id"] == id);
            Assert.Contains(all["ApiDonVis"], t => (int)t["Id"] == 1);

            string exists = "api/v1/chucvus/KiemTraChucVuNayDaCoChua?filter=" + Uri.EscapeDataString("Ten = '" + u + "'");
            Assert.True((bool)Get(exists, null));
            // An empty name on PUT is refused, and the stored name is left unchanged.
            var put = Send("PUT", "api/v1/ChucVus/" + id, new { Href = "x/" + id, Ten = "" });
            Assert.Equal("Vui lòng nhập tên", put.Text);
            Assert.Equal(u, NDContext.ChucVus.Single(id).Ten);

            // XoaDanhSach takes an array of rows in the shape GET returns. After it runs, the
            // existence check turns false.
            Post("api/v1/chucvus/XoaDanhSach", new[] { Get("api/v1/ChucVus/" + id) });
            Assert.False((bool)Get(exists, null));
        }
    }
}
