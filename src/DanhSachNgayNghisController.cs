/*
 * Serves REST endpoints for DanhSachNgayNghi records: a paged, filtered list, lookup by id, a
 * per-DonViId list that falls back to rows with no DonViId, and insert, update and delete. Writes
 * map the Api model to the entity and call the entity's own Insert, Update or Delete. Only Delete
 * writes a log4net line, and it does so before the row is removed. Authentication is required
 * except on the per-DonViId list.
 */
using AutoMapper;
using log4net;
using QUADARIO.Base.Rest.v1;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class DanhSachNgayNghisController : BaseApiController
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(DanhSachNgayNghisController));
        // GET api/v1/<controller>
        [HttpGet]
        public Dictionary<string, object> Get(
            string expand = "",
            string filter = null,
            string search = null,
            string sort = "CreatedOn DESC",
            int page = 1,
            int? pageSize = null)
        {
            try
            {
                var result = new Dictionary<string, object>();

                var totalRow = 0;
                IEnumerable<ApiDanhSachNgayNghi> apidanhsachngaynghis = new List<ApiDanhSachNgayNghi>();
                // A missing pageSize is passed to Paged as 0; unlike ChucVus and PhanMems there is
                // no separate unpaged branch.
                IEnumerable<DanhSachNgayNghi> danhsachngaynghis = NDContext.DanhSachNgayNghis.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize ?? 0, args);
                apidanhsachngaynghis = Mapper.Map<IEnumerable<DanhSachNgayNghi>, IEnumerable<ApiDanhSachNgayNghi>>(danhsachngaynghis);

                // The count key is spelled ToTalRow, as in PhanMemsController but unlike the
                // TotalRow key of ChucVus and NgonNgus, so clients must use this exact casing.
                result["ToTalRow"] = totalRow;
                result["ApiDanhSachNgayNghis"] = apidanhsachngaynghis;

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
        // GET api/v1/<controller>/5
        [HttpGet]
        public ApiDanhSachNgayNghi Get(int? id, string expand = "")
        {
            try
            {
                var result = new ApiDanhSachNgayNghi();
                // A null id returns a blank ApiDanhSachNgayNghi without querying.
                if (id != null)
                {
                    result = Mapper.Map<DanhSachNgayNghi, ApiDanhSachNgayNghi>(NDContext.DanhSachNgayNghis.Single(id));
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

        // GET api/v1/danhsachngaynghis/GetDSNgayNghiTheoDonVi
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/danhsachngaynghis/GetDSNgayNghiTheoDonVi")]
        public IEnumerable<ApiDanhSachNgayNghi> GetDSNgayNghiTheoDonVi(int? donviid)
        {
            try
            {
                IEnumerable<ApiDanhSachNgayNghi> result = null;
                // A given donviid is appended to the where text as its integer string; e.g. 7
                // gives "DonViId=7".
                if (donviid != null)
                {
                    result = Mapper.Map<IEnumerable<DanhSachNgayNghi>, IEnumerable<ApiDanhSachNgayNghi>>(NDContext.DanhSachNgayNghis.All(where: "DonViId=" + donviid.Value.ToString()));
                }
                // Falls back to the rows with a NULL DonViId both when no id is given and when the
                // id matches nothing; e.g. donviid 7 with zero rows returns every DonViId IS NULL
                // row.
                if (result == null || result.Count() == 0)
                {
                    result = Mapper.Map<IEnumerable<DanhSachNgayNghi>, IEnumerable<ApiDanhSachNgayNghi>>(NDContext.DanhSachNgayNghis.All(where: "DonViId IS NULL"));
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
        public object Post([FromBody] ApiDanhSachNgayNghi apiDanhSachNgayNghi)
        {
            try
            {
                // TenKyNghi is required; null, empty or whitespace-only values raise a
                // BusinessLayerException with code 500 before mapping.
                if (string.IsNullOrWhiteSpace(apiDanhSachNgayNghi.TenKyNghi))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên kỳ nghỉ");
                var danhsachngaynghi = Mapper.Map<ApiDanhSachNgayNghi, DanhSachNgayNghi>(apiDanhSachNgayNghi);
                danhsachngaynghi.Insert();

                // The request object is returned unchanged, so any Id set during Insert is not
                // sent back.
                return apiDanhSachNgayNghi;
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

        // PUT api/v1/<controller>/5
        [HttpPut]
        public ApiDanhSachNgayNghi Put(int? id, [FromBody] ApiDanhSachNgayNghi apiDanhSachNgayNghi)
        {
            try
            {
                // Same TenKyNghi rule as Post.
                if (string.IsNullOrWhiteSpace(apiDanhSachNgayNghi.TenKyNghi))
                    throw new BusinessLayerException(500, "Vui lòng nhập tên kỳ nghỉ");
                var danhsachngaynghi = Mapper.Map<ApiDanhSachNgayNghi, DanhSachNgayNghi>(apiDanhSachNgayNghi);
                // The id parameter is never read; only the mapped body reaches Update.
                danhsachngaynghi.Update();

                return apiDanhSachNgayNghi;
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

        // DELETE api/v1/<controller>/5
        [HttpDelete]
        public void Delete(int? id)
        {
            try
            {
                // The row is loaded first so the log line can record the logged-in user's id and
                // the record's TenKyNghi, start and end times and Id before Delete removes it.
                var danhsachngaynghi = NDContext.DanhSachNgayNghis.Single(id);
                Log.Info(String.Format("Người thao tác {0}, Tên kỳ nghĩ được xóa {1} - Ngày bắt đầu : {2} - ngày kết thúc {3} - Id {4}", IdNguoiDangNhap, danhsachngaynghi.TenKyNghi, danhsachngaynghi.ThoiGianBatDau, danhsachngaynghi.ThoiGianKetThuc, danhsachngaynghi.Id));
                danhsachngaynghi.Delete();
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
      
    }
}
