/*
 * Carries one ApiPhongBan for transfer: flat ids, codes and contact fields, parent links given
 * both by id and by object, and several lists of related entities. The constructor sets nothing,
 * so every list property starts null and a caller must assign one before adding to it.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using QUADARIO.Security;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
namespace QUADARIO.Security.Rest.v1
{
    public class ApiPhongBan : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiPhongBan()
        {
        }
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string TenCha { get; set; }
        public string MaPhongBan { get; set; }
        public int? ThuTu { get; set; }
        public string DiaChi { get; set; }
        public string SoDT { get; set; }
        public string Email { get; set; }
        public string Photo { get; set; }
        /// <summary>
        /// Parent links appear both as ids here and as ApiPhongBan objects in ThuocDonVi and
        /// ThuocDonViNhom; nothing in this type keeps the two in step.
        /// </summary>
        public int? PhongBanParentId { get; set; }
        public int? PhongBanTheoNhomParentId { get; set; }
        public string Loai { get; set; }
        public bool? CoCon { get; set; }
        public int? ThuocDonViId { get; set; }
        public string SoDTCanBo { get; set; }
        public string SoDTDDCoQuan { get; set; }
        public string EmailCanBo { get; set; }
        public string EmailNguoiDungDauCQ { get; set; }
        public string EmailCCHC1 { get; set; }
        public string EmailCCHC2 { get; set; }
        public string TenDonViSMS { get; set; }
        public string MaBuuDien { get; set; }
        public bool? IsNhanHSLienThong { get; set; }
        public bool? IsNotUse { get; set; }
        public ApiPhongBan ThuocDonVi { get; set; }
        public ApiPhongBan ThuocDonViNhom { get; set; }
        public int? CapTiepNhan { get; set; }

        public List<QUADARIO.Base.Rest.v1.ApiEntity> NhanViens { get; set; }
        /// <summary>
        /// Unlike the other lists here, this one holds PhongBan rather than Api-prefixed items.
        /// </summary>
        public List<PhongBan> DanhSachPhongBan { get; set; }
        public List<ApiPhongBan> DonVis { get; set; }
        public List<ApiPhanMem> DanhSachPhanMem { get; set; }

        public List<ApiPhanMem> ToanBoPhanMem { get; set; }
        public List<ApiDonViPhamMem> DonViPhanMems { get; set; }
        public bool? IsDelete { get; set; }
    }
}
