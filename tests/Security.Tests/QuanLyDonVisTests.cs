/*
 * Drives one department through the QuanLyDonVis API. It creates the department under unit 1 and
 * finds it by a name filter. It then checks that calls without a token are refused and renames it.
 * Last, it looks it up as a receiving unit and deletes it, using the existence query before and
 * after the delete.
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
    public class QuanLyDonVisTests
    {
        [Fact]
        public void DepartmentsAreCreatedListedChangedAndDeleted()
        {
            string ten = Unique("Phòng");
            Post("api/v1/QuanLyDonVis", new { Ten = ten, Loai = "phong", PhongBanParentId = 1 });
            // The filter holds spaces and quotes, so it is escaped for the query string.
            string filter = Uri.EscapeDataString("Ten = '" + ten + "'");
            var list = Get("api/v1/QuanLyDonVis?filter=" + filter);
            Assert.Equal(1, (int)list["ToTalRow"]);
            var pb = (JObject)list["ApiPhongBans"].Single();
            int id = (int)pb["Id"];
            // No Photo was posted, so this path is the default the service fills in.
            Assert.Equal("/temp/phongban.jpg", (string)pb["Photo"]);
            Assert.Equal(1, (int)pb["PhongBanParentId"]);
            // With a null token, both create and delete answer 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/v1/QuanLyDonVis", new { Ten = ten, Loai = "phong" }, null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("DELETE", "api/v1/QuanLyDonVis/" + id, null, null).Status);

            pb["Ten"] = ten + " mới";
            Put("api/v1/QuanLyDonVis/" + id, pb);
            Assert.Equal(ten + " mới", NDContext.PhongBans.Single(id).Ten);
            // The PUT body came from the list, and Loai still holds "phong" afterwards.
            Assert.Equal("phong", NDContext.PhongBans.Single(id).Loai);
            Assert.Equal(id, (int)Get("api/v1/quanlydonvis/GetDonViTiepNhan?donViTiepNhanId=" + id).Single()["Id"]);

            // This check goes through the phongbans route with no token, and shows true before the
            // delete and false after it.
            string exists = "api/v1/phongbans/KiemTraPhongBanNayDaCoChua?filter=" + Uri.EscapeDataString("Id = " + id);
            Assert.True((bool)Get(exists, null));
            Delete("api/v1/QuanLyDonVis/" + id);
            Assert.False((bool)Get(exists, null));
        }
    }
}
