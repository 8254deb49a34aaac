/*
 * ApiEntity shape pairing one ApiNhomLamViec with a list of ApiNguoiDungPhongBan entries; the
 * constructor creates the list empty, while ApiNhomLamViec stays null until assigned.
 */
using QUADARIO.Base.Rest.v1;
using NDTool = QUADARIO.Base.Rest.v1;
using System.Collections.Generic;
using System.Security.Principal;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNguoiDungThuocKhoiNhom : NDTool.ApiEntity
    {
        public ApiNguoiDungThuocKhoiNhom()
        {
            this.ApiNguoiDungPhongBans = new List<ApiNguoiDungPhongBan>();
        }

        #region Getter/Setter
        public ApiNhomLamViec ApiNhomLamViec { get; set; }
        #endregion Getter/Setter
        public List<ApiNguoiDungPhongBan> ApiNguoiDungPhongBans { get; set; }
    }

}
