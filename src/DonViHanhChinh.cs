using System;
using System.Collections.Generic;

namespace QUADARIO.Security
{
    /// <summary>
    /// An administrative unit (Cap: province, district, ward), in a tree by ChaId.
    /// </summary>
    public partial class DonViHanhChinh : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public int? ThuTu { get; set; }
        public int? ChaId { get; set; }
        public string Cap { get; set; }
        public string MaQuyDinh { get; set; }
        public DateTime? CreatedOn { get; set; }

        /// <summary>
        /// The children, set when the tree is rendered (TreeNode.RenderDonViHanhChinhList); not a column.
        /// </summary>
        public List<DonViHanhChinh> DanhSachDonViHanhChinh { get; set; }
    }
}
