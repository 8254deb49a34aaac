/*
 * Serves NhanVien rows that tie a NguoiDung to a ChucVu and a PhongBan, together with the
 * NguoiDung's NguoiDungThuocNhomQuyen links. Get pages NhanVien rows, optionally narrowed to one
 * PhongBanId. For each row it loads the NguoiDung, the ChucVus of every row sharing that NhanVien
 * Id, and the NhomQuyens linked to the NguoiDung, and returns these with unfiltered PhongBan,
 * ChucVu and NhomQuyen lookup lists. Put replaces the stored rows wholesale: it deletes all
 * NhanVien rows with the given Id and inserts one per submitted ChucVu, then does the same for the
 * NguoiDung's NhomQuyen links.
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
    public class NguoiDungThuocPhongBanController : BaseApiController
    {
        [HttpGet]
        public Dictionary<string, object> Get(
                string expand = "",
                string filter = null,
                string sort = "CreatedOn DESC",
                int page = 1,
                int pageSize = 10
            )
        {
            // The response is a string-keyed bag, so clients read each part by the key names set
            // at the end of this method.
            Dictionary<string, object> returnValue = new Dictionary<string, object>();
            object[] filterValues = new object[0];
            // A supplied filter is not a where expression here; it is taken as a PhongBanId value.
            if (filter !=null)
            {
                // The value goes in as parameter @0 rather than being pasted into the clause text.
                filterValues = new object[] { filter };
                filter = "PhongBanId = @0";
            }
            else
            {
                // With no filter, "1=1" matches every row, so Paged still receives a valid where
                // clause.
                filter = "1=1";
            }
            // Paged fills this through its out parameter with the count of all matching rows, not
            // just the rows on the requested page.
            int totalRow = 0;

            // The three lookup lists are loaded in full, without paging or filtering.
            IEnumerable<PhongBan> phongBans = NDContext.PhongBans.All();

            IEnumerable<ChucVu> chucVus =  NDContext.ChucVus.All();
            var apiChucVus = Mapper.Map<IEnumerable<ChucVu>, IEnumerable<ApiChucVu>>(chucVus);
            
            IEnumerable<NhomQuyen> nhomQuyens = NDContext.NhomQuyens.All();
            var apiNhomQuyens = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(nhomQuyens);


            // With the defaults this is page 1 of size 10, ordered by CreatedOn DESC.
            IEnumerable<NhanVien> nhanViens = NDContext.NhanViens.Paged(out totalRow, filter, NDFilter.OrderBy(sort), page, pageSize, filterValues);
            List<ApiNguoiDungThuocPhongBan> apiNguoiDungThuocPhongBans = new List<ApiNguoiDungThuocPhongBan>();
            foreach (var item in nhanViens)
            {
                ApiNguoiDungThuocPhongBan apiNguoiDungThuocPhongBan = new ApiNguoiDungThuocPhongBan();
                apiNguoiDungThuocPhongBan.NhanVienId = item.Id;
                // This runs one query per row on the page.
                NguoiDung nguoiDung = NDContext.NguoiDungs.Single(item.NguoiDungId);
                apiNguoiDungThuocPhongBan.ApiNguoiDung = Mapper.Map<NguoiDung, ApiNguoiDung>(nguoiDung);

                // Put inserts one row per ChucVu, all under the same NhanVien Id, so every row
                // with this Id is fetched to gather all its ChucVuIds.
                IEnumerable<NhanVien> nhanVienTheoId = NDContext.NhanViens.All("Id=@0", null, 0, item.Id);
                var chucvuid = nhanVienTheoId.CommaSeparate(t=>t.ChucVuId);
                // The joined ids fill the In list, so ChucVuIds 3 and 7 give "Id In (3,7)". An
                // empty join uses "1=0" instead, which returns no ChucVu rather than an invalid
                // "In ()".
                IEnumerable<ChucVu> chucVus2 = NDContext.ChucVus.All(chucvuid == "" ? "1=0" : " Id In (" + chucvuid + ")");
                apiNguoiDungThuocPhongBan.ApiChucVus.AddRange(Mapper.Map<IEnumerable<ChucVu>, IEnumerable<ApiChucVu>>(chucVus2));

                // NhomQuyen links are keyed by NguoiDungId, not by the NhanVien Id, and use the
                // same empty-list guard.
                IEnumerable<NguoiDungThuocNhomQuyen> nguoiDungThuocNhomQuyens = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", null, 0, item.NguoiDungId);
                var nhomquyenid = nguoiDungThuocNhomQuyens.CommaSeparate(t => t.NhomQuyenId);
                apiNguoiDungThuocPhongBan.ApiNhomQuyens = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(NDContext.NhomQuyens.All(nhomquyenid == "" ? "1=0" : "Id In (" + nhomquyenid + ")")).ToList();
                apiNguoiDungThuocPhongBans.Add(apiNguoiDungThuocPhongBan);
            }
            returnValue["PhongBans"] = phongBans;
            returnValue["ChucVus"] = apiChucVus;
            returnValue["NhomQuyens"] = apiNhomQuyens;
            // The "ToTalRow" spelling is part of the response contract.
            returnValue["ToTalRow"] = totalRow;
            returnValue["apiNguoiDungThuocPhongBan"] = apiNguoiDungThuocPhongBans;
            return returnValue;
        }

        [HttpPut]
        public ApiNguoiDungThuocPhongBan Put([FromBody]ApiNguoiDungThuocPhongBan apiNguoiDungThuocPhongBan)
        {
            IEnumerable<NhanVien> nhanviens = NDContext.NhanViens.All("Id=@0", null, 0, apiNguoiDungThuocPhongBan.NhanVienId);
            foreach (NhanVien nhanvien in nhanviens)
            {
                // Deleting first turns the submitted ChucVus into the complete new set. An empty
                // ApiChucVus leaves no row with this Id.
                nhanvien.Delete();
            }
            foreach (var item in apiNguoiDungThuocPhongBan.ApiChucVus)
            {
                NhanVien nhanVien = new NhanVien();
                // Each inserted row reuses the same NhanVienId, giving one row per ChucVu.
                nhanVien.Id = apiNguoiDungThuocPhongBan.NhanVienId;
                nhanVien.ChucVuId = item.Id;
                nhanVien.NguoiDungId = apiNguoiDungThuocPhongBan.ApiNguoiDung.Id;
                // The new rows keep the PhongBanId of the first pre-existing row. If none existed,
                // FirstOrDefault yields the type's default.
                nhanVien.PhongBanId = nhanviens.Select(t => t.PhongBanId).FirstOrDefault();
                nhanVien.Insert();
            }
            // The NhomQuyen links go through the same delete-then-insert, keyed by
            // ApiNguoiDung.Id, so ApiNguoiDung must be present in the body.
            IEnumerable<NguoiDungThuocNhomQuyen> nguoiDungThuocNhomQuyens = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0",null, 0, apiNguoiDungThuocPhongBan.ApiNguoiDung.Id);
            foreach (NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyen in nguoiDungThuocNhomQuyens)
            {
                nguoiDungThuocNhomQuyen.Delete();
            }
            foreach (var item in apiNguoiDungThuocPhongBan.ApiNhomQuyens)
            {
                NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen();
                nguoiDungThuocNhomQuyen.NguoiDungId = apiNguoiDungThuocPhongBan.ApiNguoiDung.Id;
                nguoiDungThuocNhomQuyen.NhomQuyenId = item.Id;
                nguoiDungThuocNhomQuyen.Insert();
            }
            // The body is echoed back as received.
            return apiNguoiDungThuocPhongBan;
        }

        [HttpDelete]
        public void Delete(int? id)
        {
            var nhanvien = NDContext.NhanViens.Single(id);
            nhanvien.Delete();
        }
    }
}
