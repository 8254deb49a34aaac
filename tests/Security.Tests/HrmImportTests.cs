/*
 * Seeds an HRM database with raw SQL, runs the HRM import over HTTP, and checks what lands in
 * NDContext. The seed holds one unit with two departments, one position, a working and a left
 * state, three staff and one extra staff member whose login names are already taken. The order
 * matters: search and the unauthorised call come before the first import, then HRM data is changed
 * and the import is run again so the checks see updated rows rather than duplicates. The Hrm
 * helper runs each statement in the order given.
 */
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class HrmImportTests
    {
        [Fact]
        public void HrmUnitIsImportedWithItsWorkingStaffAndReimportUpdates()
        {
            string n = Unique("HRM");
            Guid unit = Guid.NewGuid(), d1 = Guid.NewGuid(), d2 = Guid.NewGuid(), cv = Guid.NewGuid(), on = Guid.NewGuid(), off = Guid.NewGuid();
            Guid[] staff = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            Hrm("INSERT INTO BoPhan VALUES ('" + unit + "', '" + n + " Trường', 'T', NULL)",
                "INSERT INTO BoPhan VALUES ('" + d1 + "', '" + n + " Khoa A', 'A', '" + unit + "')",
                "INSERT INTO BoPhan VALUES ('" + d2 + "', '" + n + " Khoa B', 'B', '" + unit + "')",
                "INSERT INTO ChucVu VALUES ('" + cv + "', '" + n + " Giảng viên')",
                "INSERT INTO TinhTrang VALUES ('" + on + "', 'Đang làm', 0), ('" + off + "', 'Đã nghỉ', 1)");
            for (int i = 0; i < 3; i++)
                Hrm("INSERT INTO HoSo (Oid, Ho, Ten, Email) VALUES ('" + staff[i] + "', 'Lê " + n + "', 'Nhân" + i + "', 'hrm" + i + "@x.vn')",
                    "INSERT INTO NhanVien VALUES ('" + staff[i] + "', '" + (i == 1 ? d2 : d1) + "', '" + (i == 2 ? off : on) + "')",
                    "INSERT INTO ThongTinNhanVien VALUES ('" + staff[i] + "', '" + cv + "')");
            // a family name of three words with a trailing space, whose login and abbreviated login are taken
            Guid ttm = Guid.NewGuid();
            string anh = "Anh" + Guid.NewGuid().ToString("n").Substring(0, 8);
            Hrm("INSERT INTO HoSo (Oid, Ho, Ten, Email) VALUES ('" + ttm + "', 'Trần Thị Minh ', '" + anh + "', '" + anh + "@x.vn')",
                "INSERT INTO NhanVien VALUES ('" + ttm + "', '" + d1 + "', '" + on + "')", "INSERT INTO ThongTinNhanVien VALUES ('" + ttm + "', '" + cv + "')");
            foreach (string taken in new[] { "tran thi minh " + anh.ToLower(), "TTM" + anh })
                new NguoiDung { TenDangNhap = taken, DonViId = 1 }.Insert();

            var found = Get("api/v1/CauHinhToanUngDung/GetDSTuHRM?keyword=" + Uri.EscapeDataString(n + " Khoa"));
            // Each hit is formatted as id plus text, and the comparison also fixes the order: Khoa
            // A before Khoa B.
            Assert.Equal(new[] { d1 + " " + n + " Khoa A", d2 + " " + n + " Khoa B" }, found.Select(t => t["id"] + " " + t["text"]));

            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/CauHinhToanUngDung/ImportNguoiDungTuHRM?idDonVi=" + unit + "&nhomQuyenMacDinh=1", null, null).Status);
            Assert.Equal(0, NDContext.PhongBans.Count("HRMOid = @0", unit.ToString()));
            Get("api/v1/CauHinhToanUngDung/ImportNguoiDungTuHRM?idDonVi=" + unit);
            // A department rename and a given-name change in HRM between the two imports. The
            // Single calls below fail if the second import added rows instead of updating them.
            Hrm("UPDATE BoPhan SET TenBoPhan = '" + n + " Khoa C' WHERE Oid = '" + d2 + "'", "UPDATE HoSo SET Ten = 'Mới' WHERE Oid = '" + staff[1] + "'");
            Get("api/v1/CauHinhToanUngDung/ImportNguoiDungTuHRM?idDonVi=" + unit);

            var donVi = NDContext.PhongBans.All("HRMOid = @0", args: unit.ToString()).Single();
            Assert.Equal("donvi", donVi.Loai);
            var khoaB = NDContext.PhongBans.All("HRMOid = @0", args: d2.ToString()).Single();
            Assert.Equal(n + " Khoa C", khoaB.Ten);
            Assert.Equal(donVi.Id, khoaB.PhongBanParentId);
            var chucVu = NDContext.ChucVus.All("HRMOid = @0", args: cv.ToString()).Single();
            var b = NDContext.NguoiDungs.All("HRMOid = @0", args: staff[1].ToString()).Single();
            // The full name is the HRM family name followed by the new given name.
            Assert.Equal("Lê " + n + " Mới", b.TenDayDu);
            Assert.Equal(donVi.Id, b.DonViId);
            var nv = NDContext.NhanViens.All("HRMHoSoOid = @0", args: staff[1].ToString()).Single();
            Assert.Equal(new int?[] { khoaB.Id, chucVu.Id, b.Id }, new[] { nv.PhongBanId, nv.ChucVuId, nv.NguoiDungId });
            // Staff 0 is still present exactly once after two imports.
            Assert.Equal(1, NDContext.NguoiDungs.Count("HRMOid = @0", staff[0].ToString()));
            Assert.Equal("TTM" + anh + "1", NDContext.NguoiDungs.All("HRMOid = @0", args: ttm.ToString()).Single().TenDangNhap);
            Assert.Equal(0, NDContext.NguoiDungs.Count("HRMOid = @0", staff[2].ToString()) + NDContext.NhanViens.Count("HRMHoSoOid = @0", staff[2].ToString()));

            // An unknown unit id returns 500 with this message as the body.
            var unknown = Send("GET", "api/v1/CauHinhToanUngDung/ImportNguoiDungTuHRM?idDonVi=" + Guid.NewGuid());
            Assert.Equal("500 Không tìm thấy đơn vị này", (int)unknown.Status + " " + unknown.Text);
        }

        /// <summary>
        /// Opens one connection and runs each statement as its own non-query command, in the order
        /// given. A failing statement throws, so the statements after it never run.
        /// </summary>
        private static void Hrm(params string[] sql)
        {
            using (var c = HRM.Domain.HRMContext.OpenConnection())
                foreach (string s in sql)
                    using (var cmd = c.CreateCommand())
                    {
                        cmd.CommandText = s;
                        cmd.ExecuteNonQuery();
                    }
        }
    }
}
