/*
 * Inserts a department, two positions, two permission groups and two users with staff rows
 * directly through NDContext. It then checks the department's user list, deleting a staff row, and
 * replacing a user's positions and groups through one PUT.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System.Linq;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class NguoiDungThuocPhongBanTests
    {
        [Fact]
        public void UsersOfADepartmentComeWithTheirPositionsAndGroups()
        {
            var phongBan = new PhongBan { Ten = Unique("pb"), Loai = "phong", PhongBanParentId = 1 };
            ChucVu chucVu = new ChucVu { Ten = Unique("cv") }, chucVu2 = new ChucVu { Ten = Unique("cv") };
            NhomQuyen nhom = new NhomQuyen { Ten = Unique("nq") }, nhom2 = new NhomQuyen { Ten = Unique("nq") };
            NguoiDung nd = new NguoiDung { Ten = Unique("nd") }, nd2 = new NguoiDung { Ten = Unique("nd") };
            phongBan.Insert(); chucVu.Insert(); chucVu2.Insert(); nhom.Insert(); nhom2.Insert(); nd.Insert(); nd2.Insert();
            // Only nv has a position, and only nd is put into a permission group.
            NhanVien nv = new NhanVien { NguoiDungId = nd.Id, PhongBanId = phongBan.Id, ChucVuId = chucVu.Id }, nv2 = new NhanVien { NguoiDungId = nd2.Id, PhongBanId = phongBan.Id };
            nv.Insert(); nv2.Insert();
            new NguoiDungThuocNhomQuyen { NguoiDungId = nd.Id, NhomQuyenId = nhom.Id }.Insert();

            // The filter value is the department id. Both staff rows come back, each with user,
            // positions and groups.
            var result = Get("api/v1/NguoiDungThuocPhongBan?filter=" + phongBan.Id);
            Assert.Equal(2, (int)result["ToTalRow"]);
            var row = result["apiNguoiDungThuocPhongBan"].Single(r => (int)r["NhanVienId"] == nv.Id);
            Assert.Equal(nd.Ten, (string)row["ApiNguoiDung"]["Ten"]);
            Assert.Equal(chucVu.Ten, (string)row["ApiChucVus"].Single()["Ten"]);
            Assert.Equal(nhom.Ten, (string)row["ApiNhomQuyens"].Single()["Ten"]);

            // Deletion takes the staff row id and removes that NhanVien row.
            Delete("api/v1/NguoiDungThuocPhongBan/" + nv2.Id);
            Assert.Null(NDContext.NhanViens.Single(nv2.Id));

            row["ApiChucVus"] = JArray.FromObject(new[] { new { chucVu2.Id } });
            row["ApiNhomQuyens"] = JArray.FromObject(new[] { new { nhom2.Id } });
            Put("api/v1/NguoiDungThuocPhongBan", row);
            Assert.Null(NDContext.NhanViens.Single(nv.Id));
            Assert.Equal(nhom2.Id, NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", null, 0, nd.Id).Single().NhomQuyenId);
            row = Get("api/v1/NguoiDungThuocPhongBan?filter=" + phongBan.Id)["apiNguoiDungThuocPhongBan"].Single(r => (int)r["ApiNguoiDung"]["Id"] == nd.Id);
            Assert.Equal(chucVu2.Ten, (string)row["ApiChucVus"].Single()["Ten"]);
            Assert.Equal(nhom2.Ten, (string)row["ApiNhomQuyens"].Single()["Ten"]);
        }
    }
}
