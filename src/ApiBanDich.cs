/*
 * Plain ApiEntity data shape: an optional Id, three strings TuKhoa, Dich and MoTa, and a
 * non-nullable NgonNguId that is zero unless set.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiBanDich : NDTool.ApiEntity
    {
        public ApiBanDich() { }

        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public string TuKhoa { get; set; }
        public string Dich { get; set; }
        public string MoTa { get; set; }
        public int NgonNguId { get; set; }
        #endregion Getter/Setter
    }
}
