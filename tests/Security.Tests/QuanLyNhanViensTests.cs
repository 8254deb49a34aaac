/*
 * Tests staff management. A helper inserts a user directly and links them to one permission group.
 * The first test checks the staff list and search by name and by login, and that a user outside
 * unit 1 sees only their own unit. It also covers NhanViens paging, locking and regrouping through
 * PUT, and single and bulk delete. The second test checks that SearchNhanVien matches surnames
 * without regard to case or tone marks, that each hit carries its group, and that a name changed
 * in the database is found after RefreshDataSearch.
 */
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class QuanLyNhanViensTests
    {
        private static NguoiDung User(string ho, NhomQuyen nhom)
        {
            // Every helper user gets the given name "An" and DonViId 1, and Insert sets nd.Id,
            // which the group link then uses.
            var nd = new NguoiDung { HoVaTenDem = ho, Ten = "An", DonViId = 1 };
            nd.Insert();
            new NguoiDungThuocNhomQuyen { NguoiDungId = nd.Id, NhomQuyenId = nhom.Id }.Insert();
            return nd;
        }

        [Fact]
        public void StaffAreListedLockedRegroupedAndDeleted()
        {
            NhomQuyen nq = new NhomQuyen { Ten = Unique("nq") }, nq2 = new NhomQuyen { Ten = Unique("nq") };
            nq.Insert(); nq2.Insert();
            NguoiDung a = User("A", nq), b = User("B", nq), c = User("C", nq);
            // Only a gets a NhanVien row, in department 1, which the NhanViens queries below look
            // up.
            new NhanVien { NguoiDungId = a.Id, PhongBanId = 1 }.Insert();

            var list = Get("api/v1/QuanLyNhanViens?search=null");
            Assert.Contains(list["ApiNhanViens"], u => (int)u["Id"] == a.Id);
            Assert.Contains(list["ApiDonVis"], d => (int)d["Id"] == 1);
            // Searching "admin" returns only user 1.
            Assert.Equal(new[] { 1 }, Get("api/v1/QuanLyNhanViens?search=admin")["ApiNhanViens"].Select(u => (int)u["Id"]));
            string tenDangNhap = Unique("tdn").Replace(" ", ""), ho = Unique("Hồ");
            // The new user is added with empty group, work-group and position lists.
            Post("api/v1/ThemNhanVien", new { ApiNguoiDung = new { TenDangNhap = tenDangNhap, MatKhau = "x", HoVaTenDem = ho, Ten = "Thêm" }, ApiNhomQuyens = new object[0], ApiNhomLamViecs = new object[0], ApiNhanVienChucVus = new object[0] });
            int moi = NDContext.NguoiDungs.Single("TenDangNhap = @0", tenDangNhap).Id.Value;
            // A part of the surname followed by the given name, and the login alone, each find
            // only the new user.
            foreach (var search in new[] { ho.Substring(4) + " Thêm", tenDangNhap })
                Assert.Equal(new[] { moi }, Get("api/v1/QuanLyNhanViens?search=" + Uri.EscapeDataString(search))["ApiNhanViens"].Select(u => (int)u["Id"]));
            var donVi = new PhongBan { Ten = Unique("dv"), Loai = "donvi" };
            donVi.Insert();
            var staff = new NguoiDung { Email = Guid.NewGuid().ToString("n") + "@test.local", DonViId = donVi.Id };
            staff.Insert();
            // A user in another unit sees only that unit in ApiDonVis.
            Assert.Equal(donVi.Id, (int)Get("api/v1/QuanLyNhanViens?search=null", Token(staff.Email))["ApiDonVis"].Single()["Id"]);
            var page = Get("api/v1/NhanViens?pageSize=5&filter=" + Uri.EscapeDataString("Id = " + a.Id));
            Assert.Equal(1, (int)page["ToTalRow"]);
            Assert.Equal(a.Id, (int)page["ApiNhanVien"].Single()["Id"]);
            Assert.Equal(1, (int)Get("api/v1/NhanViens/GetDSNhanVien?filter=" + Uri.EscapeDataString("NguoiDungId = " + a.Id)).Single()["PhongBanId"]);

            // The PUT body carries only Id, the lock flag and the new group. Afterwards the user's
            // single link points to nq2, so the old link to nq is gone.
            Put("api/v1/QuanLyNhanViens/" + a.Id, new { a.Id, KhongChoDangNhap = true, ApiNhomQuyens = new[] { new { nq2.Id } } });
            Assert.True(NDContext.NguoiDungs.Single(a.Id).KhongChoDangNhap);
            Assert.Equal(nq2.Id, NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", null, 0, a.Id).Single().NhomQuyenId);

            Delete("api/v1/QuanLyNhanViens/" + a.Id);
            // The bulk delete needs only the Id of each user.
            Post("api/v1/QuanLyNhanViens/XoaDanhSach", new[] { new { b.Id }, new { c.Id } });
            // A count of zero over the three ids shows the single delete and the bulk delete both
            // took effect.
            Assert.Equal(0, NDContext.NguoiDungs.Count("Id In (@0, @1, @2)", a.Id, b.Id, c.Id));
        }

        [Fact]
        public void SearchFindsUsersBySurnameWithTheirGroupsAndSeesRefreshedNames()
        {
            // The suffix keeps these surnames apart from names made by other tests and earlier
            // runs.
            string suffix = Guid.NewGuid().ToString("n").Substring(0, 8);
            var nq = new NhomQuyen { Ten = Unique("nq") };
            nq.Insert();
            // "Trần" and "Trân" differ only in the tone mark, and the "Lê" user should not match
            // either at first.
            NguoiDung tran = User("Trần" + suffix + " Văn", nq), tran2 = User("Trân" + suffix + " Thị", nq), other = User("Lê" + suffix, nq);
            // Each hit must carry exactly one group, nq. Ids are sorted so they compare with
            // arrays sorted by id.
            Func<string, int?[]> search = s => Post("api/v1/QuanLyNhanViens/SearchNhanVien", new { StringSearch = s })["ListApiNhanViens"]
                .Select(u => { Assert.Equal(nq.Ten, (string)u["ApiNhomQuyens"].Single()["Ten"]); return (int?)u["Id"]; }).OrderBy(i => i).ToArray();

            Assert.Equal(new[] { tran.Id }, search("Trần" + suffix));
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/v1/QuanLyNhanViens/SearchNhanVien", new { StringSearch = "Trần" + suffix }, null).Status);
            // Lower-case "tran" without marks matches both Trần and Trân.
            Assert.Equal(new[] { tran.Id, tran2.Id }, search("tran" + suffix));
            // Adding "thi" narrows the result to the user whose middle name is Thị.
            Assert.Equal(new[] { tran2.Id }, search("tran" + suffix + " thi"));
            var tran3 = User("Trần" + suffix, nq);
            // A user inserted after the earlier searches shows up in the next search.
            Assert.Equal(new[] { tran.Id, tran3.Id }, search("Trần" + suffix));

            other.HoVaTenDem = "Trần" + suffix;
            other.Update();
            // other's surname was changed with a direct Update, and the test calls
            // RefreshDataSearch before it expects the search to include that user.
            Get("api/v1/QuanLyNhanViens/RefreshDataSearch", null);
            Assert.Equal(new[] { tran.Id, other.Id, tran3.Id }, search("Trần" + suffix));
        }
    }
}
