/*
 * ApiEntity shape linking a DonViId to an AppId under an optional Id; all three are nullable
 * integers and the class has no logic.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiDonViPhamMem : NDTool.ApiEntity
    {
        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public Nullable<int> DonViId { get; set; }
        public Nullable<int> AppId { get; set; }
        #endregion Getter/Setter

        #region level2
        #endregion level2
    }
}
