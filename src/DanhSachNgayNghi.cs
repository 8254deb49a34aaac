using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A holiday period of a unit.
    /// </summary>
    public partial class DanhSachNgayNghi : NDEntity
    {
        public int? Id { get; set; }
        public string TenKyNghi { get; set; }
        public DateTime? ThoiGianBatDau { get; set; }
        public DateTime? ThoiGianKetThuc { get; set; }
        public int? DonViId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
