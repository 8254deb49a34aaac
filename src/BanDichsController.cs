/*
 * Web API controller for BanDich records, offering a paged list, single read, create, update,
 * single delete and bulk delete over NDContext.BanDichs. Requests and responses use ApiBanDich,
 * which AutoMapper converts to and from BanDich in both directions. Create and update reject a
 * TuKhoa that already exists for the same NgonNguId. When an update changes a TuKhoa, every row
 * that shares the old key is renamed as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace QUADARIO.Security.Rest.v1
{
    public class BanDichsController : BaseApiController
    {
        /// <summary>
        /// Returns one page and the total row count in a dictionary keyed "apiBanDichs" and
        /// "TotalRow". NDFilter.Where turns the filter text into a where clause plus its argument
        /// values, which Paged receives together with the parsed sort order.
        /// </summary>
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            var result = new Dictionary<string, object>();
            var totalRow = 0;
            var banDichs = NDContext.BanDichs.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize, args);
            var apibanDichs = AutoMapper.Mapper.Map<IEnumerable<BanDich>,IEnumerable<ApiBanDich>>(banDichs).ToList();
            result["apiBanDichs"] = apibanDichs;
            result["TotalRow"] = totalRow;
            return result;
        }

        [HttpGet]
        public ApiBanDich Get(int? id, string expand = "")
        {
            var banDich = NDContext.BanDichs.Single(id);

            if (banDich == null)
                throw new Exception("Không tìm thấy bản dịch bạn chọn");

            return AutoMapper.Mapper.Map<BanDich, ApiBanDich>(banDich);
        }

        /// <summary>
        /// Counts rows with the same TuKhoa and NgonNguId, and any match rejects the request with
        /// status 500 before anything is inserted. The inserted entity is mapped back, so the
        /// response reflects its state after Insert.
        /// </summary>
        [HttpPost]
        public ApiBanDich Post([FromBody]ApiBanDich apiBanDich)
        {
            var count = NDContext.BanDichs.Count("TuKhoa=@0  AND NgonNguId=@1",apiBanDich.TuKhoa, apiBanDich.NgonNguId);
            if (count !=0)
                throw new BusinessLayerException(500, "Trùng từ khóa");

            var banDich = AutoMapper.Mapper.Map<ApiBanDich, BanDich>(apiBanDich);
            banDich.Insert();
            apiBanDich = AutoMapper.Mapper.Map<BanDich, ApiBanDich>(banDich);
            return apiBanDich;
        }

        /// <summary>
        /// The duplicate check excludes the row's own Id, so saving with an unchanged TuKhoa
        /// passes. The row to update is taken from the body's Id.
        /// </summary>
        [HttpPut]
        public ApiBanDich Put(int? id, [FromBody]ApiBanDich apiBanDich)
        {
            var count = NDContext.BanDichs.Count("TuKhoa= @0 AND Id !=@1 AND NgonNguId=@2", apiBanDich.TuKhoa, apiBanDich.Id, apiBanDich.NgonNguId);
            if (count !=0)
                throw new BusinessLayerException(500, "Trùng từ khóa");

            var banDich = NDContext.BanDichs.Single(apiBanDich.Id);

            if (banDich == null)
                throw new BusinessLayerException(500, "Không tìm thấy bản dịch");

            // A changed key is copied to every row holding the old TuKhoa, in every NgonNguId,
            // including the edited row. For example, renaming key A to B moves the A rows of all
            // languages to B. The edited row is then written again from the body below.
            if (banDich.TuKhoa!=apiBanDich.TuKhoa)
            {
                var banDichs = NDContext.BanDichs.All("TuKhoa = @0", args: banDich.TuKhoa);
                foreach (var item in banDichs)
                {
                    item.TuKhoa = apiBanDich.TuKhoa;
                    item.Update();
                }    
            }
           

            // The update is written from the body's mapping, not from the entity loaded above,
            // which serves only the existence check and the old key.
            var banDichNew = AutoMapper.Mapper.Map<ApiBanDich, BanDich>(apiBanDich);
            banDichNew.Update();
            apiBanDich = AutoMapper.Mapper.Map<BanDich, ApiBanDich>(banDichNew);
            return apiBanDich;
        }

        /// <summary>
        /// The row is loaded first, so an unknown id fails with a plain Exception, not a
        /// BusinessLayerException.
        /// </summary>
        [HttpDelete]
        public void Delete(int? id)
        {
            var banDich = NDContext.BanDichs.Single(id);

            if (banDich == null)
                throw new Exception("Không tìm thấy bản dịch bạn chọn");

            banDich.Delete();
        }

        /// <summary>
        /// Each posted item is mapped and deleted directly, without loading it or checking that it
        /// exists. An empty list deletes nothing.
        /// </summary>
        [HttpPost]
        [Route("api/v1/BanDichs/DeleteList")]
        public void XoaDanhSach(List<ApiBanDich> apiBanDichs)
        {
            foreach (var item in apiBanDichs)
            {
                var banDich = AutoMapper.Mapper.Map<ApiBanDich, BanDich>(item);
                banDich.Delete();
            }
        }
    }
}
