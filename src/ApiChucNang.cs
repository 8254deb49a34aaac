/*
 * ApiEntity data shape for an entry that names a ControllerName and an ActionName;
 * DoiTuongDuocPhanQuyenId is a string, and the linked object is typed only as the base ApiEntity.
 */
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiChucNang : NDTool.ApiEntity
    {
        #region Getter/Setter
        public int Id { get; set; }
        public string Ten { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string MoTa { get; set; }
        public string DoiTuongDuocPhanQuyenId { get; set; }
        #endregion Getter/Setter

        #region level2
        public NDTool.ApiEntity DoiTuongDuocPhanQuyen { get; set; }
        #endregion level2
    }
}
