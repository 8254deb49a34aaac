/*
 * Bundles one ApiNguoiDung with lists of ApiPhongBan-and-ApiChucVu pairs, ApiNhomQuyen entries and
 * ApiNhomLamViec entries; the constructor starts all three lists empty.
 */
using QUADARIO.Security;
using System.Collections.Generic;
using System.Web;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiThemNhanVien
    {
        public ApiThemNhanVien()
        {
            ApiNhanVienChucVus = new List<ApiNhanVienPhongBanChucVu>();
            ApiNhomQuyens = new List<ApiNhomQuyen>();
            ApiNhomLamViecs = new List<ApiNhomLamViec>();
        }
        public ApiNguoiDung ApiNguoiDung { get; set; }
        public List<ApiNhanVienPhongBanChucVu> ApiNhanVienChucVus { get; set; }
        public List<ApiNhomQuyen> ApiNhomQuyens { get; set; }
        public List<ApiNhomLamViec> ApiNhomLamViecs { get; set; }
    }
    /// <summary>
    /// Pairs one ApiPhongBan with one ApiChucVu; nothing requires either, so either may be null.
    /// </summary>
    public class ApiNhanVienPhongBanChucVu
    {
        public ApiPhongBan ApiPhongBan { get; set; }
        public ApiChucVu ApiChucVu { get; set; }
    }
}
