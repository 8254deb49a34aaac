/*
 * Describes one ApiNhanVien by nullable ids, display text and linked objects, and holds further
 * ApiNhanVien records in NhanViens, so one instance can root a tree.
 */
using QUADARIO.Security;
using System;
using System.Collections.Generic;
using System.Web.Http.Filters;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNhanVien : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiNhanVien()
        {
            // NhanViens begins empty rather than null, so a leaf record still has a usable list.
            NhanViens = new List<ApiNhanVien>();
        }
        public Int32? Id { get; set; }
        public Int32? NguoiDungId { get; set; }
        public Int32? PhongBanId { get; set; }
        public Int32? ChucVuId { get; set; }
        public String ChucVuText { get; set; }
        public Int32? ThuocDonViId { get; set; }
        public String LoaiChucVu { get; set; }
        public Int32? ThuTu { get; set; }

        /// <summary>
        /// Typed as the base ApiEntity, unlike the other linked objects, so any subtype can be set
        /// here.
        /// </summary>
        public QUADARIO.Base.Rest.v1.ApiEntity NguoiQuanLy { get; set; }
        public ApiNguoiDung NguoiDung { get; set; }
        public ApiPhongBan PhongBan { get; set; }
        public ApiChucVu ChucVu { get; set; }
        public List<ApiNhanVien> NhanViens { get; set; }
        public bool? IsDelete { get; set; }
        public bool? NguoiDaiDienPB { get; set; }
    }
}
