/*
 * Two ApiEntity shapes for a user account. ApiNguoiDung carries login, personal, address and
 * organisation fields, a set of nullable flags, a computed TenDayDu, and lists of related groups,
 * roles and staff records; its constructor creates every list so none starts null, while the
 * single related ApiPhongBan objects start null. ApiNguoiDungThuocPhongBan pairs an optional
 * NhanVienId with one ApiNguoiDung and lists of ApiChucVu and ApiNhomQuyen.
 */
using QUADARIO.Base.Rest.v1;
using NDTool = QUADARIO.Base.Rest.v1;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNguoiDung : NDTool.ApiEntity
    {
        /// <summary>
        /// Five lists are created here; ThuocPhongBan and ThuocDonVi are left null, so code reading
        /// them must check first.
        /// </summary>
        public ApiNguoiDung()
        {
            this.DanhSachNhomLamViecCuaNguoiDung = new List<ApiNhomLamViec>();
            this.DanhSachNguoiThamGiaNhomCuaNguoiDung = new List<ApiNguoiDungThamGiaNhom>();
            this.DanhSachNhomQuyenCuaNguoiDung = new List<ApiNhomQuyen>();
            this.DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung = new List<ApiNguoiDungThuocNhomQuyen>();
            this.DanhSachThongTinNhanVienCuaNguoiDung = new List<ApiNhanVien>();
        }
        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public Nullable<int> DonViId { get; set; }
        public string TenDangNhap { get; set; }
        /// <summary>
        /// Computed on every read and has no setter, so it is output only. C# treats a null operand
        /// as an empty string here: HoVaTenDem "X Y" and Ten "Z" give "X Y Z", while a null
        /// HoVaTenDem gives " Z" with a leading space.
        /// </summary>
        public string TenDayDu { get { return HoVaTenDem + " " + Ten; } }
        public string MatKhau { get; set; }
        public string Photo { get; set; }
        public string HoVaTenDem { get; set; }
        public string HocHamHocViVietTat { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        /// <summary>
        /// Each NDD_ field has a counterpart without the prefix and the same type; nothing in this
        /// class keeps the pairs in step.
        /// </summary>
        public string NDD_Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public DateTime? NDD_NgaySinh { get; set; }
        public Nullable<int> NguoiQuanLyId { get; set; }
        /// <summary>
        /// These bool? flags have three states, and null stays distinct from false; the employee
        /// creation endpoint sets a null KhongChoDangNhap to false after mapping.
        /// </summary>
        public bool? KhongChoDangNhap { get; set; }
        public bool? KhongChoDoiMatKhau { get; set; }
        public bool? DoiMatKhauKhiDangNhapLanDau { get; set; }
        public bool? MatKhauKhongHetHan { get; set; }
        public DateTime? NgayDangNhapCuoiCung { get; set; }
        public bool? DangNhapLanDau { get; set; }
        public bool? GioiTinh { get; set; }
        public bool? NDD_GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public DateTime? NgayCapCMND { get; set; }
        public string NoiCapCMND { get; set; }
        public string QuocTich { get; set; }
        public string NDD_QuocTich { get; set; }
        /// <summary>
        /// TinhThanh, QuanHuyen and PhuongXa and their NDD_ counterparts are nullable integers
        /// rather than text.
        /// </summary>
        public Nullable<int> TinhThanh { get; set; }
        public Nullable<int> NDD_TinhThanh { get; set; }
        public Nullable<int> QuanHuyen { get; set; }
        public Nullable<int> NDD_QuanHuyen { get; set; }
        public Nullable<int> PhuongXa { get; set; }
        public Nullable<int> NDD_PhuongXa { get; set; }
        public string DiaChi { get; set; }
        public string NDD_DiaChi { get; set; }
        public string NguyenQuan { get; set; }
        
        public string SoDKKD { get; set; }
        public string SoQuyetDinhThanhLap { get; set; }
        public Nullable<DateTime> NgayCapQuyetDinh { get; set; }
        public string MaSoThue { get; set; }
        public string SoFax { get; set; }
        public string Website { get; set; }
        public bool? DaXoa { get; set; }
        public string Loai { get; set; }
        /// <summary>
        /// UpdatePasss, ResetPassword, MatKhauCu and MatKhauMoi are plain request fields; nothing
        /// in this class acts on them.
        /// </summary>
        public bool UpdatePasss { get; set; }
        public bool ResetPassword { get; set; }
        public string MatKhauCu { get; set; }
        public string MatKhauMoi { get; set; }

        public bool? IsToChuc { get; set; }
        #endregion Getter/Setter

        #region MyRegion
        public string MaNguoiDung { get; set; }
        public string GhiChu { get; set; }

        //Thông tin tích hợp CA
        public string SoCCCD { get; set; }
        public bool? IsRegisSinged { get; set; }
        public bool? IsRegisSignRep { get; set; }
        public bool? IsSignedPublic { get; set; }

        #endregion MyMadomain
        #region level2
        /// <summary>
        /// These lists come from the constructor; ThuocPhongBan and ThuocDonVi hold a single
        /// ApiPhongBan each, and TenDonVi and TenPhongBan are separate strings, not derived from
        /// those objects.
        /// </summary>
        public List<ApiNhomLamViec> DanhSachNhomLamViecCuaNguoiDung { get; set; }
        public List<ApiNguoiDungThamGiaNhom> DanhSachNguoiThamGiaNhomCuaNguoiDung { get; set; }
        public List<ApiNhomQuyen> DanhSachNhomQuyenCuaNguoiDung { get; set; }
        public List<ApiNguoiDungThuocNhomQuyen> DanhSachNguoiDungThuocNhomQuyenCuaNguoiDung { get; set; }
        public List<ApiNhanVien> DanhSachThongTinNhanVienCuaNguoiDung { get; set; }
        public ApiPhongBan ThuocPhongBan { get; set; }
        public ApiPhongBan ThuocDonVi { get; set; }
        
        public String TenDonVi { get; set; }
        public String TenPhongBan { get; set; }
        #endregion level2
    }
    /// <summary>
    /// Groups one user with lists of ApiChucVu and ApiNhomQuyen. Both lists start empty and
    /// ApiNguoiDung starts null; each ApiChucVu built for the list runs a data query in its own
    /// constructor.
    /// </summary>
    public class ApiNguoiDungThuocPhongBan : NDTool.ApiEntity
    {
        public ApiNguoiDungThuocPhongBan()
        {
            this.ApiChucVus = new List<ApiChucVu>();
            this.ApiNhomQuyens = new List<ApiNhomQuyen>();
        }
        #region Getter/Setter

        public int? NhanVienId { get; set; }
        #endregion Getter/Setter

        #region level2
        public ApiNguoiDung ApiNguoiDung { get; set; }

        public List<ApiChucVu> ApiChucVus { get; set; }

        public List<ApiNhomQuyen> ApiNhomQuyens { get; set; }
        #endregion level2
    }
}
