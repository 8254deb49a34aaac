using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A position.
    /// </summary>
    public partial class ChucVu : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public int? ThuocDonViId { get; set; }
        public Guid? HRMOid { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
