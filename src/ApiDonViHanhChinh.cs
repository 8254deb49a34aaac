/*
 * Self-referencing ApiEntity shape for a tree: each node has an optional Id, ThuTu and ChaId plus
 * Ten, Cap and MaQuyDinh, and holds its child nodes in DanhSachDonViHanhChinh.
 */
using System;
using System.Collections.Generic;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiDonViHanhChinh : NDTool.ApiEntity
    {
        public ApiDonViHanhChinh()
        {
            // Starts empty, so a leaf has an empty child list instead of null.
            DanhSachDonViHanhChinh = new List<ApiDonViHanhChinh>();
        }
        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public string Ten { get; set; }
        public Nullable<int> ThuTu { get; set; }
        public Nullable<int> ChaId { get; set; }
        public string Cap { get; set; }
        public string MaQuyDinh { get; set; }
        #endregion Getter/Setter
        public List<ApiDonViHanhChinh> DanhSachDonViHanhChinh { get; set; }
    }
}
