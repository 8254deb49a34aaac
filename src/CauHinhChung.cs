using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A setting (Loai = key) of a unit or of all units (DonViId null).
    /// </summary>
    public partial class CauHinhChung : NDEntity
    {
        public int? Id { get; set; }
        public string Loai { get; set; }
        public int? DonViId { get; set; }
        public string GiaTri { get; set; }
        public string TenApp { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
