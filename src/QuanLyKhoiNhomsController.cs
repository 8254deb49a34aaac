/*
 * Manages NhomLamViec records and their NguoiDungThamGiaNhom membership rows. The id-based Get
 * loads one NhomLamViec, pages its member NguoiDungs and attaches each member's PhongBans. It also
 * returns every NguoiDung outside the group and all PhongBans. AddNguoiDung and DeleteguoiDung
 * insert or remove a single membership row. The Put overloads map a body onto a NhomLamViec or a
 * NhomQuyen and update it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

using AutoMapper;
using HRM.Domain;
using QUADARIO.Base.Rest.v1;
using PSC.UseFul;

namespace QUADARIO.Security.Rest.v1
{
    public class QuanLyKhoiNhomsController : BaseApiController
    {
        [HttpGet]
        public IEnumerable<ApiNguoiDungThuocKhoiNhom> Get(string id = "", string expand = "")
        {
            return new List<ApiNguoiDungThuocKhoiNhom>();
        }

        [HttpGet]
        public Dictionary<string, object> Get(
            int? id,
            string expand = "",
            string filter = null,
            string sort = "CreatedOn DESC",
            int page = 1,
            int pageSize = 10)
        {
            Dictionary<string, object> returnValue = new Dictionary<string, object>();
            ApiNguoiDungThuocKhoiNhom apinguoidungthuockhoinhom = new ApiNguoiDungThuocKhoiNhom();
            var nhomlamviec = NDContext.NhomLamViecs.Single(id);
            var apinhomlamviec = Mapper.Map<NhomLamViec, ApiNhomLamViec>(nhomlamviec);
            apinguoidungthuockhoinhom.ApiNhomLamViec = apinhomlamviec;
            // Membership rows for this group are read with the client sort and the id bound as @0.
            var nguoiDungThamGiaNhoms = NDContext.NguoiDungThamGiaNhoms.All("NhomLamViecId=@0", NDFilter.OrderBy(sort), args: id); 
            // The member NguoiDungIds are joined for use in the In and Not In clauses below.
            var nguoidungthamgianhom = nguoiDungThamGiaNhoms.CommaSeparate(t => t.NguoiDungId);
            int totalRow = 0;
            IEnumerable<NguoiDung> nguoiDungs = NDContext.NguoiDungs.Paged(out totalRow, nguoidungthamgianhom == "" ? "1=0" : "Id In(" + nguoidungthamgianhom + ")", null, page, pageSize);
            var apiNguoiDungs = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(nguoiDungs);
                
            foreach (var item in apiNguoiDungs)
            {
                var apinguoidungphongban = new ApiNguoiDungPhongBan();
                apinguoidungphongban.ApiNguoiDung = item;
                // Each member costs its own PhongBan query.
                var phongbans = NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(item.Id);
                apinguoidungphongban.ApiPhongBans.AddRange(Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(phongbans));
                apinguoidungthuockhoinhom.ApiNguoiDungPhongBans.Add(apinguoidungphongban);
            }
            returnValue["apiNguoiDungThuocKhoiNhom"] = apinguoidungthuockhoinhom;
            // totalLength counts members across all pages, not the members on this page.
            returnValue["totalLength"] = totalRow;
            // This is the complement of the member set. With no members the where clause is null
            // instead of an empty "Not In()".
            var nguoidungs = NDContext.NguoiDungs.All(nguoidungthamgianhom == "" ? null : "Id Not In(" + nguoidungthamgianhom + ")");
            var apiNguoiDungs2 = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(nguoidungs);
            returnValue["apiNguoiDungKhongThuocNhomLamViecs"] = apiNguoiDungs2;
            // All PhongBans are returned unpaged.
            var phongbans2 = NDContext.PhongBans.All();
            var apiphongbans2 = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(phongbans2);
            returnValue["apiPhongBans"] = apiphongbans2;
            return returnValue;
        }
        
        [HttpPost]
        public ApiNguoiDungThuocKhoiNhom Post([FromBody]ApiNguoiDungThuocKhoiNhom apinhanvienthuocnhomquyen)
        {
            
            return apinhanvienthuocnhomquyen;
        }
        [HttpPut]
        public ApiNhomLamViec Put(int? id, [FromBody]ApiNhomLamViec apinhomlamviec)
        {
            // The update uses the Id from the body; the route id is not read.
            var nhomlamviec = Mapper.Map<ApiNhomLamViec, NhomLamViec>(apinhomlamviec);
            nhomlamviec.Update();
            return apinhomlamviec;
        }

        [HttpPut]
        [Route("NguoiDungThuocKhoiNhom/UpdataPhongBan")]
        public void UpdataPhongBan([FromBody]ApiNguoiDungThuocKhoiNhom apinguoidungthuocnhomquyen)
        {

        }
        [HttpPut]
        public void Put([FromBody] ApiNhomQuyen apinhomquyen)
        {
            // This overload is told apart by its ApiNhomQuyen body type and returns nothing.
            var nhomquyen = Mapper.Map<ApiNhomQuyen, NhomQuyen>(apinhomquyen);
            nhomquyen.Update();
        }

        [HttpPost]
        [Route("NguoiDungThuocKhoiNhom/AddNguoiDung")]
        public void AddNguoiDung(int? idKhoiNhom, int? idNguoiDung)
        {
            // Both ids must be present, and an idNguoiDung of -1 is rejected as well. Otherwise
            // the call does nothing and reports no error.
            if (idKhoiNhom!=null && idNguoiDung !=null && idNguoiDung!= -1)
            {
                NguoiDungThamGiaNhom nguoiDungThamGiaNhom = new NguoiDungThamGiaNhom();
                nguoiDungThamGiaNhom.NhomLamViecId = idKhoiNhom;
                nguoiDungThamGiaNhom.NguoiDungId = idNguoiDung;
                nguoiDungThamGiaNhom.Insert();
            }
        }

        [HttpDelete]
        [Route("NguoiDungThuocKhoiNhom/DeleteNguoiDung")]
        public void DeleteguoiDung(int? idKhoiNhom, int? idNguoiDung)
        {
            // The membership row is found by both keys, bound as @0 and @1.
            var nguoiDungThamGiaNhom = NDContext.NguoiDungThamGiaNhoms.Single("NhomLamViecId=@0 and NguoiDungId=@1",idKhoiNhom, idNguoiDung);
            nguoiDungThamGiaNhom.Delete();
        }
    }
}
