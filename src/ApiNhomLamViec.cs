/*
 * Holds one NhomLamViec with its scope ids, its DonVis list and its member entries; only the
 * member list is created empty, while DonVis stays null until assigned.
 */
using QUADARIO.Base.Rest.v1;
using System;
using System.Collections.Generic;
using System.Web;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNhomLamViec: QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiNhomLamViec()
        {
            NhanVienThamGiaNhoms = new List<QUADARIO.Base.Rest.v1.ApiEntity>();
        }
        /// <summary>
        /// Id is a plain int, so an unset value reads as 0 rather than null.
        /// </summary>
        public int Id { get; set; }
        public string Ten { get; set; }
        public Int32? ThuocDonViId { get; set; }
        public Int32? AppId { get; set; }
        public Boolean IsSystem { get; set; }
        public List<ApiPhongBan> DonVis { get; set; }
        public List<QUADARIO.Base.Rest.v1.ApiEntity> NhanVienThamGiaNhoms { get; set; }
    }
}
