/*
 * Menu node not derived from ApiEntity, carrying display fields, an optional MenuChaId and child
 * nodes in Nodes; the constructor starts Nodes empty so code building the tree can append children
 * directly.
 */
using System.Collections.Generic;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiMenuTree
    {
        #region Getter/Setter
        public int Id { get; set; }
        public string Ten { get; set; }
        public int? ThuTu { get; set; }
        public string DuongDan { get; set; }
        public bool? An { get; set; }
        public int? MenuChaId { get; set; }
        public string TenIcon { get; set; }
        public List<ApiMenuTree> Nodes { get; set; }
        #endregion Getter/Setter

        #region level2


        #endregion level2

        public ApiMenuTree()
        {
            Nodes = new List<ApiMenuTree>();
        }
    }
}
