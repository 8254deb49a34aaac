using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A user's membership of a work group.
    /// </summary>
    public partial class NguoiDungThamGiaNhom : NDEntity
    {
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? NhomLamViecId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
