using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QUADARIO.Security
{
    /// <summary>
    /// Danh sách người dùng cho các ô chọn: người nhận, người chỉ đạo, khách hàng, phòng ban HRM.
    /// </summary>
    public partial class NguoiDung
    {
        //Các cột không cho tìm theo (mật khẩu) hoặc không phải cột của bảng NguoiDung
        private static readonly string[] CotKhongTimKiem = { "MatKhau", "TenDonVi", "TenPhongBan" };

        /// <summary>
        /// Người dùng của một phòng ban (NhanVien.PhongBanId), nếu không thì của đơn vị dvId (NguoiDung.DonViId),
        /// có tên hoặc email chứa expand (hoặc cột tên là type chứa expand).
        /// </summary>
        public static IEnumerable<object> LayDanhSachNguoiNhan(string keyword, string expand, string type, int? pbId, int? dvId)
        {
            var args = new List<object>();
            var where = "1=1";
            if (pbId.HasValue)
            {
                args.Add(pbId);
                where += " AND Id In (select NguoiDungId from NhanVien where PhongBanId = @0)";
            }
            else if (dvId.HasValue)
            {
                args.Add(dvId);
                where += " AND DonViId = @0";
            }
            where += DieuKienTimKiem(string.IsNullOrWhiteSpace(expand) ? keyword : expand, type, args);
            return NDContext.NguoiDungs.All(where, "Ten, HoVaTenDem", 0, args.ToArray()).Select(ThongTinNguoiDung).ToList();
        }

        /// <summary>
        /// Như trên, với pbIds là danh sách Id phòng ban cách nhau bởi dấu phẩy.
        /// </summary>
        public static IEnumerable<object> LayDanhSachNguoiNhan(string keyword, string expand, string type, string pbIds, int? dvId)
        {
            var ids = DanhSachId(pbIds);
            if (ids == "")
                return LayDanhSachNguoiNhan(keyword, expand, type, (int?)null, dvId);

            var args = new List<object>();
            var where = "Id In (select NguoiDungId from NhanVien where PhongBanId In (" + ids + "))";
            where += DieuKienTimKiem(string.IsNullOrWhiteSpace(expand) ? keyword : expand, type, args);
            return NDContext.NguoiDungs.All(where, "Ten, HoVaTenDem", 0, args.ToArray()).Select(ThongTinNguoiDung).ToList();
        }

        /// <summary>
        /// Người đại diện phòng ban (NhanVien.NguoiDaiDienPB = 1) của phòng ban pbId, nếu không thì của đơn vị dvId,
        /// có tên hoặc email chứa expand.
        /// </summary>
        public static IEnumerable<object> LayDanhSachNguoiChiDao(string expand, int? pbId, int? dvId)
        {
            var args = new List<object>();
            var where = "";
            if (pbId.HasValue)
            {
                args.Add(pbId);
                where = "Id In (select NguoiDungId from NhanVien where NguoiDaiDienPB = 1 AND PhongBanId = @0)";
            }
            else
            {
                where = "Id In (select NguoiDungId from NhanVien where NguoiDaiDienPB = 1)";
                if (dvId.HasValue)
                {
                    args.Add(dvId);
                    where += " AND DonViId = @0";
                }
            }
            where += DieuKienTimKiem(expand, null, args);
            return NDContext.NguoiDungs.All(where, "Ten, HoVaTenDem", 0, args.ToArray()).Select(ThongTinNguoiDung).ToList();
        }

        /// <summary>
        /// Khách hàng (Loai = 'khachhang') có cột tên là type (ví dụ SoCMND, MaSoThue, Email) chứa keywork.
        /// </summary>
        public static IEnumerable<object> LayDanhSachKhachHang(string keywork, string type)
        {
            var args = new List<object>();
            var where = "Loai = 'khachhang'" + DieuKienTimKiem(keywork, type, args);
            return NDContext.NguoiDungs.All(where, "Ten, HoVaTenDem", 0, args.ToArray()).Select(t => (object)new
            {
                t.Id,
                t.Ten,
                t.HoVaTenDem,
                TenDayDu = TenDayDuCua(t),
                t.Email,
                t.SoDT,
                t.NgaySinh,
                t.GioiTinh,
                t.SoCMND,
                t.NgayCapCMND,
                t.NoiCapCMND,
                t.SoCCCD,
                t.MaSoThue,
                t.DiaChi,
                t.IsToChuc,
                t.Loai
            }).ToList();
        }

        /// <summary>
        /// Bộ phận của HRM có tên chứa keyword, dạng Id/tên cho ô chọn.
        /// </summary>
        public static IEnumerable<DropdownDataSelect> LayDanhSachPhongBan(string keyword)
        {
            var boPhans = HRM.Domain.HRMContext.BoPhans.All(where: "TenBoPhan LIKE @0", orderBy: "TenBoPhan", args: "%" + (keyword ?? "").Trim() + "%");
            return boPhans.Select(t => new DropdownDataSelect { id = t.Oid.ToString(), text = t.TenBoPhan }).ToList();
        }

        private static object ThongTinNguoiDung(NguoiDung t)
        {
            return new
            {
                t.Id,
                t.Ten,
                t.HoVaTenDem,
                TenDayDu = TenDayDuCua(t),
                t.Email,
                t.TenDangNhap,
                t.DonViId
            };
        }

        private static string TenDayDuCua(NguoiDung t)
        {
            if (!string.IsNullOrWhiteSpace(t.TenDayDu)) return t.TenDayDu;
            return ((t.HoVaTenDem ?? "") + " " + (t.Ten ?? "")).Trim();
        }

        //Điều kiện " AND ... LIKE @n" theo cột type (tên thuộc tính chuỗi của NguoiDung), mặc định theo tên và email
        private static string DieuKienTimKiem(string tuKhoa, string type, List<object> args)
        {
            if (string.IsNullOrWhiteSpace(tuKhoa)) return "";
            args.Add("%" + tuKhoa.Trim() + "%");
            var p = "@" + (args.Count - 1);
            var cot = TenCot(type);
            if (cot != null)
                return " AND " + cot + " LIKE " + p;
            return " AND (Ten LIKE " + p + " OR HoVaTenDem LIKE " + p + " OR TenDayDu LIKE " + p + " OR Email LIKE " + p + ")";
        }

        private static string TenCot(string type)
        {
            if (string.IsNullOrWhiteSpace(type)) return null;
            var property = typeof(NguoiDung).GetProperty(type.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || property.PropertyType != typeof(string) || CotKhongTimKiem.Contains(property.Name))
                return null;
            return property.Name;
        }

        //"1, 2,3" -> "1,2,3" (chỉ giữ các số)
        private static string DanhSachId(string ids)
        {
            if (string.IsNullOrWhiteSpace(ids)) return "";
            int id;
            return string.Join(",", ids.Split(',').Where(t => int.TryParse(t.Trim(), out id)).Select(t => t.Trim()));
        }
    }
}
