/*
 * ApiEntity data shape with an optional Id, the strings AppName, AppLink and AppApiLink, and an
 * IsSystem flag that is false unless set.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiConfigRouteLink : NDTool.ApiEntity
    {
        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public string AppName { get; set; }
        public string AppLink { get; set; }
        public string AppApiLink { get; set; }
        public bool IsSystem { get; set; }
        #endregion Getter/Setter

    }
}
