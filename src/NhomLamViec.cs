/*
 * Plain data row in which every field except IsSystem is nullable, so an unset IsSystem reads as
 * false.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A work group.
    /// </summary>
    public partial class NhomLamViec : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public bool IsSystem { get; set; }
        public int? ThuocDonViId { get; set; }
        public int? AppId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
