using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A permission group (its Ten is a role name).
    /// </summary>
    public partial class NhomQuyen : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string MoTa { get; set; }
        public bool IsSystem { get; set; }
        public int? ThuocDonViId { get; set; }
        public int? AppId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
