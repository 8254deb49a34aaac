/*
 * Manages users from the admin list. GET loads users, optionally filtered by a text pattern, plus
 * the unit and department lookups. SearchNhanVien queries a Lucene index that RefreshDataSearch
 * rebuilds from all users. PUT, DELETE and XoaDanhSach change login permission and
 * permission-group membership, or remove users. Each of these three passes the affected data to
 * SetLog with IdNguoiDangNhap before changing it, then logs the outcome through the static Log.
 * Update, Delete and Insert are called directly on the entities rather than queued on a unit of
 * work.
 */
using log4net;
using QUADARIO.Security;
using QUADARIO.Security.Rest.v1;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using QUADARIO.Base;
using PSC.UseFul;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class QuanLyNhanViensController : BaseApiController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QuanLyNhanViensController));

        /// <summary>
        /// Request and response shape for SearchNhanVien: StringSearch carries the query in and
        /// ListApiNhanViens carries the matches out.
        /// </summary>
        public class ObjSearch
        {
            public ObjSearch()
            {
                // Initialized here so a result with no matches holds an empty list rather than
                // null.
                ListApiNhanViens = new List<ApiQuanLyNhanVien>();
            }
            public string StringSearch
            {
                get;
                set;
            }
            public IEnumerable<ApiQuanLyNhanVien> ListApiNhanViens
            {
                get;
                set;
            }
        }

        // GET api/QuanLyNhanViens
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            try
            {
                int totalRow = 0;
                IEnumerable<NguoiDung> nguoiDungs;
                // Only the literal text "null" loads every user; any other value, including a
                // missing one, goes through the LIKE filter. DisplayName matches the term anywhere
                // (for "an" the pattern is "%an%"), while TenTruyCap is compared with the raw term
                // as its own pattern.
                if (search == "null")
                    nguoiDungs = NDContext.NguoiDungs.All();
                else
                    nguoiDungs = NDContext.NguoiDungs.All("DisplayName Like @0 OR TenTruyCap Like @1", "UpdatedOn desc", 0, "%" + search + "%", search);
                IEnumerable<ApiNguoiDung> apiNguoiDungs = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(nguoiDungs);
                // Administrators get every unit with Loai "donvi"; other users get only their own
                // unit, DonViHienTaiCuaNguoiDangLogin.
                if (NguoiDungHienTaiIsAdministrator)
                {
                    dictionary["ApiDonVis"] = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(SecurityCache.PhongBans.Where(c=>c.Loai== "donvi"));
                }
                else
                {
                    dictionary["ApiDonVis"] = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(SecurityCache.PhongBans.Where(t => t.Id == DonViHienTaiCuaNguoiDangLogin.Id));
                }
                // Departments come from SecurityCache, not from a query, and are the same for
                // every caller.
                dictionary["ApiPhongBans"] = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(SecurityCache.PhongBans.Where(c => c.Loai == "phong"));
                // Always 0, since totalRow is never reassigned.
                dictionary["ToTalRow"] = totalRow;
                dictionary["ApiNhanViens"] = apiNguoiDungs;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            return dictionary;
        }

        // GET api/QuanLyNhanViens/5
        [HttpGet]
        public ApiNhanVien Get(int? id, string expand = "")
        {

            return new ApiNhanVien();
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/QuanLyNhanViens/RefreshDataSearch")]
        public void RefreshDataSearch()
        {
            // Marked AllowAnonymous, so this runs without a logged-in user; it indexes every user.
            var nguoiDungs = NDContext.NguoiDungs.All();
            GoLucene.AddUpdateLuceneIndex(nguoiDungs);
        }

        // POST api/QuanLyNhanViens
        [HttpPost]
        public ApiNhanVien Post([FromBody]ApiNhanVien apinhanvien)
        {

            return apinhanvien;
        }

        /// <summary>
        /// Tìm kiếm nhân viên
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("api/v1/QuanLyNhanViens/SearchNhanVien")]
        public object SearchNhanVien(ObjSearch objSearch)
        {
            try
            {
                ObjSearch ketQua = new ObjSearch();
                // Results come from the index filled by RefreshDataSearch and are mapped to
                // ApiQuanLyNhanVien; each result then costs two queries to load its permission
                // groups.
                IEnumerable<ApiQuanLyNhanVien> apiNhanViens = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiQuanLyNhanVien>>(GoLucene.Search(objSearch.StringSearch, ""));
                foreach (ApiQuanLyNhanVien nguoiDung in apiNhanViens)
                {
                    IEnumerable<NguoiDungThuocNhomQuyen> nguoiDungThuocNhomQuyen = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", null, 0, nguoiDung.Id);
                    string nhomquyen = nguoiDungThuocNhomQuyen.CommaSeparate(t => t.NhomQuyenId);
                    // An empty id list maps to "1=0", so that user gets an empty group list
                    // instead of a malformed In clause.
                    nguoiDung.ApiNhomQuyens = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(NDContext.NhomQuyens.All(nhomquyen == "" ? "1=0" : "Id In (" + nhomquyen + ")")).ToList();
                }
                ketQua.ListApiNhanViens = apiNhanViens;
                return ketQua;
            }
            catch (Exception)
            {
                // Any failure, including a null objSearch, yields an empty result instead of an
                // error response.
                ObjSearch ketQua = new ObjSearch();
                return ketQua;
            }
        }

        // PUT api/QuanLyNhanViens/5
        [HttpPut]
        public ApiQuanLyNhanVien Put(int? id, [FromBody]ApiQuanLyNhanVien apiQuanLyNhanVien)
        {
            try
            {
                var nguoiDung = NDContext.NguoiDungs.Single(id);
                // The flag is set before the snapshot below, so the old state passed to SetLog
                // already carries the new KhongChoDangNhap value.
                nguoiDung.KhongChoDangNhap = apiQuanLyNhanVien.KhongChoDangNhap;
                ApiQuanLyNhanVien apiQuanLyNhanVienCu = Mapper.Map<NguoiDung, ApiQuanLyNhanVien>(nguoiDung);
                string nhomquyensString = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", null, 0, nguoiDung.Id).CommaSeparate(x => x.NhomQuyenId);
                apiQuanLyNhanVienCu.ApiNhomQuyens = Mapper.Map<List<NhomQuyen>, List<ApiNhomQuyen>>(NDContext.NhomQuyens.All(nhomquyensString == "" ? "1=0" : "Id In (" + nhomquyensString + ")").ToList());
                SetLog(IdNguoiDangNhap, apiQuanLyNhanVienCu, apiQuanLyNhanVien);
                nguoiDung.Update();
                // Deletion selects memberships by the route id, while the inserts below use the
                // body's Id.
                IEnumerable<NguoiDungThuocNhomQuyen> nguoiDungThuocNhomQuyens = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", null, 0, id);
                foreach (var item in nguoiDungThuocNhomQuyens)
                {
                    item.Delete();
                }
                foreach (var item in apiQuanLyNhanVien.ApiNhomQuyens)
                {
                    NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen();
                    nguoiDungThuocNhomQuyen.NguoiDungId = apiQuanLyNhanVien.Id;
                    nguoiDungThuocNhomQuyen.NhomQuyenId = item.Id;
                    // One row per listed group; an empty list leaves the user with no permission
                    // groups.
                    nguoiDungThuocNhomQuyen.Insert();
                }
                Log.InfoFormat($"Cập nhật thông tin nhân viên - NguoiDungId: {id}");
                return apiQuanLyNhanVien;

            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật thông tin nhân viên - NguoiDungId: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật thông tin nhân viên - NguoiDungId: {id} - Ex: {ex}");
                throw ex;
            }
        }

        // DELETE api/QuanLyNhanViens/5
        [HttpDelete]
        public void Delete(int? id)
        {
            // Loaded before the try, so a failing lookup propagates without the error log below.
            var nguoiDung = NDContext.NguoiDungs.Single(id);
            try
            {
                // The whole entity is logged with null as the third argument, before it is
                // deleted.
                SetLog(IdNguoiDangNhap, nguoiDung, null);
                nguoiDung.Delete();
                Log.InfoFormat($"Xóa người dùng - Id: {nguoiDung.Id}");

            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Xóa người dùng - Id: {nguoiDung.Id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Xóa người dùng - Id: {nguoiDung.Id} - Ex: {ex}");
                throw ex;
            }
        }

        // POST: api/QuanLyNhanViens
        [HttpPost]
        [Route("api/v1/QuanLyNhanViens/XoaDanhSach")]
        public void XoaDanhSach([FromBody]IEnumerable<ApiNhanVien> apinhanviens)
        {
            try
            {
                // The whole list is logged once before any deletion; the loop stops at the first
                // failing lookup or delete, and that error is logged and rethrown.
                SetLog(IdNguoiDangNhap, apinhanviens, null);
                foreach (var apinhanvien in apinhanviens)
                {
                    var nguoiDung = NDContext.NguoiDungs.Single(apinhanvien.Id);
                    nguoiDung.Delete();
                }
                Log.InfoFormat($"Xóa danh sách nhân viên");
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Xóa danh sách nhân viên - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Xóa danh sách nhân viên - Ex: {ex}");
                throw ex;
            }         
        }
    }
}
