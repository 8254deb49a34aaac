using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PSC.UseFul;

namespace QUADARIO.Security
{
    /// <summary>
    /// A user account (also a customer when Loai = 'khachhang').
    /// </summary>
    public partial class NguoiDung : NDEntity
    {
        public int? Id { get; set; }
        public int? DonViId { get; set; }
        public string TenDangNhap { get; set; }
        public string TenDayDu { get; set; }
        public string MatKhau { get; set; }
        public string Photo { get; set; }
        public string HoVaTenDem { get; set; }
        public string HocHamHocViVietTat { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public int? NguoiQuanLyId { get; set; }
        public bool? KhongChoDangNhap { get; set; }
        public bool? KhongChoDoiMatKhau { get; set; }
        public bool? DoiMatKhauKhiDangNhapLanDau { get; set; }
        public bool? MatKhauKhongHetHan { get; set; }
        public DateTime? NgayDangNhapCuoiCung { get; set; }
        public bool? DangNhapLanDau { get; set; }
        public bool? GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public DateTime? NgayCapCMND { get; set; }
        public string NoiCapCMND { get; set; }
        public string QuocTich { get; set; }
        public int? TinhThanh { get; set; }
        public int? QuanHuyen { get; set; }
        public int? PhuongXa { get; set; }
        public string DiaChi { get; set; }
        public string NguyenQuan { get; set; }
        public string NDD_Ten { get; set; }
        public DateTime? NDD_NgaySinh { get; set; }
        public bool? NDD_GioiTinh { get; set; }
        public string NDD_QuocTich { get; set; }
        public int? NDD_TinhThanh { get; set; }
        public int? NDD_QuanHuyen { get; set; }
        public int? NDD_PhuongXa { get; set; }
        public string NDD_DiaChi { get; set; }
        public string SoDKKD { get; set; }
        public string SoQuyetDinhThanhLap { get; set; }
        public DateTime? NgayCapQuyetDinh { get; set; }
        public string MaSoThue { get; set; }
        public string SoFax { get; set; }
        public string Website { get; set; }
        public bool? DaXoa { get; set; }
        public string Loai { get; set; }
        public bool? IsToChuc { get; set; }
        public string MaNguoiDung { get; set; }
        public string GhiChu { get; set; }
        public string SoCCCD { get; set; }
        public bool? IsRegisSinged { get; set; }
        public bool? IsRegisSignRep { get; set; }
        public bool? IsSignedPublic { get; set; }
        public Guid? HRMOid { get; set; }
        public DateTime? NgayDangKyNoiBo { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? UpdatedOn { get; set; }

        /// <summary>
        /// Names of the user's unit and department, filled only by SQL that selects them under
        /// these aliases; not columns.
        /// </summary>
        public string TenDonVi { get; set; }
        public string TenPhongBan { get; set; }

        public NguoiDung()
        {
        }

        /// <summary>
        /// A user from an imported list: ho is the family and middle name, hocHamHocVi the
        /// academic title; the e-mail is also the sign-in name, or without one the initials of ho
        /// and ten without accents, the name the import looks the user up by.
        /// </summary>
        public NguoiDung(string email, string ten, string ho, string soDT, string hocHamHocVi, string matKhau)
        {
            Email = email;
            TenDangNhap = string.IsNullOrEmpty(email) ? (string.Join("", ho.Trim().Split(' ').Select(s => s.Substring(0, 1))) + " " + ten).AsNonUnicode() : email;
            Ten = ten;
            HoVaTenDem = ho;
            TenDayDu = ((ho ?? "").Trim() + " " + (ten ?? "").Trim()).Trim();
            SoDT = soDT;
            HocHamHocViVietTat = hocHamHocVi;
            MatKhau = matKhau;
        }

        // Rows related to the user, read on each access (the Api maps follow them; none of
        // them leads back to NguoiDung).
        [JsonIgnore]
        public IEnumerable<NhomQuyen> DanhSachNhomQuyenCuaNguoiDung
        {
            get { return NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(Id); }
        }

        [JsonIgnore]
        public IEnumerable<NhomLamViec> DanhSachNhomLamViecCuaNguoiDung
        {
            get { return NDContext.NhomLamViecs.LayDanhSachNhomLamViecTheoNguoiDung(Id); }
        }

        [JsonIgnore]
        public IEnumerable<NhanVien> DanhSachThongTinNhanVienCuaNguoiDung
        {
            get { return Id == null ? new List<NhanVien>() : NDContext.NhanViens.All("NguoiDungId = @0", "[Id]", 0, Id); }
        }

        [JsonIgnore]
        public IEnumerable<NguoiDungThamGiaNhom> DanhSachNguoiThamGiaNhomCuaNguoiDung
        {
            get { return Id == null ? new List<NguoiDungThamGiaNhom>() : NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId = @0", "[Id]", 0, Id); }
        }

        [JsonIgnore]
        public IEnumerable<NguoiDungThuocNhomQuyen> DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung
        {
            get { return Id == null ? new List<NguoiDungThuocNhomQuyen>() : NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", "[Id]", 0, Id); }
        }

        /// <summary>
        /// The first department the user works in.
        /// </summary>
        [JsonIgnore]
        public PhongBan ThuocPhongBan
        {
            get { return NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(Id).FirstOrDefault(); }
        }

        /// <summary>
        /// The user's unit (DonViId).
        /// </summary>
        [JsonIgnore]
        public PhongBan ThuocDonVi
        {
            get { return NDContext.PhongBans.Single(DonViId); }
        }
    }
}
