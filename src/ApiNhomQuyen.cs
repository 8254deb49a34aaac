/*
 * Holds one NhomQuyen with its scope ids, DonVis, Apps and member entries, and derives a display
 * label from IsSystem; only the member list is created by the constructor.
 */
using QUADARIO.Base.Rest.v1;
using System;
using System.Collections.Generic;
using System.Web;
namespace QUADARIO.Security.Rest.v1
{
    public class ApiNhomQuyen:QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiNhomQuyen()
        {
            NhanVienThuocNhomQuyens = new List<QUADARIO.Base.Rest.v1.ApiEntity>();
        }
        public Int32? Id { get; set; }
        public QUADARIO.Base.Rest.v1.ApiEntity NhomQuyen { get; set; }
        public List<ApiPhongBan> DonVis { get; set; }
        public List<ApiPhanMem> Apps { get; set; }

        public string Ten { get; set; }
        public string MoTa { get; set; }
        public Boolean IsSystem { get; set; }
        /// <summary>
        /// Computed on every read and has no setter, so it follows IsSystem: true gives "Nhóm quyền
        /// hệ thống", false gives "Nhóm quyền".
        /// </summary>
        public string IsSystemName
        {
            get
            {
                if (IsSystem)
                    return "Nhóm quyền hệ thống";
                else
                    return "Nhóm quyền";
            }
        }
        public List<QUADARIO.Base.Rest.v1.ApiEntity> NhanVienThuocNhomQuyens { get; set; }
        public Int32? ThuocDonViId { get; set; }
        public Int32? AppId { get; set; }
    }
}
