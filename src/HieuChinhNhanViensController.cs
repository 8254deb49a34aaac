/*
 * Serves the edit screen for one user's employee data. The single-item GET gathers the user, its
 * department and position pairs, permission groups and work groups, plus the full lookup lists the
 * form needs. PUT replaces that data with what the form sends back. It first rebuilds the stored
 * state through NDContext and hands it to SetLog. It then queues one update, the deletion of every
 * existing membership and employee row, and fresh inserts on one NDUnitOfWork, and calls Complete.
 * The list GET, POST and DELETE actions do no data access and return a placeholder dictionary, the
 * posted body or an empty object.
 */
using HRM.Domain;
using log4net;
using QUADARIO.Security;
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
    public class HieuChinhNhanViensController : BaseApiController
    {
        // GET api/HieuChinhNhanViens
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            // The list action reads nothing; ToTalRow is always 0 because totalRow is never
            // reassigned.
            Dictionary<string, object> giatrifk = new Dictionary<string, object>();
            int totalRow = 0;
            giatrifk["ToTalRow"] = totalRow;
            return giatrifk;
        }

        // GET api/HieuChinhNhanViens/5
        [HttpGet]
        public Dictionary<string, object> Get(int? id, string expand = "")
        {
            try
            {
                Dictionary<string, object> giatrifk = new Dictionary<string, object>();
                ApiThemNhanVien apiThemNhanVien = new ApiThemNhanVien();
                apiThemNhanVien.ApiNguoiDung = Mapper.Map<NguoiDung, ApiNguoiDung>(NDContext.NguoiDungs.Single(id));
                // Each NhanVien row of the user carries one department (PhongBanId) and one
                // position (ChucVuId).
                IEnumerable<NhanVien> nhanViens = NDContext.NhanViens.All("NguoiDungId=@0", null, 0, id);
                // Only departments whose Loai is "phong" are offered, so an employee row pointing
                // at a department of another Loai gets a null department below.
                IEnumerable<ApiPhongBan> apiPhongBans = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All("Loai = @0", null, 0, "phong"));
                IEnumerable<ApiChucVu> apiChucVus = Mapper.Map<IEnumerable<ChucVu>, IEnumerable<ApiChucVu>>(NDContext.ChucVus.All());
                foreach (var nhanVien in nhanViens)
                {
                    // The inner query picks the rows that share the outer row's Id, so with
                    // distinct Ids each row adds exactly one entry pairing its department with its
                    // position.
                    foreach (var nhanVienChucVu in nhanViens.Where(t => t.Id == nhanVien.Id))
                    {
                        var apiNhanVienPhongBanChucVu = new ApiNhanVienPhongBanChucVu();
                        // SingleOrDefault gives null when no lookup entry matches and throws if
                        // more than one does.
                        apiNhanVienPhongBanChucVu.ApiPhongBan = apiPhongBans.Where(t => t.Id == nhanVien.PhongBanId).SingleOrDefault();
                        apiNhanVienPhongBanChucVu.ApiChucVu = apiChucVus.Where(t => t.Id == nhanVienChucVu.ChucVuId).SingleOrDefault();
                        apiThemNhanVien.ApiNhanVienChucVus.Add(apiNhanVienPhongBanChucVu);
                    }
                }
                var nhomquyens = NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(id);
                apiThemNhanVien.ApiNhomQuyens = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(nhomquyens).ToList();
                var nhomlamviec = NDContext.NhomLamViecs.LayDanhSachNhomLamViecTheoNguoiDung(id);
                apiThemNhanVien.ApiNhomLamViecs = Mapper.Map<IEnumerable<NhomLamViec>, IEnumerable<ApiNhomLamViec>>(nhomlamviec).ToList();
                giatrifk["ApiThemNhanVien"] = apiThemNhanVien;
                giatrifk["ApiChucVus"] = apiChucVus;
                giatrifk["ApiPhongBans"] = apiPhongBans;
                // These are the full lists for the form's pickers, separate from the user's own
                // selections set above; ApiKhoiNhoms carries all work groups.
                giatrifk["ApiNhomQuyens"] = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(NDContext.NhomQuyens.All());
                giatrifk["ApiKhoiNhoms"] = Mapper.Map<IEnumerable<NhomLamViec>, IEnumerable<ApiNhomLamViec>>(NDContext.NhomLamViecs.All());
                // Lists every other user, built by appending the id to the clause; for id 5 the
                // clause reads "Id != 5".
                giatrifk["ApiNguoiDungs"] = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(NDContext.NguoiDungs.All("Id != " + id.ToString()));
                return giatrifk;
            }
            catch (Exception)
            {
                // The bare throw rethrows the exception unchanged.
                throw;
            }
        }

        /// <summary>
        /// Static logger shared by all instances and used only by Put.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HieuChinhNhanViensController));
        [HttpPost]
        public ApiThemNhanVien Post([FromBody]ApiThemNhanVien apiThemNhanVien)
        {
            // Nothing is stored; the body is echoed back.
            return apiThemNhanVien;
        }

        // PUT api/HieuChinhNhanViens/5
        [HttpPut]
        public void Put(int? id, [FromBody]ApiThemNhanVien apiThemNhanVien)
        {
            // Mapped before the try so both catch blocks can log nguoiDung.Id; every lookup below
            // keys on this body Id, not on the route id.
            NguoiDung nguoiDung = Mapper.Map<ApiNguoiDung, NguoiDung>(apiThemNhanVien.ApiNguoiDung);
            try
            {
                using (var unitOfWork = new NDUnitOfWork())
                {
                    // Existing rows are read before anything is queued, both to rebuild the old
                    // state for SetLog and to know which rows to delete later.
                    IEnumerable<NguoiDungThuocNhomQuyen> nguoiDungThuocNhomQuyen = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0", null, 0, nguoiDung.Id);
                    IEnumerable<NguoiDungThamGiaNhom> nguoiDungThamGiaNhom = NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId=@0", null, 0, nguoiDung.Id);
                    var nhanViens = NDContext.NhanViens.All("NguoiDungId = @0", null, 0, nguoiDung.Id).ToList();
                    var apiThemNhanViens = new ApiThemNhanVien();
                    apiThemNhanViens.ApiNguoiDung = Mapper.Map<NguoiDung, ApiNguoiDung>(NDContext.NguoiDungs.Single(nguoiDung.Id));
                    // If no membership has a group id, the "1=0" clause returns no groups instead
                    // of building an empty "Id In ()" list; otherwise the joined ids form the In
                    // clause.
                    apiThemNhanViens.ApiNhomQuyens = Mapper.Map<List<NhomQuyen>, List<ApiNhomQuyen>>(NDContext.NhomQuyens.All(nguoiDungThuocNhomQuyen.Any(x => x.NhomQuyenId != null) ? "Id In (" + nguoiDungThuocNhomQuyen.CommaSeparate(x => x.NhomQuyenId) + ")" : "1=0").ToList());
                    apiThemNhanViens.ApiNhomLamViecs = Mapper.Map<List<NhomLamViec>, List<ApiNhomLamViec>>(NDContext.NhomLamViecs.All(nguoiDungThamGiaNhom.Any(x => x.NhomLamViecId != null) ? "Id In (" + nguoiDungThamGiaNhom.CommaSeparate(x => x.NhomLamViecId) + ")" : "1=0").ToList());
                    apiThemNhanViens.ApiNhanVienChucVus = new List<ApiNhanVienPhongBanChucVu>();
                    foreach (var nhanVien in nhanViens)
                    {
                        ApiNhanVienPhongBanChucVu apiNhanVienPhongBanChucVu = new ApiNhanVienPhongBanChucVu();
                        // The rebuilt state records only the department of each employee row,
                        // loaded by Single(PhongBanId).
                        apiNhanVienPhongBanChucVu.ApiPhongBan = Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(nhanVien.PhongBanId));
                        apiThemNhanViens.ApiNhanVienChucVus.Add(apiNhanVienPhongBanChucVu);
                    }
                    // SetLog receives IdNguoiDangNhap, the rebuilt stored state and the incoming
                    // body, before any change is queued.
                    SetLog(IdNguoiDangNhap, apiThemNhanViens, apiThemNhanVien);

                    // From here the changes are only queued, in this order: update the user,
                    // delete the old links and employee rows, then insert the new ones.
                    unitOfWork.Update(nguoiDung);
                    foreach (var item in nguoiDungThuocNhomQuyen)
                    {
                        unitOfWork.Delete(item);
                    }
                    foreach (var item in nguoiDungThamGiaNhom)
                    {
                        unitOfWork.Delete(item);
                    }
                    foreach (var nhanVien in nhanViens)
                    {
                        unitOfWork.Delete(nhanVien);
                    }
                    // Each listed permission group becomes one new membership row, so a group
                    // repeated in the body yields repeated rows.
                    foreach (var item in apiThemNhanVien.ApiNhomQuyens)
                    {
                        NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyens = new NguoiDungThuocNhomQuyen();
                        nguoiDungThuocNhomQuyens.NguoiDungId = nguoiDung.Id;
                        nguoiDungThuocNhomQuyens.NhomQuyenId = item.Id;
                        unitOfWork.Insert(nguoiDungThuocNhomQuyens);
                    }
                    foreach (var item in apiThemNhanVien.ApiNhomLamViecs)
                    {
                        NguoiDungThamGiaNhom nguoiDungThamGiaNhoms = new NguoiDungThamGiaNhom();
                        nguoiDungThamGiaNhoms.NguoiDungId = nguoiDung.Id;
                        nguoiDungThamGiaNhoms.NhomLamViecId = item.Id;
                        unitOfWork.Insert(nguoiDungThamGiaNhoms);
                    }
                    // Each assignment becomes a new NhanVien row; a missing department or position
                    // leaves that id null through the ?. operator.
                    foreach (var item in apiThemNhanVien.ApiNhanVienChucVus)
                    {
                        NhanVien nhanVien = new NhanVien();
                        nhanVien.NguoiDungId = nguoiDung.Id;
                        nhanVien.PhongBanId = item.ApiPhongBan?.Id;
                        nhanVien.ChucVuId = item.ApiChucVu?.Id;
                        unitOfWork.Insert(nhanVien);
                    }
                    // Applies everything queued above on this unit of work.
                    unitOfWork.Complete();
                    Logger.InfoFormat($"Hiệu chỉnh nhân viên người dùng - Id: {nguoiDung.Id}");
                }
            }
            catch (BusinessLayerException ex)
            {
                Logger.ErrorFormat($"Lỗi hiệu chỉnh nhân viên người dùng - Id: {nguoiDung.Id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat($"Lỗi hiệu chỉnh nhân viên người dùng - Id: {nguoiDung.Id} - Ex: {ex}");
                throw ex;
            }
        }

        // DELETE api/HieuChinhNhanViens/5
        [HttpDelete]
        public ApiThemNhanVien Delete(int? id)
        {
            return new ApiThemNhanVien();
        }
    }
}
