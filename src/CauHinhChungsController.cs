/*
 * Serves REST endpoints for CauHinhChung records, each keyed by an optional DonViId, where the
 * record whose DonViId is NULL is the fallback for a unit with no row of its own. The list action
 * pages through NDContext.CauHinhChungs using NDFilter-built clauses and attaches each row's
 * PhongBan. The two lookup actions resolve a unit's record and fall back to the NULL-unit record.
 * Post replaces any record already held for the same DonViId. Every action rethrows what it
 * catches unchanged.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web;

namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Each action needs an authenticated caller unless it is marked AllowAnonymous, as
    /// GetCauHinhTheoDonVi is.
    /// </summary>
    [Authorize]
    public class CauHinhChungsController : BaseApiController
    {
        /// <summary>
        /// Only Delete writes to this logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DanhSachNgayNghisController));
        public CauHinhChungsController()
        {

        }
        /// <summary>
        /// NDFilter.Where turns filter into a where clause plus its argument list args, and
        /// NDFilter.OrderBy turns sort into an ordering. A null pageSize is passed to Paged as 0.
        /// </summary>
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int? pageSize = null)
        {
            try
            {
                var result = new Dictionary<string, object>();
                var totalRow = 0;
                IEnumerable<ApiCauHinhChung> ApiCauHinhChungs = new List<ApiCauHinhChung>();
                // Paged fills totalRow through its out parameter, and args supplies the values for
                // the clause's @n placeholders.
                var data = NDContext.CauHinhChungs.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize ?? 0, args);
                ApiCauHinhChungs = Mapper.Map<IEnumerable<CauHinhChung>, IEnumerable<ApiCauHinhChung>>(data);
                //xu ly ten don vi

                foreach (var item in ApiCauHinhChungs)
                {
                    // This costs one PhongBan lookup per row, so a page of 20 rows makes 20 extra
                    // Single calls, keyed by each row's DonViId.
                    item.DonVi = Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(item.DonViId));
                }
                result["ToTalRow"] = totalRow;
                result["ApiCauHinhChungs"] = ApiCauHinhChungs;

                return result;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// With no donviId it returns the NULL-unit record directly. With a donviId it looks up
        /// that unit's row, and if the mapped result is null it falls back to the NULL-unit record.
        /// For example, donviId 7 with no row for unit 7 yields the shared record.
        /// </summary>
        [Route("api/v1/CauHinhChungs/GetCauHinhDefault")]
        [HttpGet]
        public ApiCauHinhChung GetCauHinhDefault(int? donviId)
        {
            try
            {
                ApiCauHinhChung data = new ApiCauHinhChung();
                if (!donviId.HasValue)
                {
                    data = Mapper.Map<CauHinhChung, ApiCauHinhChung>(NDContext.CauHinhChungs.Single(" DonViId is NULL"));
                }
                else
                {
                    data = Mapper.Map<CauHinhChung, ApiCauHinhChung>(NDContext.CauHinhChungs.Single(" DonViId =@0", donviId.Value));

                    if (data == null)
                    {
                        data = Mapper.Map<CauHinhChung, ApiCauHinhChung>(NDContext.CauHinhChungs.Single(" DonViId is NULL"));
                    }
                }
                return data;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Resolves a record the same way as GetCauHinhDefault. data starts as null, so both a
        /// missing donviid and a unit with no row reach the single fallback check below.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/cauhinhchungs/GetCauHinhTheoDonVi")]
        public ApiCauHinhChung GetCauHinhTheoDonVi(int? donviid)
        {
            try
            {
                ApiCauHinhChung data = null;
                if (donviid.HasValue)
                {
                    data = Mapper.Map<CauHinhChung, ApiCauHinhChung>(NDContext.CauHinhChungs.Single("DonViId=@0", donviid.Value));

                }
                if (data == null)
                {
                    data = Mapper.Map<CauHinhChung, ApiCauHinhChung>(NDContext.CauHinhChungs.Single("DonViId IS NULL"));
                }
                return data;

            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// With no id it returns an empty ApiCauHinhChung instead of null.
        /// </summary>
        [HttpGet]
        public ApiCauHinhChung Get(int? id, string expand = "")
        {
            try
            {
                ApiCauHinhChung apiCauHinhChung = new ApiCauHinhChung();
                if (id.HasValue)
                {
                    CauHinhChung cauHinhChung = NDContext.CauHinhChungs.Single(id);
                    apiCauHinhChung = Mapper.Map<CauHinhChung, ApiCauHinhChung>(cauHinhChung);
                }
                return apiCauHinhChung;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes the existing record for the same unit first, or the NULL-unit record when
        /// DonViId is null, and then inserts the mapped body. It returns the posted object as
        /// received.
        /// </summary>
        [HttpPost]
        public object Post([FromBody] ApiCauHinhChung apiCauHinhChung)
        {
            try
            {
                CauHinhChung ExistConfig = apiCauHinhChung.DonViId == null ? NDContext.CauHinhChungs.Single(" DonViId is NULL") : NDContext.CauHinhChungs.Single(" DonViId =@0", apiCauHinhChung.DonViId);
                if (ExistConfig != null)
                    ExistConfig.Delete();
                CauHinhChung cauHinhChung = Mapper.Map<ApiCauHinhChung, CauHinhChung>(apiCauHinhChung);
                cauHinhChung.Insert();
                return apiCauHinhChung;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Maps the body to an entity, calls Update on it and echoes the body back. The id
        /// parameter is not read.
        /// </summary>
        [HttpPut]
        public ApiCauHinhChung Put(int? id, [FromBody] ApiCauHinhChung apiCauHinhChung)
        {
            try
            {
                CauHinhChung cauHinhChung = Mapper.Map<ApiCauHinhChung, CauHinhChung>(apiCauHinhChung);
                cauHinhChung.Update();
                return apiCauHinhChung;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Throws BusinessLayerException 500 when no record has this key. Otherwise it logs the
        /// current user (IdNguoiDangNhap) with GiaTri, Loai and Id before calling Delete.
        /// </summary>
        [HttpDelete]
        public void Delete(int? id)
        {
            try
            {
                CauHinhChung data = NDContext.CauHinhChungs.Single(id);
                if (data == null)
                    throw new BusinessLayerException(500, "Không tìm được cấu hình");
                Log.Info(string.Format("Người thao tác {0}, cấu hình được xóa {1} - Loại : {2} - đơn vị {3} ", IdNguoiDangNhap, data.GiaTri, data.Loai, data.Id));
                data.Delete();
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Holds plain settable properties: Sang_ and Chieu_ start and end values, each as an integer
    /// hour, an integer minute and a string form, plus a LamViecThu7 flag. Nothing here links the
    /// integer and string forms.
    /// </summary>
    public class CauHinhThoiGianLamViec
    {
        public int Sang_GioBatDau { get; set; }
        public int Sang_PhutBatDau { get; set; }
        public int Sang_GioKetThuc { get; set; }
        public int Sang_PhutKetThuc { get; set; }
        public int Chieu_GioBatDau { get; set; }
        public int Chieu_PhutBatDau { get; set; }
        public int Chieu_GioKetThuc { get; set; }
        public int Chieu_PhutKetThuc { get; set; }
        public bool LamViecThu7 { get; set; }
        public string Sang_ThoiGianBatDau { get; set; }
        public string Sang_ThoiGianKetThuc { get; set; }
        public string Chieu_ThoiGianBatDau { get; set; }
        public string Chieu_ThoiGianKetThuc { get; set; }

    }
}
