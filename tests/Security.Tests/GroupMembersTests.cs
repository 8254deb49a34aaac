/*
 * Tests adding, listing and removing members of permission groups (NhomQuyen) and work groups
 * (NhomLamViec) through two parallel sets of endpoints. NewUser makes a user with an employee row
 * in a fresh department, so the member listing can show that department's name. AssertMembers
 * checks the response shape both group types share: one member in the list, and that member absent
 * from the non-members while user 1 is present. Each test then deletes the membership and checks
 * the link table is empty for the group.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class GroupMembersTests
    {
        /// <summary>A user working in a new department; returns the user's Id and the department's name.</summary>
        private static int NewUser(out string phongBan)
        {
            phongBan = Unique("Dept");
            // The department has Loai "phong" and sits under parent 1.
            int pb = new PhongBan { Ten = phongBan, Loai = "phong", PhongBanParentId = 1 }.Insert();
            int id = new NguoiDung { Email = Unique("u").Replace(" ", "") + "@x.local", DonViId = 1 }.Insert();
            // The NhanVien row links the user to the department. AssertMembers expects to find
            // this department as the member's ApiPhongBans.
            new NhanVien { NguoiDungId = id, PhongBanId = pb }.Insert();
            return id;
        }

        private static void AssertMembers(JToken rs, string listKey, string outKey, int member, string phongBan)
        {
            var api = rs[listKey];
            // totalLength is 1 even though an Id of -1 was also posted, so the unknown Id added no
            // member.
            Assert.Equal(1, (int)rs["totalLength"]);
            var m = api["ApiNguoiDungPhongBans"].Single();
            // Members are matched by the trailing "/id" of their Href.
            Assert.EndsWith("/" + member, (string)m["ApiNguoiDung"]["Href"]);
            Assert.Equal(phongBan, (string)m["ApiPhongBans"].Single()["Ten"]);
            var others = rs[outKey].Select(u => (string)u["Href"]).ToList();
            Assert.DoesNotContain(others, h => h.EndsWith("/" + member));
            Assert.Contains(others, h => h.EndsWith("/1"));
        }

        [Fact]
        public void PermissionGroupMembersAreAddedListedAndRemoved()
        {
            string ten = Unique("Group");
            int nhom = new NhomQuyen { Ten = ten }.Insert();
            int user = NewUser(out string phongBan);
            // A GET to the add route returns 405, and the count below shows it added nothing.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Send("GET", "NguoiDungThuocNhomQuyen/AddNguoiDung?idNhomQuyen=" + nhom + "&idNguoiDung=" + user).Status);
            Assert.Equal(0, NDContext.NguoiDungThuocNhomQuyens.Count("NhomQuyenId = @0", nhom));
            Post("NguoiDungThuocNhomQuyen/AddNguoiDung?idNhomQuyen=" + nhom + "&idNguoiDung=" + user, null);
            Post("NguoiDungThuocNhomQuyen/AddNguoiDung?idNhomQuyen=" + nhom + "&idNguoiDung=-1", null);

            var rs = Get("api/v1/NguoiDungThuocNhomQuyens/" + nhom);
            Assert.Equal(ten, (string)rs["apiNguoiDungThuocNhomQuyen"]["NhomQuyen"]["Ten"]);
            AssertMembers(rs, "apiNguoiDungThuocNhomQuyen", "apiNguoiDungKhongThuocNhomQuyens", user, phongBan);
            // The filtered list returns the link rows themselves, with NguoiDungId.
            Assert.Equal(user, (int)Get("api/v1/NguoiDungThuocNhomQuyens?filter=NhomQuyenId=" + nhom).Single()["NguoiDungId"]);

            // Removal is addressed by group Id and user Id in the query string. The count
            // afterwards shows the link row is gone.
            Delete("NguoiDungThuocNhomQuyen/DeleteguoiDung?idNhomQuyen=" + nhom + "&idNguoiDung=" + user);
            Assert.Equal(0, NDContext.NguoiDungThuocNhomQuyens.Count("NhomQuyenId = @0", nhom));
        }

        [Fact]
        public void WorkGroupMembersAreAddedListedAndRemoved()
        {
            string ten = Unique("Team");
            int nhom = new NhomLamViec { Ten = ten }.Insert();
            int user = NewUser(out string phongBan);
            Post("NguoiDungThuocKhoiNhom/AddNguoiDung?idKhoiNhom=" + nhom + "&idNguoiDung=" + user, null);
            Post("NguoiDungThuocKhoiNhom/AddNguoiDung?idKhoiNhom=" + nhom + "&idNguoiDung=-1", null);

            var rs = Get("api/v1/QuanLyKhoiNhoms/" + nhom);
            Assert.Equal(ten, (string)rs["apiNguoiDungThuocKhoiNhom"]["ApiNhomLamViec"]["Ten"]);
            AssertMembers(rs, "apiNguoiDungThuocKhoiNhom", "apiNguoiDungKhongThuocNhomLamViecs", user, phongBan);

            Delete("NguoiDungThuocKhoiNhom/DeleteNguoiDung?idKhoiNhom=" + nhom + "&idNguoiDung=" + user);
            // Work-group membership is stored in NguoiDungThamGiaNhoms, keyed by NhomLamViecId.
            Assert.Equal(0, NDContext.NguoiDungThamGiaNhoms.Count("NhomLamViecId = @0", nhom));
        }
    }
}
