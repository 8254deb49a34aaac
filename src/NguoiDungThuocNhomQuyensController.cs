/*
 * Serves the membership of users in permission groups (NhomQuyen) over HTTP. The list Get returns
 * raw membership rows, optionally filtered through NDFilter. The by-id Get builds one dictionary
 * for a group: its members for the current page, each with their departments, the total member
 * count, the users outside the group and every department. AddNguoiDung and DeleteguoiDung insert
 * or delete a single membership row keyed by group id and user id. Put maps an ApiNhomQuyen back
 * to a NhomQuyen and updates it. Results are mapped to Api types with Map.
 */
using System.Collections.Generic;
using PSC.UseFul;

namespace QUADARIO.Security.Rest.v1
{

    /// <summary>
    /// Controller class for NguoiDungThuocNhomQuyen.
    /// </summary>
    public class NguoiDungThuocNhomQuyensController : BaseApiController
    {
        /// <summary>
        /// Gets list of entity filtered by specified criteria. If no criteria is specified all records will be returned.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="expand">The expand.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="page">The page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>IEnumerable&lt;ApiNguoiDungThuocNhomQuyen&gt;.</returns>
        [System.Web.Http.HttpGet()]
        public IEnumerable<ApiNguoiDungThuocNhomQuyen> Get(string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {

            // With no filter every membership row is returned, and sort, page and pageSize are
            // ignored.
            if (filter == null)
                return NDContext.NguoiDungThuocNhomQuyens.All().Map<IEnumerable<NguoiDungThuocNhomQuyen>, IEnumerable<ApiNguoiDungThuocNhomQuyen>>();
            // NDFilter.Where turns the filter text into a where clause and fills args with its
            // parameters, which are bound in the query along with the sort; page and pageSize are
            // not used in this branch either.
            var rs = NDContext.NguoiDungThuocNhomQuyens.All(NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), 0, args);
            return rs.Map<IEnumerable<NguoiDungThuocNhomQuyen>, IEnumerable<ApiNguoiDungThuocNhomQuyen>>();
        }

        [System.Web.Http.HttpGet()]
        public System.Collections.Generic.Dictionary<string, object> Get(int? id, string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            var rs = new Dictionary<string, object>();
            var api = new ApiNguoiDungThuocNhomQuyen();
            // The group itself is loaded by id, mapped, and placed in the NhomQuyen slot of the
            // response object.
            var nhomquyen = NDContext.NhomQuyens.Single(id);
            var apinhomquyen = nhomquyen.Map<NhomQuyen, ApiNhomQuyen>();
            api.NhomQuyen = apinhomquyen;

            // The group's membership rows are read with id bound to @0, and their NguoiDungId
            // values are joined into the comma-separated list that goes inside the In(...) clauses
            // below.
            var nguoidungthuocnhomquyens = NDContext.NguoiDungThuocNhomQuyens.All("NhomQuyenId=@0", NDFilter.OrderBy(sort), 0, id);
            string filter2 = nguoidungthuocnhomquyens.CommaSeparate(t => t.NguoiDungId);
            int totalLen;
            // "Id In()" would not be a valid clause for a group with no members, so the
            // always-false "1=0" is used instead, giving an empty page and the count the paging
            // call reports for it.
            var nguoidungs = NDContext.NguoiDungs.Paged(out totalLen, filter2 == "" ? "1=0" : $"Id In({filter2})", null, page, pageSize);
            var apinguoidungs = nguoidungs.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>();
            // Each user on the page is paired with the departments returned for that user, which
            // means one department query per user on the page.
            foreach (var nguoidung in apinguoidungs)
            {
                var apinguoidungphongban = new ApiNguoiDungPhongBan();
                apinguoidungphongban.ApiNguoiDung = nguoidung;
                var phongbans = NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(nguoidung.Id);
                apinguoidungphongban.ApiPhongBans.AddRange(phongbans.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>());
                api.ApiNguoiDungPhongBans.Add(apinguoidungphongban);
            }
            rs["apiNguoiDungThuocNhomQuyen"] = api;
            rs["totalLength"] = totalLen;

            // Users outside the group are loaded without paging; when the group has no members the
            // filter is null, so every user is returned.
            var nguoidungnotins = NDContext.NguoiDungs.All(filter2 == "" ? null : $"Id Not In({filter2})", null);
            var apinguoidungnotins = nguoidungnotins.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>();
            rs["apiNguoiDungKhongThuocNhomQuyens"] = apinguoidungnotins;

            // Every department is added under apiPhongBans, unfiltered and unpaged.
            var phongbans2 = NDContext.PhongBans.All();
            var apiphongbans2 = phongbans2.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>();
            rs["apiPhongBans"] = apiphongbans2;

            return rs;

        }

        /// <summary>
        /// Posts the specified nguoidungthuocnhomquyen.
        /// </summary>
        /// <param name="apinhanvienthuocnhomquyen">The nguoidungthuocnhomquyen.</param>
        /// <returns>ApiNguoiDungThuocNhomQuyen.</returns>
        [System.Web.Http.HttpPost()]
        public ApiNguoiDungThuocNhomQuyen Post([System.Web.Http.FromBody] ApiNguoiDungThuocNhomQuyen apinhanvienthuocnhomquyen)
        {
            return apinhanvienthuocnhomquyen;
        }



        [System.Web.Http.Route("NguoiDungThuocNhomQuyen/UpdataPhongBan")]
        [System.Web.Http.HttpPut()]
        public void UpdataPhongBan([System.Web.Http.FromBody] ApiNguoiDungThuocNhomQuyen apinguoidungthuocnhomquyen)
        {
        }

        /// <summary>
        /// Puts the specified nguoidungthuocnhomquyen.
        /// </summary>
        /// <param name="apinhomquyen">The API nguoidungthuocnhomquyen.</param>
        [System.Web.Http.HttpPut()]
        public void Put([System.Web.Http.FromBody] ApiNhomQuyen apinhomquyen)
        {
            // Only the NhomQuyen mapped from the body is updated; no membership rows are touched
            // here.
            var nhomquyen = apinhomquyen.Map<ApiNhomQuyen, NhomQuyen>();
            nhomquyen.Update();

        }

        [System.Web.Http.Route("NguoiDungThuocNhomQuyen/AddNguoiDung")]
        [System.Web.Http.HttpPost()]
        public void AddNguoiDung(int? idNhomQuyen, int? idNguoiDung)
        {
            // Nothing is inserted unless both ids are present and the user id is not -1; otherwise
            // the call returns without error.
            if (idNhomQuyen != null && idNguoiDung != null && idNguoiDung != -1)
            {
                var nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen();
                nguoiDungThuocNhomQuyen.NhomQuyenId = idNhomQuyen;
                nguoiDungThuocNhomQuyen.NguoiDungId = idNguoiDung;
                nguoiDungThuocNhomQuyen.Insert();
            }
        }
        [System.Web.Http.Route("NguoiDungThuocNhomQuyen/DeleteguoiDung")]
        [System.Web.Http.HttpDelete()]
        public void DeleteguoiDung(int? idNhomQuyen, int? idNguoiDung)
        {
            // The membership row is found by both ids bound as parameters, and is then deleted
            // through the returned object.
            var nguoiDungThuocNhomQuyen = NDContext.NguoiDungThuocNhomQuyens.Single("NhomQuyenId=@0 and NguoiDungId=@1", idNhomQuyen, idNguoiDung);
            nguoiDungThuocNhomQuyen.Delete();
        }


    }
}
