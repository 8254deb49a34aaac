/*
 * ApiEntity data shape holding an Id, the strings Loai, GiaTri and TenApp, and an optional
 * DonViId, with the related unit carried separately as an ApiPhongBan in DonVi.
 */
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiCauHinhChung : NDTool.ApiEntity
    {
        #region Getter/Setter
        public int Id { get; set; }
        public string Loai { get; set; }
        public int? DonViId { get; set; }
        public string GiaTri { get; set; }
        #endregion Getter/Setter
        public string TenApp { get; set; }
        #region children
        public ApiPhongBan DonVi { get; set; }

        #endregion children
    }
}
