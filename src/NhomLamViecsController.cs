/*
 * Exposes endpoints that list, read, create, update and delete work groups (NhomLamViec), reading
 * and writing through NDContext and mapping to and from ApiNhomLamViec. Post and Put validate with
 * CheckRule_NhomLamViec. It first consults SecurityCache to refuse groups flagged IsSystem, then
 * requires a name, a unit when IsSystem is false, and an application. Delete and XoaDanhSach apply
 * only the system-group check. Every write records the old and new objects with SetLog before
 * touching the database, logs its outcome with log4net and rethrows any error after logging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSC.UseFul;

namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Authorize covers the whole controller; KiemTraKhoiNhomNayDaCoChua opts out with
    /// AllowAnonymous.
    /// </summary>
    [System.Web.Http.Authorize]

    /// <summary>
    /// ACM controller class for System.LamViec.
    /// </summary>
    public class NhomLamViecsController : BaseApiController
    {
        /// <summary>
        /// One logger shared by all instances; messages record additions, updates and deletions,
        /// with the id where there is one.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NhomLamViecsController));
        #region LamViec Methods

        /// <summary>
        /// Gets list of entity filtered by specified criteria. If no criteria is specified all records will be returned.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="page">The page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>IEnumerable&lt;ApiNhomLamViec&gt;.</returns>

        [System.Web.Http.HttpGet()]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int? pageSize = 10)
        {
            try
            {
                var dic = new Dictionary<string, object>();
                var apinhomlamviecs = new List<ApiNhomLamViec>();

                int totalLength = 0;
                IEnumerable<NhomLamViec> nhomlamviecs;

                // With a page size, groups come from the database filtered, sorted and paged, and
                // totalLength receives the full match count. With a null pageSize the cached list
                // is returned instead, ignoring filter, sort and page, and TotalRow stays 0.
                if (pageSize.HasValue)
                    nhomlamviecs = NDContext.NhomLamViecs.Paged(out totalLength, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize.Value, args);
                else
                {
                    nhomlamviecs = SecurityCache.NhomLamViecs.ToList();
                }
                apinhomlamviecs = nhomlamviecs.Map<IEnumerable<NhomLamViec>, IEnumerable<ApiNhomLamViec>>().ToList();
                // Units are the PhongBan rows whose Loai equals "donvi". They are returned with
                // every call alongside the groups, whatever the paging.
                dic["ApiDonVis"]    = NDContext.PhongBans.All("Loai = @0", null, 0, "donvi").Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>().ToList();
                dic["ApiNhomLamViecs"] = apinhomlamviecs;
                dic["TotalRow"] = totalLength;
                return dic;
            }
            catch (BusinessLayerException)
            {
                // Both handlers rethrow the exception unchanged, so it reaches the Web API
                // pipeline exactly as thrown.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="expand">The expand.</param>
        /// <returns>ApiNhomLamViec.</returns>

        [System.Web.Http.HttpGet()]
        public ApiNhomLamViec Get(int? id, string expand = "")
        {
            try
            {
                var apilamviec = new ApiNhomLamViec();
                // A missing id returns an empty ApiNhomLamViec rather than an error.
                if (id.HasValue)
                {
                    var lamviec = NDContext.NhomLamViecs.Single(id);
                    apilamviec = lamviec.Map<NhomLamViec, ApiNhomLamViec>();
                }
                return apilamviec;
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

        #endregion LamViec Methods

        /// <summary>
        /// Looks the group up by Id in SecurityCache, not in the database, and throws only if that
        /// cached entry is marked IsSystem. An Id absent from the cache passes. SingleOrDefault
        /// throws if the cache holds more than one entry with that Id.
        /// </summary>
        private void CheckNhomLamViecHeThong(ApiNhomLamViec apinhomlamviec)
        {
            var hethong = SecurityCache.NhomLamViecs.SingleOrDefault(t => t.Id == apinhomlamviec.Id);
            if (hethong != null && hethong.Id != null && hethong.IsSystem == true)
            {
                throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Không thể cập nhật hoặc xóa nhóm quyền hệ thống");
            }
        }

        /// <summary>
        /// Checks run in this order and the first failure throws, so a system group is rejected
        /// before its fields are looked at; every failure carries status 500 and a Vietnamese
        /// message.
        /// </summary>
        private void CheckRule_NhomLamViec(ApiNhomLamViec apinhomlamviec)
        {
            CheckNhomLamViecHeThong(apinhomlamviec);
            if (String.IsNullOrWhiteSpace(apinhomlamviec.Ten))
            {
                throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng nhập tên");
            }
            // Only groups whose IsSystem is false must name a unit through ThuocDonViId.
            if (apinhomlamviec.IsSystem == false && apinhomlamviec.ThuocDonViId == null)
            {
                throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn đơn vị");
            }
            if (apinhomlamviec.AppId == null)
            {
                throw new BusinessLayerException((int)System.Net.HttpStatusCode.InternalServerError, "Vui lòng chọn phần mềm");
            }
        }

        /// <summary>
        /// Posts the specified apinhomlamviec.
        /// </summary>
        /// <param name="apinhomlamviec">The apinhomlamviec.</param>
        /// <returns>ApiNhomLamViec.</returns>

        [System.Web.Http.HttpPost()]
        public ApiNhomLamViec Post([System.Web.Http.FromBody] ApiNhomLamViec apinhomlamviec)
        {
            try
            {
                // Validation runs before mapping, so nothing is logged or inserted for a rejected
                // group.
                CheckRule_NhomLamViec(apinhomlamviec);
                var nhomlamviec = apinhomlamviec.Map<ApiNhomLamViec, NhomLamViec>();
                SetLog(IdNguoiDangNhap, oldobj: null, newobj: nhomlamviec);
                // Insert returns the new key, which is stored on the mapped entity; the value
                // returned to the caller is the posted ApiNhomLamViec object.
                nhomlamviec.Id = nhomlamviec.Insert();
                Log.InfoFormat("Thêm mới nhóm làm việc");
                return apinhomlamviec;
            }
            catch (BusinessLayerException ex)
            {
                // The exception text is written to the error log before the exception is rethrown
                // to the caller.
                Log.ErrorFormat($"Lỗi thêm mới nhóm làm việc - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi thêm mới nhóm làm việc - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Puts the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="apinhomlamviec">The apinhomlamviec.</param>
        /// <returns>ApiNhomLamViec.</returns>

        [System.Web.Http.HttpPut()]
        public ApiNhomLamViec Put(int? id, [System.Web.Http.FromBody] ApiNhomLamViec apinhomlamviec)
        {
            try
            {
                CheckRule_NhomLamViec(apinhomlamviec);
                var nhomlamviec = apinhomlamviec.Map<ApiNhomLamViec, NhomLamViec>();
                // The stored row, loaded by the route id, is the old side of the audit entry and
                // the mapped body is the new side; SetLog runs before Update.
                SetLog(IdNguoiDangNhap, oldobj: NDContext.NhomLamViecs.Single(id), newobj: nhomlamviec);
                nhomlamviec.Update();
                Log.InfoFormat($"Cập nhật nhóm làm việc - Id: {id}");
                return apinhomlamviec;
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật nhóm làm việc - Id: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật nhóm làm việc - Id: {id} - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>

        [System.Web.Http.HttpDelete()]
        public void Delete(int? id)
        {
            try
            {
                // The system-group check uses the cached copy of the group, while the row that is
                // actually deleted is read again from the database below.
                var apinhomlamviec = SecurityCache.NhomLamViecs.SingleOrDefault(t => t.Id == id).Map<NhomLamViec, ApiNhomLamViec>();
                CheckNhomLamViecHeThong(apinhomlamviec);

                var nhomlamviec = NDContext.NhomLamViecs.Single(id);
                // The audit entry is written before Delete, with the removed row as the old side
                // and null as the new side.
                SetLog(IdNguoiDangNhap, oldobj: nhomlamviec, newobj: null);
                nhomlamviec.Delete();
                Log.InfoFormat($"Xóa nhóm làm việc - Id: {id}");
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi xóa nhóm làm việc - Id: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi xóa nhóm làm việc - Id: {id} - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Xoas the danh sach.
        /// </summary>
        /// <param name="apilamviecs">The apilamviecs.</param>

        [System.Web.Http.Route("api/v1/nhomlamviecs/XoaDanhSach")]
        [System.Web.Http.HttpPost()]
        public void XoaDanhSach([System.Web.Http.FromBody] IEnumerable<ApiNhomLamViec> apilamviecs)
        {
            try
            {
                // The posted groups are mapped to entities and logged as one batch before any
                // delete. The loop then checks and deletes them one at a time, so a system group
                // throws partway through, after earlier items have already had Delete called.
                var nhomlamviecs = apilamviecs.Map<IEnumerable<ApiNhomLamViec>, IEnumerable<NhomLamViec>>();
                SetLog(IdNguoiDangNhap, oldobj: nhomlamviecs, newobj: null);
                foreach (var item in nhomlamviecs)
                {
                    // Each entity is mapped back to ApiNhomLamViec, the type
                    // CheckNhomLamViecHeThong takes; that check reads only its Id.
                    var apinhomlamviec = item.Map<NhomLamViec, ApiNhomLamViec>();
                    CheckNhomLamViecHeThong(apinhomlamviec);
                    item.Delete();
                }
                Log.InfoFormat($"Xóa danh sách nhóm làm việc");
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Xóa danh sách nhóm làm việc - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Xóa danh sách nhóm làm việc - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Kiems the tra khoi nhom nay da co chua.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns><c>true</c> if a matching group exists, <c>false</c> otherwise.</returns>

        [System.Web.Http.Route("api/v1/nhomlamviecs/KiemTraKhoiNhomNayDaCoChua")]
        [System.Web.Http.AllowAnonymous()]
        [System.Web.Http.HttpGet]
        public bool KiemTraKhoiNhomNayDaCoChua(string filter = "")
        {
            // NDFilter.Where builds the clause and its bound arguments from filter; any match
            // count other than zero gives true.
            var nhomlvs = NDContext.NhomLamViecs.Count(NDFilter.Where(filter, out var args), args);
            return nhomlvs != 0;
        }
    }
}
