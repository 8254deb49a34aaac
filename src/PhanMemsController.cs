/*
 * Serves REST endpoints for PhanMem records, which carry a Loai such as "app" or "function", plus
 * a tree view read from SecurityCache. The list endpoint rewrites the where text using two static
 * settings read from appSettings, which can restrict results to a single Id. Writes follow the
 * same map, SetLog, entity call and log4net pattern as the other controllers, and posting a
 * "function" record also inserts a matching ChucNang. The two GET endpoints and the tree are
 * anonymous, while the writes need authentication.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class PhanMemsController : BaseApiController
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(PhanMemsController));
        /// <summary>
        /// Both settings are parsed in static initializers, so a missing or malformed value throws
        /// while the type initializes and no endpoint of this controller can run.
        /// </summary>
        private static int IsEoffice = int.Parse(ConfigurationManager.AppSettings["IsEoffice"]);
        private static bool onlyEoffice = bool.Parse(ConfigurationManager.AppSettings["onlyEoffice"]);

        // GET api/v1/<controller>
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> Get(
            string expand = "",
            string filter = null,
            string search = null,
            string sort = "CreatedOn DESC",
            int page = 1,
            int? pageSize = null)
        {
            var result = new Dictionary<string, object>();
            try
            {
                var totalRow = 0;
                // filter is replaced by NDFilter's where text, and args holds its parameters for
                // the later query.
                filter = NDFilter.Where(filter, out var args);
                if (!string.IsNullOrEmpty(filter))
                {
                    // With onlyEoffice true, an Id condition is appended; e.g. IsEoffice 3 turns a
                    // where text W into "W and Id=3".
                    if (onlyEoffice == true)
                    {
                        filter += string.Format(" and Id={0}", IsEoffice);
                    }
                }
                else
                {
                    if (onlyEoffice == true)
                    {
                        // With no client filter, the Id condition alone becomes the where text.
                        filter = string.Format(" Id={0}", IsEoffice);
                    }
                    else
                    {
                        // The " 1=1" placeholder keeps the where text non-empty, so the " and
                        // Loai='app'" suffix below always has something to join to.
                        filter = " 1=1";
                    }
                }
                IEnumerable<PhanMem> phanmems;
                // Only the unpaged branch limits results to Loai 'app'; paged reads return every
                // Loai, and totalRow stays 0 when unpaged.
                if (pageSize.HasValue)
                    phanmems = NDContext.PhanMems.Paged(out totalRow, filter, NDFilter.OrderBy(sort), page, pageSize.Value, args);
                else
                {
                    filter = filter + " and Loai='app'";
                    phanmems = NDContext.PhanMems.All(filter, null, 0, args);
                }

                IEnumerable<ApiPhanMem> apiphanmems;
                apiphanmems = Mapper.Map<IEnumerable<PhanMem>, IEnumerable<ApiPhanMem>>(phanmems);

                result["ToTalRow"] = totalRow;
                result["ApiPhanMems"] = apiphanmems;
            }
            catch (BusinessLayerException ble)
            {
                throw ble;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        // GET api/v1/<controller>/5
        [AllowAnonymous]
        [HttpGet]
        public ApiPhanMem Get(int? id, string expand = "")
        {
            ApiPhanMem apiPhanMem = null;
            try
            {
                // A null id gives a new ApiPhanMem whose Ten and MoTa are empty strings rather
                // than null.
                if (id == null)
                {
                    apiPhanMem = new ApiPhanMem();
                    apiPhanMem.Ten = "";
                    apiPhanMem.MoTa = "";
                }
                else
                {
                    var phanMem = NDContext.PhanMems.Single(id);
                    // A missing row becomes a BusinessLayerException with code 500.
                    if (phanMem == null)
                        throw new BusinessLayerException(500, "Không tìm được phần mềm");
                    apiPhanMem = Mapper.Map<PhanMem, ApiPhanMem>(phanMem);
                }
            }
            catch (ArgumentNullException)
            {
                // ArgumentNullException and InvalidOperationException from the lookup or mapping
                // become BusinessLayerException with code 500 and fixed messages, while other
                // exceptions are rethrown.
                throw new BusinessLayerException(500, "Lỗi Phần mềm không có giá trị.");
            }
            catch (InvalidOperationException)
            {
                throw new BusinessLayerException(500, "Lỗi  Phần mềm có nhiều id.");
            }
            catch (BusinessLayerException ble)
            {
                throw ble;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return apiPhanMem;
        }

        //POST api/v1/<controller>
        [HttpPost]
        public ApiPhanMem Post([FromBody]ApiPhanMem apiphanmem)
        {
            try
            {
                // Only a null or empty Ten is rejected, so unlike the checks in the other
                // controllers a whitespace-only Ten passes.
                if (apiphanmem.Ten == null || apiphanmem.Ten == "")
                    throw new BusinessLayerException(500, "Vui lòng nhập tên !");

                var phanmem = Mapper.Map<ApiPhanMem, PhanMem>(apiphanmem);

                SetLog(IdNguoiDangNhap, null, phanmem);

                // The Id from Insert is kept on the entity, but the response is the request
                // object, so the new Id is not returned.
                phanmem.Id = phanmem.Insert();
                Log.InfoFormat("Thêm mới phần mềm");

                // For Loai "function" a ChucNang is also inserted, with DoiTuongDuocPhanQuyenId
                // set to ParentId as a string (e.g. 12 gives "12"); the PhanMem row is already
                // inserted, so a failure here leaves it in place.
                if (apiphanmem.Loai == "function")
                {
                    var chucNang = new ChucNang
                    {
                        Ten = apiphanmem.Ten,
                        ControllerName = apiphanmem.ControllerName,
                        ActionName = apiphanmem.ActionName,
                        DoiTuongDuocPhanQuyenId = apiphanmem.ParentId.ToString()
                    };

                    SetLog(IdNguoiDangNhap, null, chucNang);

                    chucNang.Insert();
                    Log.InfoFormat("Thêm mới chức năng");
                }
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi thêm mới phần mềm - Ex: {0}", bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi thêm mới phần mềm - Ex: {0}", ex));
                throw ex;
            }
            return apiphanmem;
        }

        // PUT api/v1/<controller>/5
        [HttpPut]
        public ApiPhanMem Put(int? id, [FromBody]ApiPhanMem apiphanmem)
        {
            try
            {
                // SetLog gets the stored row found by the route id as the old value and the mapped
                // body as the new one; Update acts on the mapped body.
                var phanmem = Mapper.Map<ApiPhanMem, PhanMem>(apiphanmem);

                SetLog(IdNguoiDangNhap, NDContext.PhanMems.Single(id), phanmem);

                phanmem.Update();

                Log.InfoFormat(string.Format("Cập nhật phần mềm - Id: {0}", id));

                return apiphanmem;
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi cập nhật phần mềm - Id: {0} - Ex: {1}", id, bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi cập nhật phần mềm - Id: {0} - Ex: {1}", id, ex));
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/v1/PhanMems/XoaDanhSach")]
        public void XoaDanhSach([FromBody]IEnumerable<ApiPhanMem> apiphanmems)
        {
            try
            {
                // The whole list is audited once before deleting, items are not reloaded, and an
                // exception part-way leaves earlier rows deleted.
                var phanmems = Mapper.Map<IEnumerable<ApiPhanMem>, IEnumerable<PhanMem>>(apiphanmems);
                SetLog(IdNguoiDangNhap, phanmems, null);

                foreach (var phanmem in phanmems)
                {
                    phanmem.Delete();
                }

                Log.InfoFormat("Xóa danh sách phần mềm");
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa danh sách phần mềm - Ex: {0}", bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa danh sách phần mềm - Ex: {0}", ex));
                throw ex;
            }
        }

        // POST api/v1/PhanMems/XoaPhanMem
        [HttpPost]
        [Route("api/v1/PhanMems/XoaPhanMem")]
        public void XoaPhanMem([FromBody]ApiPhanMem apiphanmem)
        {
            // Mapping runs outside the try, so a mapping exception skips the error log; inside the
            // try, phanmem.Id appears in both the info and the error lines.
            var phanmem = Mapper.Map<ApiPhanMem, PhanMem>(apiphanmem);

            try
            {
                SetLog(IdNguoiDangNhap, phanmem, null);

                phanmem.Delete();

                Log.InfoFormat(string.Format("Xóa phần mềm - Id: {0}", phanmem.Id));
            }
            catch (BusinessLayerException bLex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa phần mềm - Id: {0} - Ex: {1}", phanmem.Id, bLex));
                throw bLex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(string.Format("Lỗi xóa phần mềm - Id: {0} - Ex: {1}", phanmem.Id, ex));
                throw ex;
            }
        }


        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/PhanMems/GetTreePhanMem")]
        public DataQuanLyPhanMem GetTreePhanMem(int? id)
        {
            DataQuanLyPhanMem PhanMemTrees = new DataQuanLyPhanMem();
            // Takes the first cached tree node whose Data.Id equals id and passes it to
            // RenderListPhanMem with selectors for six fields; if no node matches, First throws
            // InvalidOperationException.
            var cayPhanMem = SecurityCache.PhanMemTree.First(t => t.Data.Id == id).
                RenderListPhanMem(t => t.Id, t => t.Ten, t => t.MoTa,
                t => t.ParentId, t => t.AppId, t => t.Loai);
            PhanMemTrees.ApiPhanMem = cayPhanMem;
            return PhanMemTrees;
        }
    }
}
