/*
 * Serves REST endpoints for ChucVu records. List reads come either from a paged NDContext query or
 * from SecurityCache, and a name search is open to anonymous callers. Writes map the Api model to
 * the entity, record an audit entry through SetLog, call Insert, Update or Delete on the entity
 * and write a log4net line. Every write path logs any exception and rethrows it, so the caller
 * still sees the error. Authentication is required except on the two endpoints marked
 * AllowAnonymous.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class ChucVusController : BaseApiController
    {
        /// <summary>
        /// One static log4net logger shared by all instances, used for the info and error lines of
        /// the write endpoints.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof(ChucVusController));

        // GET api/v1/<controller>
        [HttpGet]
        public Dictionary<string, object> Get(
            string expand = "",
            string filter = null,
            string sort = "CreatedOn DESC",
            int page = 1,
            int? pageSize = null)
        {
            try
            {
                var result = new Dictionary<string, object>();
                IEnumerable<ApiChucVu> apiChucVus = new List<ApiChucVu>();
                var totalRow = 0;
                IEnumerable<ChucVu> chucVus;
                // With a pageSize, filter and sort go through NDFilter into a paged query that
                // also sets totalRow; without one the whole cached list is used and totalRow stays
                // 0, so that branch gives no usable count.
                if (pageSize.HasValue)
                    chucVus = NDContext.ChucVus.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize.Value, args);
                else chucVus = SecurityCache.ChucVus.ToList();

                apiChucVus = Mapper.Map<IEnumerable<ChucVu>, IEnumerable<ApiChucVu>>(chucVus).ToList();
                // Every response also carries all PhongBan rows whose Loai is "donvi", whatever
                // the filter or paging.
                result["ApiDonVis"] = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All(where: "Loai = @0", args: "donvi")).ToList();
                result["ApiChucVus"] = apiChucVus;
                // Clients read the fixed keys ApiDonVis, ApiChucVus and TotalRow by name.
                result["TotalRow"] = totalRow;
                return result;
            }
            catch (BusinessLayerException ble)
            {
                throw ble;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //GET api/v1/<controller>
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/ChucVus/GetDSChucVu")]
        public List<ApiChucVu> GetDSChucVu(string expand = "")
        {
            // Starts as an empty list, so both branches return an empty list rather than null when
            // nothing matches.
            var result = new List<ApiChucVu>();
            // A non-empty expand is a substring search: it is wrapped in % and bound as @0, and at
            // most 10 rows with only Id and Ten are returned; e.g. expand "ke" matches any Ten
            // containing "ke".
            if (!string.IsNullOrEmpty(expand))
            {
                string s = "select top 10 Id, Ten from ChucVu";
                string filter = "Ten like @0";
                var chucVus = NDContext.ChucVus.Query(s + " Where " + filter, "%" + expand + "%");
                if (chucVus.Count() > 0)
                    result = Mapper.Map<List<ChucVu>, List<ApiChucVu>>(chucVus.ToList());
            }
            else
            {
                // Without expand, every ChucVu row is returned with no top-10 limit.
                var chucVus = NDContext.ChucVus.All();
                if (chucVus.Count() > 0)
                    result = Mapper.Map<List<ChucVu>, List<ApiChucVu>>(chucVus.ToList());
            }
            return result;
        }

        // GET api/v1/<controller>/5
        [HttpGet]
        public ApiChucVu Get(int? id, string expand = "")
        {
            try
            {
                var result = new ApiChucVu();
                // A null id yields a blank ApiChucVu instead of a query or an error.
                if (id != null)
                {
                    result = Mapper.Map<ChucVu, ApiChucVu>(NDContext.ChucVus.Single(id));
                }
                return result;
            }
            catch (BusinessLayerException ble)
            {
                throw ble;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }    
        
        // POST api/v1/<controller>
        [HttpPost]
        public ApiChucVu Post([FromBody]ApiChucVu apichucvu)
        {
            try
            {
                // Ten is required; null, empty or whitespace-only values raise a
                // BusinessLayerException with code 500 before anything is mapped or written.
                if (string.IsNullOrWhiteSpace(apichucvu.Ten))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên");

                var chucvu = Mapper.Map<ApiChucVu, ChucVu>(apichucvu);

                // SetLog gets null as the old value and the new entity, and runs before Insert, so
                // the audited entity has no Id yet.
                SetLog(IdNguoiDangNhap, null, chucvu);

                // The Id from Insert is stored on the entity, but the response is the request
                // object, so the new Id is not sent back.
                chucvu.Id = chucvu.Insert();
                Log.InfoFormat("Thêm mới chức vụ");              

                return apichucvu;
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi thêm mới chức vụ - Ex: {0}", bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi thêm mới chức vụ - Ex: {0}", ex));
                throw ex;
            }
        }

        // PUT api/v1/<controller>/5
        [HttpPut]
        public ApiChucVu Put(int? id, [FromBody]ApiChucVu apichucvu)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(apichucvu.Ten))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên");
                var chucvu = Mapper.Map<ApiChucVu, ChucVu>(apichucvu);
                var chucVuUpdate = SecurityCache.ChucVus.Single(t => t.Id == chucvu.Id);
                
                // SetLog gets the stored row found by the route id as the old value and the mapped
                // body as the new one; Update is then called on the mapped body.
                SetLog(IdNguoiDangNhap, NDContext.ChucVus.Single(id), chucvu);

                chucvu.Update();

                Log.InfoFormat(string.Format("Cập nhật chức vụ - Id: {0}", id));

                return apichucvu;
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi cập nhật chức vụ - Id: {0} - Ex: {1}", id, bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi cập nhật chức vụ - Id: {0} - Ex: {1}", id, ex));
                throw ex;
            }
        }

        // DELETE api/v1/<controller>/5
        [HttpDelete]
        public void Delete(int? id)
        {
            try
            {
                // The row is loaded first so SetLog can record it as the old value with null as
                // the new one, and Delete runs on that loaded instance.
                var chucvu = NDContext.ChucVus.Single(id);

                SetLog(IdNguoiDangNhap, chucvu, null);

                chucvu.Delete();

                Log.InfoFormat(string.Format("Xóa chức vụ - Id: {0}", id));
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa chức vụ - Id: {0} - Ex: {1}", id, bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa chức vụ - Id: {0} - Ex: {1}", id, ex));
                throw ex;
            }

        }

        [HttpPost]
        [Route("api/v1/chucvus/XoaDanhSach")]
        public void XoaDanhSach([FromBody]IEnumerable<ApiChucVu> apichucvus)
        {
            try
            {
                // Posted items are mapped straight to entities without reloading, and the whole
                // list is audited in one SetLog call before any row is deleted.
                var chucvus = Mapper.Map<IEnumerable<ApiChucVu>, IEnumerable<ChucVu>>(apichucvus);
                SetLog(IdNguoiDangNhap, chucvus, null);

                // Rows are deleted one at a time, so an exception part-way stops the loop after
                // earlier rows are already deleted; it is then logged and rethrown.
                foreach (var chucvu in chucvus)
                {
                    chucvu.Delete();
                }

                Log.InfoFormat("Xóa danh sách chức vụ");
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi Xóa danh sách chức vụ - Ex: {0}", bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa danh sách chức vụ - Ex: {0}", ex));
                throw ex;
            }
        }

        [Route("api/v1/chucvus/KiemTraChucVuNayDaCoChua")]
        [AllowAnonymous]
        [HttpGet]
        public bool KiemTraChucVuNayDaCoChua(string filter = "")
        {
            // Filter text goes through NDFilter.Where as in the list endpoint, and the result is
            // true when at least one ChucVu row matches.
            return NDContext.ChucVus.Count(NDFilter.Where(filter, out var args), args) != 0;
        }

    }

}
