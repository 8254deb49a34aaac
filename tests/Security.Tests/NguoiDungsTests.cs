/*
 * Tests single-user endpoints on the Org fixture: the new-user template, reading one user, create
 * and update validation, the password change, logout history, and adding and removing permission
 * and work groups. AssertError expects a 500 whose body contains the given message.
 */
using Newtonsoft.Json.Linq;
using PSC.UseFul;
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class NguoiDungsTests
    {
        /// <summary>
        /// Matches the message with Contains, so the body may carry more text around it.
        /// </summary>
        private static void AssertError(TestHost.Response r, string message)
        {
            Assert.Equal(HttpStatusCode.InternalServerError, r.Status);
            Assert.Contains(message, r.Text);
        }

        [Fact]
        public void NewUserTemplateAndOneUserWithGroupsAndDepartment()
        {
            var o = new NguoiDungsListTests.Org();
            // An empty id returns a template with no Id and a first-login password change. Its
            // department is D1 with parent unit U, while the administrator's own unit is 1.
            var moi = Get("api/v1/NguoiDungs?id=&donViId=" + o.U + "&phongBanId=" + o.D1);
            Assert.Null((int?)moi["Id"]);
            Assert.True((bool)moi["DoiMatKhauKhiDangNhapLanDau"]);
            Assert.Equal(o.D1, (int)moi["ThuocPhongBan"]["Id"]);
            Assert.Equal(o.U, (int)moi["ThuocPhongBan"]["ThuocDonVi"]["Id"]);
            Assert.Equal(1, (int)moi["ThuocDonVi"]["Id"]);
            // outside Administrators the template's unit is the user's own
            Assert.Equal(o.U, (int)Get("api/v1/NguoiDungs?id=", Token(o.EmailB))["ThuocDonVi"]["Id"]);
            // Reading a user without a token is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/NguoiDungs/" + o.A, null, null).Status);

            var a = Get("api/v1/NguoiDungs/" + o.A);
            Assert.Equal(o.EmailA, (string)a["Email"]);
            // Href ends with the lower-case route and the user id.
            Assert.EndsWith("/nguoidungs/" + o.A, (string)a["Href"]);
            Assert.Equal(o.Nq, (int)a["DanhSachNhomQuyenCuaNguoiDung"].Single()["Id"]);
            Assert.Equal(o.Nlv, (int)a["DanhSachNhomLamViecCuaNguoiDung"].Single()["Id"]);
            Assert.Equal(o.Cv, (int)a["DanhSachThongTinNhanVienCuaNguoiDung"].Single()["ChucVuId"]);
            Assert.Equal(o.D1, (int)a["ThuocPhongBan"]["Id"]);
        }

        [Fact]
        public void CreateNeedsAUnitAndAFreeLoginName()
        {
            string email = NguoiDungsListTests.Mail();
            // A body with only email, login, name and unit is enough. The stored row gets the
            // default avatar path.
            var body = new JObject { ["Email"] = email, ["TenDangNhap"] = email, ["Ten"] = "Tạo", ["DonViId"] = 1, ["DanhSachThongTinNhanVienCuaNguoiDung"] = new JArray() };
            int id = (int)Post("api/v1/NguoiDungs", body)["Id"];
            var row = NDContext.NguoiDungs.Single(id);
            Assert.Equal(email, row.Email);
            Assert.Equal("/App/assets/img/avatars/imagedefault.png", row.Photo);

            // Posting the same body again is refused because the login name is taken.
            AssertError(Send("POST", "api/v1/NguoiDungs", body), "Tên đăng nhập đã được sử dụng");
            body["TenDangNhap"] = null;
            // With the login cleared the duplicate check no longer applies, and the missing unit
            // is reported instead.
            body["DonViId"] = null;
            AssertError(Send("POST", "api/v1/NguoiDungs", body), "Vui lòng chọn đơn vị trực thuộc");

            // D1 already has its representative (A): another member may join, another representative may not
            var o = new NguoiDungsListTests.Org();
            var nhanVien = new JObject { ["PhongBan"] = new JObject { ["Id"] = o.D1 }, ["NguoiDaiDienPB"] = false };
            body = new JObject { ["Email"] = NguoiDungsListTests.Mail(), ["Ten"] = "Thành viên", ["DonViId"] = o.U, ["DanhSachThongTinNhanVienCuaNguoiDung"] = new JArray(nhanVien) };
            Assert.NotNull((int?)Post("api/v1/NguoiDungs", body)["Id"]);
            body["Email"] = NguoiDungsListTests.Mail();
            // The same staff entry is flipped to representative and sent with a fresh email. It is
            // refused because A already represents D1.
            nhanVien["NguoiDaiDienPB"] = true;
            AssertError(Send("POST", "api/v1/NguoiDungs", body), "đã là người đại diện cho phòng này rồi");
        }

        [Fact]
        public void UpdateChangesThePasswordOnlyWithTheRightOldOne()
        {
            var o = new NguoiDungsListTests.Org();
            var nd = NDContext.NguoiDungs.Single(o.A);
            // The stored password is set directly to the MD5 of "cu".
            nd.MatKhau = "cu".AsEncodeMD5();
            nd.Update();
            var a = (JObject)Get("api/v1/NguoiDungs/" + o.A);
            a["Ten"] = "Đổi";
            a["UpdatePasss"] = true;
            // The new password is sent already hashed and the old one in plain text. The wrong old
            // one is refused and the stored hash stays unchanged.
            a["MatKhau"] = "moi".AsEncodeMD5();
            a["MatKhauCu"] = "sai";
            AssertError(Send("PUT", "api/v1/NguoiDungs/" + o.A, a), "Mật khẩu cũ không chính xác");
            Assert.Equal("cu".AsEncodeMD5(), NDContext.NguoiDungs.Single(o.A).MatKhau);

            a["MatKhauCu"] = "cu";
            Put("api/v1/NguoiDungs/" + o.A, a);
            nd = NDContext.NguoiDungs.Single(o.A);
            Assert.Equal("moi".AsEncodeMD5(), nd.MatKhau);
            Assert.Equal("Đổi", nd.Ten);

            a["UpdatePasss"] = false;
            // Setting SoCCCD and then sending null clears it again.
            a["SoCCCD"] = "046090001234";
            Put("api/v1/NguoiDungs/" + o.A, a);
            a["SoCCCD"] = null;
            Put("api/v1/NguoiDungs/" + o.A, a);
            Assert.Null(NDContext.NguoiDungs.Single(o.A).SoCCCD);

            a["UpdatePasss"] = false;
            // Taking B's email is refused.
            a["Email"] = o.EmailB;
            AssertError(Send("PUT", "api/v1/NguoiDungs/" + o.A, a), "Email đã được sử dụng");
            a["Email"] = o.EmailA;
            a["TenDangNhap"] = "dn-" + o.EmailB;
            // B's login is set directly in the database so that A's update to the same login is
            // refused.
            NDContext.Execute("update NguoiDung set TenDangNhap = @0 where Id = @1", "dn-" + o.EmailB, o.B);
            AssertError(Send("PUT", "api/v1/NguoiDungs/" + o.A, a), "Tên đăng nhập đã được sử dụng");
        }

        [Fact]
        public void LogoutWritesTheHistoryEntry()
        {
            var o = new NguoiDungsListTests.Org();
            // A's token is used, and exactly one "Đăng xuất" history row is written for A. Without
            // a token the call is refused.
            Assert.True((bool)Post("api/v1/NguoiDungs/Logout", null, Token(o.EmailA)));
            Assert.Equal(1, NDContext.Scalar("select count(*) from LichSuNguoiDung where NguoiDungId = @0 and ThucHien = @1", o.A, "Đăng xuất"));
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/v1/NguoiDungs/Logout", null, null).Status);
        }

        [Fact]
        public void PermissionAndWorkGroupsAreAddedOnceAndRemoved()
        {
            var o = new NguoiDungsListTests.Org();
            var nq = new[] { new { NguoiDungId = o.E, NhomQuyenId = o.Nq } };
            var nlv = new[] { new { NguoiDungId = o.E, NhomLamViecId = o.Nlv } };
            // Each add is sent twice, and the counts stay at one, so repeated adds create no
            // duplicate rows.
            for (int i = 0; i < 2; i++)
            {
                Post("api/v1/NguoiDungs/HieuChinhNguoiDungNhomQuyens?loai=them", nq);
                Post("api/v1/NguoiDungs/HieuChinhNguoiDungThamGiaNhoms?loai=them", nlv);
            }
            Assert.Equal(1, NDContext.NguoiDungThuocNhomQuyens.Count("NguoiDungId = @0 and NhomQuyenId = @1", o.E, o.Nq));
            Assert.Equal(1, NDContext.NguoiDungThamGiaNhoms.Count("NguoiDungId = @0 and NhomLamViecId = @1", o.E, o.Nlv));

            // Removal deletes E's rows only; A's membership of Nq is still there.
            Post("api/v1/NguoiDungs/HieuChinhNguoiDungNhomQuyens?loai=xoa", nq);
            Post("api/v1/NguoiDungs/HieuChinhNguoiDungThamGiaNhoms?loai=xoa", nlv);
            Assert.Equal(0, NDContext.NguoiDungThuocNhomQuyens.Count("NguoiDungId = @0", o.E));
            Assert.Equal(0, NDContext.NguoiDungThamGiaNhoms.Count("NguoiDungId = @0", o.E));
            Assert.Equal(1, NDContext.NguoiDungThuocNhomQuyens.Count("NguoiDungId = @0", o.A));
        }
    }
}
