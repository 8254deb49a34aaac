/*
 * ApiEntity data shape with Ten, MoTa and a string IdTuCap but no Id property; the constructor
 * starts ChucNangs as an empty list of base ApiEntity items, so callers can add without a null
 * check.
 */
using System.Collections.Generic;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiDoiTuongDuocPhanQuyen : NDTool.ApiEntity
    {
        public ApiDoiTuongDuocPhanQuyen()
        {

            this.ChucNangs = new List<NDTool.ApiEntity>();
        }
        #region Getter/Setter
        public string Ten { get; set; }
        public string MoTa { get; set; }
        public string IdTuCap { get; set; }
        #endregion Getter/Setter

        #region level2
        public List<NDTool.ApiEntity> ChucNangs { get; set; }
        #endregion level2
    }
}
