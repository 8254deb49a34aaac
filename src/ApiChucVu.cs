/*
 * ApiEntity data shape with Id, Ten and an optional ThuocDonViId, plus two lists; the constructor
 * fills DonVis from the data source, so creating an instance performs a data query.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiChucVu : NDTool.ApiEntity
    {
        public ApiChucVu()
        {
            this.NhanViens = new List<NDTool.ApiEntity>();
            // PhongBans are read with the filter Loai = @0 and "donvi" as its argument, then
            // mapped and materialised with ToList so DonVis holds a concrete list.
            this.DonVis = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All("Loai = @0", null, 0, "donvi")).ToList();
        }
        #region Getter/Setter
        public int Id { get; set; }
        public string Ten { get; set; }
        public int? ThuocDonViId { get; set; }
        #endregion Getter/Setter
        public List<ApiPhongBan> DonVis { get; set; }


        public List<NDTool.ApiEntity> NhanViens { get; set; }
    }
}
