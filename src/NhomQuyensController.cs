/*
 * Serves permission groups (NhomQuyen) over HTTP for authorized callers, reading through NDContext
 * and returning ApiNhomQuyen objects. Two settings read once from AppSettings, onlyEoffice and
 * IsEoffice, can restrict list queries to one AppId. In the list endpoint, callers who are not
 * administrators never see the group named Administrators. Post and Put require a name, a unit
 * when IsSystem is false, and an application. Put, Delete and XoaDanhSach also go through
 * CheckNhomQuyenHeThong, which uses SecurityCache to block deleting or renaming system groups.
 * Post, Put and Delete skip SetLog for super administrators; XoaDanhSach always calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSC.UseFul;

namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Lớp Controller của nhóm quyền
    /// </summary>
    [System.Web.Http.Authorize]
    public class NhomQuyensController : BaseApiController
    {
        public NhomQuyensController() { }
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NhomQuyensController));
        /// <summary>
        /// Both settings are parsed once, when the class is first used; a missing or malformed
        /// value throws a TypeInitializationException on that first use.
        /// </summary>
        private static int IsEoffice = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["IsEoffice"]);
        private static bool onlyEoffice = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["onlyEoffice"]);

        /// <summary>
        /// Lấy dánh lách nhóm quyền theo bộ lọc
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="search"></param>
        /// <param name="sort"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>

        [System.Web.Http.HttpGet()]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int? pageSize = null)
        {
            try
            {
                var rs = new Dictionary<string, object>();
                int totalLength = 0;

                IEnumerable<ApiNhomQuyen> apinhomquyens = new List<ApiNhomQuyen>();

                // Where returns the parsed clause and its args. When onlyEoffice is set, the AppId
                // restriction is appended to that clause or used alone. With IsEoffice 2 and no
                // filter the clause becomes "AppId=2"; with a filter it becomes "<clause> and
                // AppId=2".
                filter = NDFilter.Where(filter, out var args);
                if (!string.IsNullOrEmpty(filter))
                {
                    if (onlyEoffice)
                    {
                        filter += $" and AppId={IsEoffice}";
                    }
                }
                else
                {
                    if (onlyEoffice)
                    {
                        filter = $"AppId={IsEoffice}";
                    }
                }

                // Non-administrators get Ten<>'Administrators' added, joined with " and" only if a
                // clause already exists, so "AppId=2" becomes "AppId=2 and Ten<>'Administrators'".
                // With no clause the result is the condition alone, with a leading space.
                if(!NguoiDungHienTaiIsAdministrator)
                {
                    filter += (string.IsNullOrWhiteSpace(filter) ? "" : " and") + " Ten<>'Administrators'";

                }
                
                IEnumerable<NhomQuyen> nhomquyens;
                // With a page size the query is paged and totalLength is set; without one every
                // match is returned and ToTalRow stays 0.
                if (pageSize.HasValue)
                    nhomquyens = NDContext.NhomQuyens.Paged(out totalLength, filter, NDFilter.OrderBy(sort), page, pageSize.Value, args);
                else
                    nhomquyens = NDContext.NhomQuyens.All(string.IsNullOrWhiteSpace(filter) ? "" : filter, null, 0, args);

                // A non-empty expand is parsed as a further filter by NDFilter.Where, which is
                // given the args already collected and yields dieuKien, the set this query is
                // bound with. Its clause is placed before the built filter. The query is paged
                // again, with pageSize 0 when none was given, and both the result and totalLength
                // from this query replace the first one's.
                if (string.IsNullOrEmpty(expand))
                    apinhomquyens = nhomquyens.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>();
                else
                    apinhomquyens = NDContext.NhomQuyens.Paged(out totalLength, NDFilter.Where(expand, out var dieuKien, args) + (string.IsNullOrWhiteSpace(filter) ? "" : " and " + filter), NDFilter.OrderBy(sort), page, pageSize ?? 0, dieuKien).Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>();

                rs["ToTalRow"] = totalLength;
                rs["ApiNhomQuyens"] = apinhomquyens;
                return rs;
            }
            catch (BusinessLayerException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lấy thông tin nhóm quyền theo id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="expand"></param>
        /// <returns></returns>

        [System.Web.Http.HttpGet()]

        public ApiNhomQuyen Get(int? id, string expand = "")
        {

            try
            {
                var nhomquyen = new ApiNhomQuyen();
                // A missing id returns an empty ApiNhomQuyen rather than an error.
                if (id.HasValue)
                {
                    nhomquyen = NDContext.NhomQuyens.Single(id).Map<NhomQuyen, ApiNhomQuyen>();
                }

                return nhomquyen;
            }
            catch (BusinessLayerException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks the group up by Id in SecurityCache. A system group may still be updated as long
        /// as its name is unchanged, but a rename, or any call with xoa true, throws. For example,
        /// saving system group "A" with Ten "B" throws, while saving it with Ten "A" passes. Groups
        /// absent from the cache, or cached with a null Id, always pass.
        /// </summary>
        private void CheckNhomQuyenHeThong(ApiNhomQuyen apinhomquyen, bool xoa = false)
        {
            var hethong = SecurityCache.NhomQuyens.SingleOrDefault(t => t.Id == apinhomquyen.Id);
            if (hethong != null && hethong.Id != null)
            {
                if(hethong.IsSystem==true)
                {
                    if (xoa || hethong.Ten != apinhomquyen.Ten)
                        throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, $"Nhóm quyền {apinhomquyen.Ten} không thể cập nhật hoặc xóa vì thuộc nhóm quyền hệ thống");
                }
            }
        }


        /// <summary>
        /// Thêm mới nhóm quyền
        /// </summary>
        /// <param name="apinhomquyen"></param>
        /// <returns></returns>

        [System.Web.Http.HttpPost()]
        public object Post([System.Web.Http.FromBody] ApiNhomQuyen apinhomquyen)
        {
            try
            {
               
                // These field rules match Put's, but Post runs no system-group check; the first
                // failing rule throws with status 500.
                if (String.IsNullOrWhiteSpace(apinhomquyen.Ten))
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng nhập tên");
                }
                if (apinhomquyen.IsSystem == false && apinhomquyen.ThuocDonViId == null)
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn đơn vị");
                }
                if (apinhomquyen.AppId == null)
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn phầm mềm");
                }
                    
                var nhomquyen = apinhomquyen.Map<ApiNhomQuyen, NhomQuyen>();
                // Inserts by super administrators are not audited; for everyone else SetLog
                // records a null old side and the new entity.
                if (!NguoiDungHienTaiIsSuperAdmin)
                {
                    SetLog(IdNguoiDangNhap, oldobj: null, newobj: nhomquyen);
                }
                // Insert returns the new key, which is stored on the mapped entity; the caller
                // gets back the posted object.
                nhomquyen.Id = nhomquyen.Insert();
                Log.InfoFormat($"Thêm mới nhóm quyền");
                return apinhomquyen;
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi thêm mới nhóm quyền - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi thêm mới nhóm quyền - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Cập nhật thông tin nhóm quyền
        /// </summary>
        /// <param name="id"></param>
        /// <param name="apinhomquyen"></param>
        /// <returns></returns>

        [System.Web.Http.HttpPut()]
        public ApiNhomQuyen Put(int? id, [System.Web.Http.FromBody] ApiNhomQuyen apinhomquyen)
        {
            try
            {
                // The system check runs first, comparing the body's Id and Ten with the cached
                // group, so renaming a system group fails before the field rules are checked.
                CheckNhomQuyenHeThong(apinhomquyen);
                if (String.IsNullOrWhiteSpace(apinhomquyen.Ten))
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng nhập tên");
                }
                if (apinhomquyen.IsSystem == false && apinhomquyen.ThuocDonViId == null)
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn đơn vị");
                }
                if (apinhomquyen.AppId == null)
                {
                    throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn phầm mềm");
                }
                    var nhomquyen = apinhomquyen.Map<ApiNhomQuyen, NhomQuyen>();
                if (!NguoiDungHienTaiIsSuperAdmin)
                {
                    // The old row is read by the route id only when an audit entry is written, so
                    // super administrators cause no extra read.
                    SetLog(IdNguoiDangNhap, oldobj: NDContext.NhomQuyens.Single(id), newobj: nhomquyen);
                }
                nhomquyen.Update();
                Log.InfoFormat($"Cập nhật nhóm quyền - Id: {id}");
                return apinhomquyen;
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật nhóm quyền - Id: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật nhóm quyền - Id: {id} - Ex: {ex}");
                throw ex;
            }

        }

        /// <summary>
        /// Xóa nhóm quyền
        /// </summary>
        /// <param name="id"></param>

        [System.Web.Http.HttpDelete()]
        public void Delete(int? id)
        {
            try
            {
                // The group is read from the database and mapped so the system check can look it
                // up in the cache; with xoa: true any cached system group fails, whatever its
                // name.
                var nhomquyen = NDContext.NhomQuyens.Single(id);
                var apinhomquyen = nhomquyen.Map<NhomQuyen, ApiNhomQuyen>();
                CheckNhomQuyenHeThong(apinhomquyen, xoa: true);

                if (!NguoiDungHienTaiIsSuperAdmin)
                {

                    // For the audit entry the row is fetched a second time rather than reusing
                    // nhomquyen.
                    SetLog(IdNguoiDangNhap, oldobj: NDContext.NhomQuyens.Single(id), newobj: null);
                }
                nhomquyen.Delete();
                Log.InfoFormat($"Xóa nhóm quyền - Id: {id}");
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi xóa nhóm quyền - Id: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi xóa nhóm quyền - Id: {id} - Ex: {ex}");
                throw ex;
            }

        }

        /// <summary>
        /// Kiểm tra nhóm quyền này đã có hay chưa
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>

        [System.Web.Http.Route("api/v1/nhomquyens/KiemTraNhomQuyenNayDaCoChua")]
        [System.Web.Http.AllowAnonymous()]
        [System.Web.Http.HttpGet]
        public bool KiemTraNhomQuyenNayDaCoChua(string filter = "")
        {
            // NDFilter.Where builds the clause and its bound arguments from filter; any match
            // count other than zero gives true.
            var nhomquyen = NDContext.NhomQuyens.Count(NDFilter.Where(filter, out var args), args);
            return nhomquyen != 0;
        }

        /// <summary>
        /// Xoa danh sách nhóm quyền
        /// </summary>
        /// <param name="apinhomquyens"></param>

        [System.Web.Http.Route("api/v1/nhomquyens/XoaDanhSach")]
        [System.Web.Http.HttpPost()]
        public void XoaDanhSach([System.Web.Http.FromBody] IEnumerable<ApiNhomQuyen> apinhomquyens)
        {
            try
            {
                // Unlike Delete, this batch calls SetLog for every caller, super administrators
                // included, with the whole mapped list as the old side.
                var nhomquyens = apinhomquyens.Map<IEnumerable<ApiNhomQuyen>, IEnumerable<NhomQuyen>>();
                SetLog(IdNguoiDangNhap, oldobj: nhomquyens, newobj: null);
                // Each item is checked and deleted in turn, so a system group throws after earlier
                // items have already had Delete called. The check receives the Ten sent by the
                // client, but with xoa: true the name does not affect the result.
                foreach (var item in nhomquyens)
                {
                    var apinhomquyen = item.Map<NhomQuyen, ApiNhomQuyen>();
                    CheckNhomQuyenHeThong(apinhomquyen, xoa: true);
                    item.Delete();
                }
                Log.InfoFormat($"Xóa danh sách nhóm quyền");
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi xóa danh sách nhóm quyền - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi xóa danh sách nhóm quyền - Ex: {ex}");
                throw ex;
            }
        }

    }

}
