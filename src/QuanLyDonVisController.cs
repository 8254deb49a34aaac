/*
 * Exposes PhongBan records over HTTP: a paged, filtered and sorted list, a lookup through a custom
 * route, create, update, delete, and an existence check. The class requires authorization, but the
 * read endpoints opt out with AllowAnonymous. Delete writes a log entry naming the acting user
 * before it removes the row.
 */
using AutoMapper;
using HRM.Domain;
using log4net;
using QUADARIO.Security.Rest.v1;
using PSC.UseFul;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using QUADARIO.Base.Rest.v1;
namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class QuanLyDonVisController : BaseApiController
    {
        /// <summary>
        /// The logger is used by Delete to record who removed which PhongBan.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(QuanLyDonVisController));
        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so this list is readable without
        /// login.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            try
            {
                int totalRow = 0;
                IEnumerable<ApiPhongBan> apiPhongBans = new List<ApiPhongBan>();
                {
                    // NDFilter.Where turns the client filter into a where clause and hands back
                    // its arguments through args, which are passed to Paged with it. totalRow
                    // receives the count of all matches.
                    IEnumerable<PhongBan> phongBans = NDContext.PhongBans.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize, args);
                    apiPhongBans = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(phongBans);
                }

                // The "ToTalRow" key is spelled the same way the other controllers spell it.
                result["ToTalRow"] = totalRow;
                result["ApiPhongBans"] = apiPhongBans;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return result;
        }

        [AllowAnonymous]
        [HttpGet]
        public ApiPhongBan Get(int? id, string expand = "")
        {
            return new ApiPhongBan();
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/quanlydonvis/GetDonViTiepNhan")]
        public List<ApiPhongBan> GetDonViTiepNhan(int? donViTiepNhanId)
        {
            try
            {
                // The id is bound as parameter @0, and the result is an empty list when no
                // PhongBan matches.
                return Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(NDContext.PhongBans.All(where: "Id = @0", args:donViTiepNhanId)).ToList();
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        [HttpPost]
        public ApiPhongBan Post([FromBody] ApiPhongBan apiphongban)
        {

            PhongBan phongban = Mapper.Map<ApiPhongBan, PhongBan>(apiphongban);
            // Photo is always set to a fixed path, replacing whatever the client sent.
            phongban.Photo = "/temp/phongban.jpg";
            // Insert's return value is stored as the entity's Id, but the response is the posted
            // apiphongban, which does not carry it.
            phongban.Id = phongban.Insert();
            return apiphongban;
        }


        [HttpPut]
        public ApiPhongBan Put(int? id, [FromBody] ApiPhongBan apiphongban)
        {
            // Update works from the Id inside the body; the route id is not read.
            PhongBan phongban = Mapper.Map<ApiPhongBan, PhongBan>(apiphongban);
            phongban.Update();
            return apiphongban;
        }

        [HttpDelete]
        public ApiPhongBan Delete(int? id)
        {
            PhongBan phongban = NDContext.PhongBans.Single(id);
            // The fields are logged before Delete runs, while the entity is still loaded.
            Log.Info(string.Format("Người thao tác {0}, phòng ban bị xóa có tên {1} - id : {2} - phòng ban cha {3} - mã phòng ban {4}",
                this.IdNguoiDangNhap, phongban.Ten, phongban.Id, phongban.PhongBanParentId, phongban.MaPhongBan)
            );
            phongban.Delete();

            return new ApiPhongBan();
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/phongbans/KiemTraPhongBanNayDaCoChua")]
        public bool KiemTraPhongBanNayDaCoChua(string filter = "")
        {
            // Returns true when at least one PhongBan matches the parsed filter.
            return NDContext.PhongBans.Count(NDFilter.Where(filter, out var args), args) != 0;
        }
    }
}
