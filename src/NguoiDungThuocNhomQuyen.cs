using System;
using Newtonsoft.Json;

namespace QUADARIO.Security
{
    /// <summary>
    /// A user's membership of a permission group.
    /// </summary>
    public partial class NguoiDungThuocNhomQuyen : NDEntity
    {
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? NhomQuyenId { get; set; }
        public DateTime? CreatedOn { get; set; }

        /// <summary>
        /// The group, read on each access.
        /// </summary>
        [JsonIgnore]
        public NhomQuyen NhomQuyen
        {
            get { return NDContext.NhomQuyens.Single(NhomQuyenId); }
        }
    }
}
