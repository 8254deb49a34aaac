/*
 * ApiEntity shape with an optional Id, the strings Ten and KyHieu, and a KichHoat flag that is
 * false unless set.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNgonNgu : NDTool.ApiEntity
    {
        public ApiNgonNgu() { }

        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public string Ten { get; set; }
        public string KyHieu { get; set; }
        public bool KichHoat { get; set; }
        #endregion Getter/Setter
    }
}
