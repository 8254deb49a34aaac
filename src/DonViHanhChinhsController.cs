/*
 * Serves REST endpoints that list, read, create, update, reorder and delete DonViHanhChinh
 * records. The paged list queries NDContext directly, while single reads, tree renderings and the
 * lookups behind writes go through the in-memory SecurityCache. Each write maps the incoming
 * ApiDonViHanhChinh to a DonViHanhChinh with AutoMapper, then calls SetLog with the signed-in user
 * id, the previous state and the new state, and only after that calls Insert, Update or Delete on
 * the entity itself. A unit whose Cap is "tinhthanhpho" is always attached under the cached unit
 * named "Root"; any other unit must arrive with a ChaId. Read endpoints opt out of the class-level
 * Authorize, while the write endpoints keep it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class DonViHanhChinhsController : BaseApiController
    {
        /// <summary>
        /// Shared log4net logger. Every write endpoint logs its success at info level, and Post,
        /// Put and Delete log failures at error level before rethrowing them.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DonViHanhChinhsController));

        // GET api/DonViHanhChinhs
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC",
            int page = 1, int pageSize = 10)
        {
            try
            {
                Dictionary<string, object> response = new Dictionary<string, object>();
                int totalRow = 0;
                IEnumerable<ApiDonViHanhChinh> apidonvihanhchinhs = new List<ApiDonViHanhChinh>();
                // NDFilter.Where turns the client filter into a where clause and its argument list
                // in args. A null result becomes "" so that the append below works.
                filter = NDFilter.Where(filter, out var args) ?? "";
                // The "tinhthanhpho" condition is always added, so this endpoint only lists units
                // of that Cap. " and" is inserted only when a clause already exists: a blank
                // filter gives " cap='tinhthanhpho'", and a translated clause A gives "A and
                // cap='tinhthanhpho'".
                filter += (string.IsNullOrWhiteSpace(filter) ? "" : " and") + " cap='tinhthanhpho'";
                // Paged returns one page of rows and sets totalRow through its out parameter,
                // using the same args that were produced with the filter clause.
                IEnumerable<DonViHanhChinh> paged = NDContext.DonViHanhChinhs
                    .Paged(out totalRow, filter, NDFilter.OrderBy(sort), page, pageSize, args);
                apidonvihanhchinhs = AutoMapper.Mapper.Map<IEnumerable<DonViHanhChinh>, IEnumerable<ApiDonViHanhChinh>>(paged);
                // Clients read the count under this exact key, "ToTalRow", and the rows under
                // "ApiDonViHanhChinhs".
                response["ToTalRow"] = totalRow;
                response["ApiDonViHanhChinhs"] = apidonvihanhchinhs;
                return response;
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The result comes from the cached tree in SecurityCache.DonViHanhChinhTree, rendered with
        /// an identity selector into a single DonViHanhChinh and then mapped to the API type.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/DonViHanhChinhs/GetTree")]
        public ApiDonViHanhChinh Get(int? donviId = null, bool? capTinhThanhPho = null, string expand = "", string filter = null, string sort = "CreatedOn DESC")
        {
            try
            {
                var donViHanhChinhGoc = SecurityCache.DonViHanhChinhTree.RenderDonViHanhChinhList(t => t);
                return AutoMapper.Mapper.Map<DonViHanhChinh, ApiDonViHanhChinh>(donViHanhChinhGoc);
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The action returns an HttpResponseMessage, so Web API sends the cached HTML string as
        /// is, as UTF-8 text/html, instead of serializing it as a JSON string. donviId defaults to
        /// 1 and is passed to SecurityCache.DonViHanhChinhTreeRendered.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/DonViHanhChinhs/QuanLyDonViHanhChinhTree")]
        public HttpResponseMessage GetTree(int? donviId = 1, string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            try
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StringContent(SecurityCache.DonViHanhChinhTreeRendered(donviId), Encoding.UTF8);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
                return response;
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same response shape as QuanLyDonViHanhChinhTree, but the HTML comes from
        /// SecurityCache.DanhSachDonViHanhChinhTreeRenderByParent for the given donviId.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/DonViHanhChinhs/DanhSachDonViTreeByParentHoSo")]
        public HttpResponseMessage DanhSachDonViTreeByParentHoSo(int? donviId = 1, string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            try
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StringContent(SecurityCache.DanhSachDonViHanhChinhTreeRenderByParent(donviId), Encoding.UTF8);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
                return response;
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // GET api/DonViHanhChinhs/5
        [AllowAnonymous]
        [HttpGet]
        public ApiDonViHanhChinh Get(int? id, string expand = "")
        {
            try
            {
                var apidonvihanhchinh = new ApiDonViHanhChinh();
                // With an id, Single throws if the cache holds no unit, or more than one unit,
                // with that Id, and the catch blocks rethrow that exception. Without an id, the
                // result is a blank model with Cap preset to "tinhthanhpho", which Post would
                // place under "Root".
                if (id.HasValue)
                {
                    apidonvihanhchinh =AutoMapper.Mapper.Map<DonViHanhChinh, ApiDonViHanhChinh>(SecurityCache.DonViHanhChinhs.Single(t => t.Id == id));
                }
                else apidonvihanhchinh.Cap = "tinhthanhpho";
                return apidonvihanhchinh;
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // POST api/DonViHanhChinhs
        [HttpPost]
        public ApiDonViHanhChinh Post([FromBody] ApiDonViHanhChinh apidonvihanhchinh)
        {
            try
            {
                // Ten is the only field validated up front, and a blank or whitespace Ten is
                // rejected with code 500.
                if (string.IsNullOrWhiteSpace(apidonvihanhchinh.Ten))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên");
                // For a "tinhthanhpho" unit, any ChaId sent by the client is overwritten with the
                // Id of the cached unit whose Ten is exactly "Root". Single throws unless exactly
                // one such unit exists. Every other Cap must supply its own ChaId.
                if (apidonvihanhchinh.Cap == "tinhthanhpho")
                {
                    apidonvihanhchinh.ChaId = SecurityCache.DonViHanhChinhs.Single(t => t.Ten == "Root").Id;
                }
                else
                {
                    if (!apidonvihanhchinh.ChaId.HasValue)
                        throw new BusinessLayerException(500, "Vui lòng chọn đơn vị hành chính trực thuộc");
                }

                var donvihanhchinh = AutoMapper.Mapper.Map<ApiDonViHanhChinh, DonViHanhChinh>(apidonvihanhchinh);

                // The previous state is null and the new state is the mapped entity. The call
                // happens before Insert, so the logged entity does not yet carry its new Id.
                SetLog(IdNguoiDangNhap, null, donvihanhchinh);


                // Insert returns the generated key, which is written back so the mapped response
                // carries the new Id.
                donvihanhchinh.Id = donvihanhchinh.Insert();
                Log.InfoFormat($"Thêm mới đơn vị hành chính");
                apidonvihanhchinh = AutoMapper.Mapper.Map<DonViHanhChinh, ApiDonViHanhChinh>(donvihanhchinh);
                return apidonvihanhchinh;
            }
            catch (BusinessLayerException businessLayerException)
            {
                // Failures are logged together with the full exception text and then rethrown to
                // the caller.
                Log.ErrorFormat($"Thêm mới đơn vị hành chính - Ex: {businessLayerException}");
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Thêm mới đơn vị hành chính - Ex: {ex}");
                throw ex;
            }
        }

        // PUT api/DonViHanhChinhs/5
        [HttpPut]
        public ApiDonViHanhChinh Put(int? id, [FromBody] ApiDonViHanhChinh apidonvihanhchinh)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(apidonvihanhchinh.Ten))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên");
                // Parent rules are the same as in Post. For "tinhthanhpho" the ChaId is forced to
                // the "Root" unit's Id, and otherwise a missing ChaId is rejected.
                if (apidonvihanhchinh.Cap == "tinhthanhpho")
                {
                    apidonvihanhchinh.ChaId = SecurityCache.DonViHanhChinhs.Single(t => t.Ten == "Root").Id;
                }
                else
                {
                    if (!apidonvihanhchinh.ChaId.HasValue)
                        throw new BusinessLayerException(500, "Vui lòng chọn đơn vị hành chính trực thuộc");
                }
                // The entity's Id comes from the request body, not from the route id.
                var donvihanhchinh = AutoMapper.Mapper.Map<ApiDonViHanhChinh, DonViHanhChinh>(apidonvihanhchinh);

                // Single throws when the body Id is not in SecurityCache, so an update for an
                // unknown unit stops here before anything is logged or written.
                var donViHanhChinhUpdate =SecurityCache.DonViHanhChinhs.Single(t => t.Id == donvihanhchinh.Id);
                // The previous state for the log is loaded from NDContext using the route id.
                SetLog(IdNguoiDangNhap, NDContext.DonViHanhChinhs.Single(id), donvihanhchinh);

                // Update writes the mapped entity, so every field comes from the request body.
                donvihanhchinh.Update();
                Log.InfoFormat($"Cập nhật đơn vị hành chính - Id: {id}");
                apidonvihanhchinh = AutoMapper.Mapper.Map<DonViHanhChinh, ApiDonViHanhChinh>(donvihanhchinh);
                return apidonvihanhchinh;
            }
            catch (BusinessLayerException businessLayerException)
            {
                Log.ErrorFormat($"Cập nhật đơn vị hành chính - Id: {id} - Ex: {businessLayerException}");
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Cập nhật đơn vị hành chính - Id: {id} - Ex: {ex}");
                throw ex;
            }
        }
        /// <summary>
        /// Reorders units. Each element's ThuTu is set from its position in the posted list,
        /// starting at 1, so the third element gets ThuTu 3. Each element is logged against its
        /// stored state and then updated one at a time, in list order.
        /// </summary>
        [HttpPost]
        [Route("api/v1/DonViHanhChinhs/UpdatePositionObjects")]
        public void UpdatePositionObjects([FromBody] List<ApiDonViHanhChinh> apidonvihanhchinhs)
        {
            try
            {
                var donvihanhchinhs = AutoMapper.Mapper.Map<List<ApiDonViHanhChinh>, List<DonViHanhChinh>>(apidonvihanhchinhs);
                for (int i = 0; i < donvihanhchinhs.Count; i++)
                {
                    var donvihanhchinh = donvihanhchinhs[i];
                    donvihanhchinh.ThuTu = i + 1;
                    SetLog(IdNguoiDangNhap, NDContext.DonViHanhChinhs.Single(donvihanhchinh.Id), donvihanhchinh);

                    donvihanhchinh.Update();
                    Log.InfoFormat($"Cập nhật đơn vị hành chính - Id: {donvihanhchinh.Id}");
                }
            }
            catch (BusinessLayerException businessLayerException)
            {
                Log.InfoFormat($"Cập nhật đơn vị hành chính - Ex: {businessLayerException}");
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                Log.InfoFormat($"Cập nhật đơn vị hành chính - Ex: {ex}");
                throw ex;
            }
        }
        // DELETE api/DonViHanhChinhs/5
        [HttpDelete]
        public void Delete(int? id)
        {
            try
            {
                // Single throws for a null or unknown id. The delete is then run on the cached
                // instance.
                var donvihanhchinh = SecurityCache.DonViHanhChinhs.Single(t => t.Id == id);
                // The previous state is read from NDContext and the new state is null.
                SetLog(IdNguoiDangNhap, NDContext.DonViHanhChinhs.Single(id), null);

                donvihanhchinh.Delete();
                Log.InfoFormat($"Xóa đơn vị hành chính - Id: {id}");
            }
            catch (BusinessLayerException businessLayerException)
            {
                Log.ErrorFormat($"Lỗi xóa đơn vị hành chính - Id: {id} - Ex: {businessLayerException}");
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi xóa đơn vị hành chính - Id: {id} - Ex: {ex}");
                throw ex;
            }
        }
        /// <summary>
        /// Returns the units of one Cap under one parent, sorted by ThuTu. A null body returns
        /// every "tinhthanhpho" unit regardless of parent. For example, a body with Cap and ChaId
        /// both null becomes Cap "tinhthanhpho" with ChaId set to the parentless unit's Id.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("api/v1/DonViHanhChinhs/GetDanhSachDonViHanhChinhTheoCap")]
        public List<ApiDonViHanhChinh> GetDanhSachDonViHanhChinhTheoCap(TimTheoCap Data)
        {
            try
            {
                List<ApiDonViHanhChinh> response = new List<ApiDonViHanhChinh>();
                if (Data != null)
                {
                    // A missing Cap defaults to "tinhthanhpho", and the missing value is written
                    // into the request object itself.
                    if (Data.Cap == null) Data.Cap = "tinhthanhpho";
                    if (!Data.ChaId.HasValue)
                    { 
                        // Single throws unless exactly one cached unit has no ChaId.
                        var parent = SecurityCache.DonViHanhChinhs.Single(t => !t.ChaId.HasValue);
                        Data.ChaId = parent != null ? parent.Id : 1; //vì id=1 luôn là root
                    }
                    response = AutoMapper.Mapper.Map<List<DonViHanhChinh>, List<ApiDonViHanhChinh>>(SecurityCache.DonViHanhChinhs.Where(t => t.Cap == Data.Cap && t.ChaId == Data.ChaId).OrderBy(t => t.ThuTu).ToList());
                }
                else
                {
                    response = AutoMapper.Mapper.Map<List<DonViHanhChinh>, List<ApiDonViHanhChinh>>(SecurityCache.DonViHanhChinhs.Where(t => t.Cap == "tinhthanhpho").OrderBy(t => t.ThuTu).ToList());
                }
                return response;
            }
            catch (BusinessLayerException businessLayerException)
            {
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Request body for GetDanhSachDonViHanhChinhTheoCap. Both fields are optional, and missing
        /// values are filled in by that action.
        /// </summary>
        public class TimTheoCap
        {
            public string Cap { get; set; }
            public int? ChaId { get; set; }
        }

        /// <summary>
        /// Deletes several units. SetLog is called once with the whole posted list as the previous
        /// state, before any delete runs. Units are then resolved in SecurityCache by Id and
        /// deleted in posted order. An Id not found in the cache throws at Single, after the units
        /// before it have already been deleted.
        /// </summary>
        [HttpPost]
        [Route("api/v1/DonViHanhChinhs/XoaDanhSach")]
        public void XoaDanhSach([FromBody] IEnumerable<ApiDonViHanhChinh> apidonvihanhchinhs)
        {
            try
            {
                SetLog(IdNguoiDangNhap, apidonvihanhchinhs,null);
                foreach (var donvihanhchinh in apidonvihanhchinhs)
                {
                    var donvihanhchinhdelete = SecurityCache.DonViHanhChinhs.Single(i => i.Id == donvihanhchinh.Id);
                    donvihanhchinhdelete.Delete();
                }
                Log.InfoFormat($"Xóa danh sách đơn vị hành chính");
            }
            catch (BusinessLayerException businessLayerException)
            {
                Log.ErrorFormat($"Lỗi xóa danh sách đơn vị hành chính - Ex: {businessLayerException}");
                throw businessLayerException;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi xóa danh sách đơn vị hành chính - Ex: {ex}");
                throw ex;
            }
        }
    }

}
