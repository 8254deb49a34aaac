/*
 * Tests the customer endpoints: creating persons and organisations, listing with filters,
 * searching by ID number or tax code, updating, checking a password and soft deletion. Person and
 * Organisation build request bodies that pass validation, and the second test knocks out one
 * detail per body to check that the API refuses it.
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
    public class KhachHangsTests
    {
        /// <summary>
        /// Twelve hex characters from a fresh Guid, used as the ID number or tax code so they don't
        /// clash with rows from other runs.
        /// </summary>
        private static string Number() { return Guid.NewGuid().ToString("n").Substring(0, 12); }

        /// <summary>
        /// Every detail a person customer needs. The second test removes or duplicates these one at
        /// a time to show the API refuses each case.
        /// </summary>
        private static JObject Person(string soCMND)
        {
            return JObject.FromObject(new { Ten = Unique("Khách"), SoCMND = soCMND, DiaChi = "Huế", SoDT = "0905", TenDangNhap = Unique("kh"), MatKhau = "x" });
        }

        private static JObject Organisation(string maSoThue)
        {
            var o = Person(null);
            o["IsToChuc"] = true;
            o["NDD_Ten"] = "Nguyễn Văn A";
            o["MaSoThue"] = maSoThue;
            return o;
        }

        [Fact]
        public void CustomersAreCreatedFoundUpdatedAndDeleted()
        {
            string cmnd = Number(), mst = Number();
            int id = (int)Post("api/v1/KhachHangs", Person(cmnd), null)["Id"];
            int org = (int)Post("api/v1/KhachHangs", Organisation(mst), null)["Id"];
            // Created customers are stored with Loai "khachhang".
            Assert.Equal("khachhang", NDContext.NguoiDungs.Single(org).Loai);

            string byCMND = "api/v1/KhachHangs?filter=" + Uri.EscapeDataString("SoCMND = '" + cmnd + "'");
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", byCMND, null, null).Status);
            var list = Get(byCMND);
            Assert.Equal(1, (int)list["ToTalRow"]);
            Assert.Equal(id, (int)list["ApiKhachHangs"].Single()["Id"]);
            // Adding "OR TenDangNhap = 'admin'" to the filter still returns only this customer, so
            // the admin row is not reached through the filter.
            list = Get("api/v1/KhachHangs?filter=" + Uri.EscapeDataString("SoCMND = '" + cmnd + "' OR TenDangNhap = 'admin'"));
            Assert.Equal(id, (int)list["ApiKhachHangs"].Single()["Id"]);
            // The query parameter is spelt "keywork", which is the name the endpoint reads.
            string search = "api/v1/KhachHangs/GetThongTinKhachHang?type=SoCMND&keywork=" + cmnd;
            Assert.Equal(id, (int)Get(search).Single()["Id"]);
            Assert.Equal(org, (int)Get("api/v1/KhachHangs/GetThongTinKhachHang?type=MaSoThue&keywork=" + mst).Single()["Id"]);

            var row = (JObject)Get("api/v1/KhachHangs/" + id);
            row["DiaChi"] = "Đà Nẵng";
            row["Loai"] = null;
            Put("api/v1/KhachHangs/" + id, row);
            Assert.Equal("Đà Nẵng", NDContext.NguoiDungs.Single(id).DiaChi);
            Assert.Equal("khachhang", NDContext.NguoiDungs.Single(id).Loai);

            // The check against user 1 is case-sensitive: "Admin@123" passes and "admin@123"
            // fails.
            Assert.True((bool)Post("api/v1/KhachHangs/CheckPassword", new { Id = 1, MatKhauCu = "Admin@123" }));
            Assert.False((bool)Post("api/v1/KhachHangs/CheckPassword", new { Id = 1, MatKhauCu = "admin@123" }));

            // A plain user, not a customer. Deleting it through the customer route returns 500 and
            // leaves DaXoa unset.
            int staff = new NguoiDung { Email = Unique("nv").Replace(" ", "") + "@x.local", DonViId = 1 }.Insert();
            Assert.Equal(HttpStatusCode.InternalServerError, Send("DELETE", "api/v1/KhachHangs/" + staff).Status);
            Assert.NotEqual(true, NDContext.NguoiDungs.Single(staff).DaXoa);
            // Deletion is soft: the row stays and DaXoa becomes true.
            Delete("api/v1/KhachHangs/" + id);
            Assert.True(NDContext.NguoiDungs.Single(id).DaXoa);
            // DeleteList takes an array of full customer rows as fetched by GET.
            Post("api/v1/KhachHangs/DeleteList", new[] { Get("api/v1/KhachHangs/" + org) });
            Assert.True(NDContext.NguoiDungs.Single(org).DaXoa);
        }

        [Fact]
        public void MissingOrTakenDetailsAreRefused()
        {
            string cmnd = Number(), mst = Number();
            var taken = Person(cmnd);
            Post("api/v1/KhachHangs", taken);
            Post("api/v1/KhachHangs", Organisation(mst));
            string other = Number();
            var noCMND = Person(null);
            var sameLogin = Person(other); sameLogin["TenDangNhap"] = taken["TenDangNhap"];
            var noPassword = Person(other); noPassword["MatKhau"] = null;
            var noAddress = Person(other); noAddress["DiaChi"] = "";
            var noRepresentative = Organisation(Number()); noRepresentative["NDD_Ten"] = null;
            // The seven bodies are: no ID number, a duplicate ID number, a duplicate login, no
            // password, an empty address, no representative and a duplicate tax code. Each one
            // must return 500.
            foreach (var body in new[] { noCMND, Person(cmnd), sameLogin, noPassword, noAddress, noRepresentative, Organisation(mst) })
            {
                var r = Send("POST", "api/v1/KhachHangs", body);
                Assert.Equal(HttpStatusCode.InternalServerError, r.Status);
                // The 500 must carry a message other than the connection-failure text.
                Assert.NotEqual("Không kết nối được máy chủ", r.Text);
            }
            // None of the refused bodies that used the number "other" was stored.
            Assert.Equal(0, NDContext.NguoiDungs.Count("SoCMND = @0", other));

            // A valid customer with "other" is created, then given the taken ID number. The update
            // is refused and the stored value is unchanged.
            var second = (JObject)Get("api/v1/KhachHangs/" + (int)Post("api/v1/KhachHangs", Person(other))["Id"]);
            second["SoCMND"] = cmnd;
            Assert.Equal(HttpStatusCode.InternalServerError, Send("PUT", "api/v1/KhachHangs/" + second["Id"], second).Status);
            Assert.Equal(other, NDContext.NguoiDungs.Single((int)second["Id"]).SoCMND);
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/KhachHangs/CheckPassword", new { Id = -1, MatKhauCu = "x" }).Status);
        }
    }
}
