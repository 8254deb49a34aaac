/*
 * ApiEntity shape for a unit with Ten, contact fields, Photo, ordering ThuTu and an optional
 * DonViParentId, plus a NhanViens list of base ApiEntity items that the constructor creates empty.
 */
using System.Collections.Generic;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiQuanLyDonVi : NDTool.ApiEntity
    {
        public ApiQuanLyDonVi()
        {
            this.NhanViens = new List<NDTool.ApiEntity>();
        }
        #region Getter/Setter
        public int Id { get; set; }
        public string Ten { get; set; }
        public int? ThuTu { get; set; }
        public string DiaChi { get; set; }
        public string SoDT { get; set; }
        public string Email { get; set; }
        public string Photo { get; set; }
        public int? DonViParentId { get; set; }
        #endregion Getter/Setter

        public List<NDTool.ApiEntity> NhanViens { get; set; }
    }

}
