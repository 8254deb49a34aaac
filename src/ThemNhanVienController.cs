/*
 * Authorised Web API controller for creating a staff user. The parameterless GET returns a
 * dictionary of lookup lists for a creation form, narrowing the unit list to the caller's own unit
 * unless the caller is an administrator. POST maps the submitted user, inserts it, then inserts
 * its role, group and department links inside one NDUnitOfWork, and completes that unit only after
 * every insert. A separate GET route reports whether any user matches a filter.
 */
using AutoMapper;
using log4net;
using PSC.UseFul;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class ThemNhanVienController : BaseApiController
    {

        #region GET
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "")
        {
            // Each key added below names one list; clients read the result by these keys, so
            // renaming a key changes the response.
            var returnDic = new Dictionary<string, object>();
            try
            {
                var apiThemNhanVien = new ApiThemNhanVien();
                apiThemNhanVien.ApiNguoiDung = new ApiNguoiDung();
                returnDic.Add("ApiThemNhanVien", apiThemNhanVien);
                returnDic.Add("ApiChucVus", Mapper.Map<IEnumerable<ChucVu>, IEnumerable<ApiChucVu>>(NDContext.ChucVus.All()));
                returnDic.Add("ApiNhomQuyens", Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(NDContext.NhomQuyens.All()));
                returnDic.Add("ApiKhoiNhoms", Mapper.Map<IEnumerable<NhomLamViec>, IEnumerable<ApiNhomLamViec>>(NDContext.NhomLamViecs.All()));
                returnDic.Add("ApiNguoiDungs", Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(NDContext.NguoiDungs.All()));

                // Administrators receive every PhongBan with Loai "donvi"; other callers get only
                // the unit whose Id equals their own, under the same key.
                if (NguoiDungHienTaiIsAdministrator)
                {
                    returnDic.Add("ApiDonVis", Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All("Loai = @0", null, 0, "donvi")));
                }
                else
                {
                    returnDic.Add("ApiDonVis", Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All("Id = @0", null, 0, DonViHienTaiCuaNguoiDangLogin.Id)));
                }

                // Unlike ApiDonVis, this list is filtered by the caller's unit even for
                // administrators: only PhongBans with Loai "phong" and ThuocDonViId equal to that
                // unit's Id are returned.
                returnDic.Add("ApiPhongBans", Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All("Loai = @0 AND ThuocDonViId = @1", null, 0, "phong", DonViHienTaiCuaNguoiDangLogin.Id)));
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnDic;
        }

        [HttpGet]
        public ApiThemNhanVien Get(int? id, string expand = "")
        {
            return new ApiThemNhanVien();
        }
        #endregion

        #region POST
        [HttpPost]
        public ApiThemNhanVien Post([FromBody] ApiThemNhanVien apiThemNhanVien)
        {
            // SetLog is called before any work, so it runs even when the creation later fails.
            BaseApiController.SetLog(IdNguoiDangNhap, null, apiThemNhanVien);
            try
            {
                using (var unitOfWork = new NDUnitOfWork())
                {
                    var nguoidung = Mapper.Map<ApiNguoiDung, NguoiDung>(apiThemNhanVien.ApiNguoiDung);
                    // The password is replaced with its AsEncodeMD5 form before insert, so the
                    // stored value differs from the submitted one.
                    nguoidung.MatKhau = nguoidung.MatKhau.AsEncodeMD5();

                    //Default
                    if (nguoidung.KhongChoDangNhap == null)
                        nguoidung.KhongChoDangNhap = false;
                    // KhongChoDangNhap was set to false just above if the request left it null.
                    // Insert must assign nguoidung.Id, because the next line reads it and every
                    // link row below uses it as NguoiDungId.
                    unitOfWork.Insert(nguoidung);

                    var idNguoiDung = nguoidung.Id;

                    //InsertNhomQuyen
                    foreach (var nhomquyen in apiThemNhanVien.ApiNhomQuyens)
                    {
                        // One NguoiDungThuocNhomQuyen row per submitted ApiNhomQuyen, using only
                        // its Id; a null ApiNhomQuyens list makes this foreach throw before
                        // Complete is reached.
                        var nguoidungnhom = new NguoiDungThuocNhomQuyen();
                        nguoidungnhom.NguoiDungId = idNguoiDung;
                        nguoidungnhom.NhomQuyenId = nhomquyen.Id;

                        unitOfWork.Insert(nguoidungnhom);
                    }


                    //Nhóm làm việc
                    foreach (var nhomlamviec in apiThemNhanVien.ApiNhomLamViecs)
                    {
                        // Same pattern for ApiNhomLamViecs: each entry yields one
                        // NguoiDungThamGiaNhom row keyed by its Id.
                        var nguoidungnhom = new NguoiDungThamGiaNhom();
                        nguoidungnhom.NguoiDungId = idNguoiDung;
                        nguoidungnhom.NhomLamViecId = nhomlamviec.Id;

                        unitOfWork.Insert(nguoidungnhom);
                    }

                    //QUADARIO thuoc phong ban chinh
                    foreach (var item in apiThemNhanVien.ApiNhanVienChucVus)
                    {
                        // Each ApiNhanVienChucVus entry needs both ApiPhongBan and ApiChucVu set,
                        // since their Ids become PhongBanId and ChucVuId; two entries give two
                        // NhanVien rows.
                        var nguoidungtphongban = new NhanVien();
                        nguoidungtphongban.NguoiDungId = idNguoiDung;
                        nguoidungtphongban.PhongBanId = item.ApiPhongBan.Id;
                        nguoidungtphongban.ChucVuId = item.ApiChucVu.Id;

                        unitOfWork.Insert(nguoidungtphongban);
                    }
                    // Reached only after every insert succeeds; an exception earlier leaves the
                    // using block without calling Complete.
                    unitOfWork.Complete();

                    Logger.InfoFormat("Thêm mới nhân viên");
                }
                // Returns the request object, not the stored entity, so the new user's Id is not
                // in the response.
                return apiThemNhanVien;
            }
            catch (BusinessLayerException ex)
            {
                Logger.ErrorFormat(string.Format("Lỗi thêm mới nhân viên - Ex: {0}", ex));

                throw ex;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(string.Format("Lỗi thêm mới nhân viên - Ex: {0}", ex));

                throw ex;
            }

        }
        #endregion

        /// <summary>
        /// Returns true when at least one NguoiDung matches; NDFilter.Where turns the filter text
        /// into a where clause and fills args for the Count call. An empty filter is passed through
        /// unchanged.
        /// </summary>
        [Route("api/v1/themnhanvien/KiemTraUserNayDaCoChua")]
        [HttpGet]
        public bool KiemTraUserNayDaCoChua(string filter = "")
        {

            return NDContext.NguoiDungs.Count(NDFilter.Where(filter, out var args), args) > 0;
        }

        #region log4net
        /// <summary>
        /// A single static logger shared by all instances and named after this controller type.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ThemNhanVienController));
        #endregion

    }
}
