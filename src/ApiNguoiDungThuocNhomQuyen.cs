/*
 * Shapes a NguoiDung-to-NhomQuyen link for transfer, nesting a list of ApiNguoiDungPhongBan
 * entries, each of which pairs one ApiNguoiDung with its own list of ApiPhongBan.
 */
using QUADARIO.Security;
using System;
using System.Collections.Generic;
using System.Web;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNguoiDungThuocNhomQuyen : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiNguoiDungThuocNhomQuyen()
        {
            // Both constructors start their list empty rather than null, so callers can append
            // entries without a null check.
            ApiNguoiDungPhongBans = new List<ApiNguoiDungPhongBan>();
        }
        public Int32? Id { get; set; }
        public Int32? NguoiDungId { get; set; }
        public Int32? NhomQuyenId { get; set; }

        public ApiNhomQuyen NhomQuyen { get; set; }
        public List<ApiNguoiDungPhongBan> ApiNguoiDungPhongBans { get; set; }
    }  
    public class ApiNguoiDungPhongBan
    {
        public ApiNguoiDungPhongBan()
        {
            ApiPhongBans = new List<ApiPhongBan>();
        }
        public ApiNguoiDung ApiNguoiDung { get; set; }
        public List<ApiPhongBan> ApiPhongBans { get; set; }
    }
}
