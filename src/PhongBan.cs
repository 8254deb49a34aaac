/*
 * Plain data row with no logic in which every property is nullable, so a missing column value
 * reads as null rather than a default such as 0 or false. PhongBanTable returns these rows by
 * matching Id against staff records.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A unit (Loai 'donvi') or a department (Loai 'phong'/'phongban').
    /// </summary>
    public partial class PhongBan : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string TenCha { get; set; }
        public string MaPhongBan { get; set; }
        public int? ThuTu { get; set; }
        public string DiaChi { get; set; }
        public string SoDT { get; set; }
        public string Email { get; set; }
        public string Photo { get; set; }
        public int? PhongBanParentId { get; set; }
        public int? PhongBanTheoNhomParentId { get; set; }
        /// <summary>
        /// Free text: nothing in this class limits it to the values named in the summary.
        /// </summary>
        public string Loai { get; set; }
        public bool? CoCon { get; set; }
        public int? ThuocDonViId { get; set; }
        public string SoDTCanBo { get; set; }
        public string SoDTDDCoQuan { get; set; }
        public string EmailCanBo { get; set; }
        public string EmailNguoiDungDauCQ { get; set; }
        public string EmailCCHC1 { get; set; }
        public string EmailCCHC2 { get; set; }
        public string TenDonViSMS { get; set; }
        public string MaBuuDien { get; set; }
        public bool? IsNhanHSLienThong { get; set; }
        public bool? IsNotUse { get; set; }
        public int? CapTiepNhan { get; set; }
        /// <summary>
        /// PhongBanTable does not filter on this flag, so it returns departments whatever its
        /// value.
        /// </summary>
        public bool? IsDelete { get; set; }
        public Guid? HRMOid { get; set; }
        public Guid? HRMChaOid { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
