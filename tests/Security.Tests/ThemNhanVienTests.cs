/*
 * Covers adding a staff member through ThemNhanVien and editing them through HieuChinhNhanViens.
 * It inserts two each of department, position, permission group and work group, then posts a new
 * user linked to the first of each. It checks the stored password, lock flag and NhanVien row, and
 * what the edit form shows. It then sends the form back three times. The first swaps the group,
 * work group and department, the second stores two position pairs, and the third stores one pair
 * with no position.
 */
using Newtonsoft.Json.Linq;
using PSC.UseFul;
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ThemNhanVienTests
    {
        [Fact]
        public void StaffAreAddedAndEditedWithPositionsAndGroups()
        {
            PhongBan pb = new PhongBan { Ten = Unique("pb"), Loai = "phong", ThuocDonViId = 1 }, pb2 = new PhongBan { Ten = Unique("pb"), Loai = "phong", ThuocDonViId = 1 };
            ChucVu chucVu = new ChucVu { Ten = Unique("cv") }, chucVu2 = new ChucVu { Ten = Unique("cv") };
            NhomQuyen nq = new NhomQuyen { Ten = Unique("nq") }, nq2 = new NhomQuyen { Ten = Unique("nq") };
            NhomLamViec nlv = new NhomLamViec { Ten = Unique("nlv") }, nlv2 = new NhomLamViec { Ten = Unique("nlv") };
            // These rows are inserted directly, so each one has an id before the requests use it.
            pb.Insert(); pb2.Insert(); chucVu.Insert(); chucVu2.Insert(); nq.Insert(); nq2.Insert(); nlv.Insert(); nlv2.Insert();

            // The blank add form lists unit 1 and the department just inserted.
            var template = Get("api/v1/ThemNhanVien");
            Assert.Contains(template["ApiDonVis"], d => (int)d["Id"] == 1);
            Assert.Contains(template["ApiPhongBans"], p => (int)p["Id"] == pb.Id);
            string email = Guid.NewGuid().ToString("n") + "@test.local";
            // Groups and work groups are sent as objects holding only an Id. Each position entry
            // pairs a department with a position.
            Post("api/v1/ThemNhanVien", new
            {
                ApiNguoiDung = new { Email = email, TenDangNhap = email, MatKhau = "Mk@123", Ten = "Thêm" },
                ApiNhomQuyens = new[] { new { nq.Id } },
                ApiNhomLamViecs = new[] { new { nlv.Id } },
                ApiNhanVienChucVus = new[] { new { ApiPhongBan = new { pb.Id }, ApiChucVu = new { chucVu.Id } } }
            });
            var nd = NDContext.NguoiDungs.Single("Email = @0", email);
            // The stored MatKhau equals the posted password run through AsEncodeMD5, not the plain
            // text.
            Assert.Equal("Mk@123".AsEncodeMD5(), nd.MatKhau);
            Assert.False(nd.KhongChoDangNhap);
            string exists = "api/v1/themnhanvien/KiemTraUserNayDaCoChua?filter=" + Uri.EscapeDataString("Email = '" + email + "'");
            Assert.True((bool)Get(exists));
            // This existence check needs a token and answers 401 without one.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", exists, null, null).Status);
            // The one position pair gives one NhanVien row, and its PhongBanId comes from the
            // pair's department.
            var nv = NDContext.NhanViens.All("NguoiDungId = @0", null, 0, nd.Id).Single();
            Assert.Equal(pb.Id, nv.PhongBanId);

            // The edit form comes wrapped in ApiThemNhanVien, in the same shape the add request
            // used.
            var them = Get("api/v1/HieuChinhNhanViens/" + nd.Id)["ApiThemNhanVien"];
            Assert.Equal(email, (string)them["ApiNguoiDung"]["Email"]);
            Assert.Equal(chucVu.Ten, (string)them["ApiNhanVienChucVus"].Single()["ApiChucVu"]["Ten"]);
            Assert.Equal(pb.Id, (int)them["ApiNhanVienChucVus"].Single()["ApiPhongBan"]["Id"]);
            Assert.Equal(nq.Id, (int)them["ApiNhomQuyens"].Single()["Id"]);
            Assert.Equal(nlv.Id, (int)them["ApiNhomLamViecs"].Single()["Id"]);

            them["ApiNguoiDung"]["Ten"] = "Sửa";
            // The group lists are replaced whole, and after the PUT the user has only nq2 and
            // nlv2.
            them["ApiNhomQuyens"] = JArray.FromObject(new[] { new { nq2.Id } });
            them["ApiNhomLamViecs"] = JArray.FromObject(new[] { new { nlv2.Id } });
            // Changing the department of the first pair moves the NhanVien row to pb2.
            them["ApiNhanVienChucVus"][0]["ApiPhongBan"]["Id"] = pb2.Id;
            Put("api/v1/HieuChinhNhanViens/" + nd.Id, them);
            Assert.Equal("Sửa", NDContext.NguoiDungs.Single(nd.Id).Ten);
            Assert.Equal(nq2.Id, NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", null, 0, nd.Id).Single().NhomQuyenId);
            Assert.Equal(nlv2.Id, NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId = @0", null, 0, nd.Id).Single().NhomLamViecId);
            Assert.Equal(pb2.Id, NDContext.NhanViens.All("NguoiDungId = @0", null, 0, nd.Id).Single().PhongBanId);
            // The position of that pair is still chucVu, so only the department changed.
            Assert.Equal(chucVu.Ten, (string)Get("api/v1/HieuChinhNhanViens/" + nd.Id)["ApiThemNhanVien"]["ApiNhanVienChucVus"].Single()["ApiChucVu"]["Ten"]);

            // two positions come back as the two pairs stored; a row without a position comes back without one
            them["ApiNhanVienChucVus"] = JArray.FromObject(new object[] { new { ApiPhongBan = new { pb.Id }, ApiChucVu = new { chucVu.Id } }, new { ApiPhongBan = new { pb2.Id }, ApiChucVu = new { chucVu2.Id } } });
            Put("api/v1/HieuChinhNhanViens/" + nd.Id, them);
            // Each pair becomes "departmentId/positionId", and both sides are sorted because the
            // order that comes back is not fixed.
            var pairs = Get("api/v1/HieuChinhNhanViens/" + nd.Id)["ApiThemNhanVien"]["ApiNhanVienChucVus"].Select(p => (int)p["ApiPhongBan"]["Id"] + "/" + (int)p["ApiChucVu"]["Id"]);
            Assert.Equal(new[] { pb.Id + "/" + chucVu.Id, pb2.Id + "/" + chucVu2.Id }.OrderBy(p => p), pairs.OrderBy(p => p));
            // The cast to object gives the anonymous type an ApiChucVu property that can hold
            // null.
            them["ApiNhanVienChucVus"] = JArray.FromObject(new[] { new { ApiPhongBan = new { pb.Id }, ApiChucVu = (object)null } });
            Put("api/v1/HieuChinhNhanViens/" + nd.Id, them);
            them = Get("api/v1/HieuChinhNhanViens/" + nd.Id)["ApiThemNhanVien"];
            // The missing position comes back as a JSON null, not as an empty object.
            Assert.Equal(JTokenType.Null, them["ApiNhanVienChucVus"].Single()["ApiChucVu"].Type);
            Put("api/v1/HieuChinhNhanViens/" + nd.Id, them);
            // Sending the form back as read keeps ChucVuId null on the stored row.
            Assert.Null(NDContext.NhanViens.All("NguoiDungId = @0", null, 0, nd.Id).Single().ChucVuId);
        }
    }
}
