/*
 * ApiEntity shape for managing one staff user: login and name fields, nullable account flags, a
 * unit id and unit object, and two lists that the constructor creates empty, one of base ApiEntity
 * items and one of ApiNhomQuyen.
 */
using System;
using System.Collections.Generic;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiQuanLyNhanVien : NDTool.ApiEntity
    {
        public ApiQuanLyNhanVien()
        {
            this.QuanLyNhanViens = new List<NDTool.ApiEntity>();
            this.ApiNhomQuyens = new List<ApiNhomQuyen>();
        }
        #region Getter/Setter
        public int Id { get; set; }
        public string TenDangNhap { get; set; }
        /// <summary>
        /// Unlike ApiNguoiDung, TenDayDu here is a stored, settable string, so it is not rebuilt
        /// from HoVaTenDem and Ten and can differ from them.
        /// </summary>
        public string TenDayDu { get; set; }
        public string MatKhau { get; set; }
        public string Photo { get; set; }
        public string HoVaTenDem { get; set; }
        public string HocHamHocViVietTat { get; set; }
        public string SoDT { get; set; }
        public string Ten { get; set; }
        public string Email { get; set; }
        public DateTime? NgaySinh { get; set; }
        public bool? KhongChoDangNhap { get; set; }
        public bool? KhongChoDoiMatKhau { get; set; }
        public bool? DoiMatKhauKhiDangNhapLanDau { get; set; }
        public bool? MatKhauKhongHetHan { get; set; }
        public DateTime? NgayDangNhapCuoiCung { get; set; }
        public bool? DangNhapLanDau { get; set; }
        public List<NDTool.ApiEntity> QuanLyNhanViens { get; set; }
        public List<ApiNhomQuyen> ApiNhomQuyens { get; set; }
        /// <summary>
        /// ThuocDonViId and ThuocDonVi are set independently; nothing here keeps the id matching
        /// the object.
        /// </summary>
        public int? ThuocDonViId { get; set; }
        public ApiPhongBan ThuocDonVi { get; set; }

        #endregion Getter/Setter
    }
}
