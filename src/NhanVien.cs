/*
 * Plain data row with only nullable auto-properties; PhongBanTable reads its NguoiDungId and
 * PhongBanId to find a user's departments.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A user's post in a department (position, unit).
    /// </summary>
    public partial class NhanVien : NDEntity
    {
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        /// <summary>
        /// A row whose PhongBanId is null adds no department in PhongBanTable, because the IN
        /// comparison with null never matches.
        /// </summary>
        public int? PhongBanId { get; set; }
        public int? ChucVuId { get; set; }
        public string ChucVuText { get; set; }
        public int? ThuocDonViId { get; set; }
        public string LoaiChucVu { get; set; }
        public int? ThuTu { get; set; }
        public bool? IsDelete { get; set; }
        public bool? NguoiDaiDienPB { get; set; }
        public Guid? HRMHoSoOid { get; set; }
        public Guid? HRMBoPhanOid { get; set; }
        public Guid? HRMChucVuOid { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
