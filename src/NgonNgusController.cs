/*
 * Serves REST endpoints for NgonNgu records and clears a process-wide MemoryCache entry under
 * ngonNguKey when they change. Post inserts the language and then copies each BanDich row of
 * NgonNguId 5 as an entry with an empty Dich for the new language. Post and Put remove the cache
 * entry after their writes, and Delete and the list delete leave it alone. None of these methods
 * catches exceptions, so errors pass straight to the caller.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using QUADARIO.Base.Rest.v1;
using System.Runtime.Caching;

namespace QUADARIO.Security.Rest.v1
{
    public class NgonNgusController : BaseApiController
    {
        /// <summary>
        /// Static, so one MemoryCache named "EO.Security" is shared by every request and instance
        /// in the process.
        /// </summary>
        private static ObjectCache cache = new MemoryCache(name: "EO.Security");
        public static readonly string ngonNguKey = "InternationalizationKey";
        // GET api/v1/<controller>
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "",
            string filter = null,
            string search = null,
            string sort = "CreatedOn DESC",
            int page = 1, int pageSize = 10)
        {
            var result = new Dictionary<string, object>();
            var totalRow = 0;
            // pageSize defaults to 10 and every call is paged; filter and sort pass through
            // NDFilter as in the other controllers.
            var ngonngus = NDContext.NgonNgus.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize, args);
            var listApiNgonNgu = Mapper.Map<IEnumerable<NgonNgu>, IEnumerable<ApiNgonNgu>>(ngonngus).ToList();
            result["apiNgonNgus"] = listApiNgonNgu;
            result["TotalRow"] = totalRow;
            return result;
        }

        // GET api/v1/<controller>/5
        [HttpGet]
        public ApiNgonNgu Get(int? id, string expand = "")
        {
            var ngonNgu = NDContext.NgonNgus.Single(id);
            // A missing row raises a plain Exception, not a BusinessLayerException.
            if (ngonNgu == null) throw new Exception("Không tìm thấy ngôn ngữ bạn chọn");
            var apiNgonNgu = Mapper.Map<NgonNgu, ApiNgonNgu>(ngonNgu);
            return apiNgonNgu;
        }

        // POST api/v1/<controller>
        [HttpPost]
        public ApiNgonNgu Post([FromBody]ApiNgonNgu apiNgonNgu)
        {
            var ngonNgu = Mapper.Map<ApiNgonNgu, NgonNgu>(apiNgonNgu);
            ngonNgu.Insert();
            // Every BanDich row with NgonNguId 5 is reused: its Dich is cleared, its NgonNguId is
            // set to the new language's Id and it is inserted again, so the new language gets one
            // blank entry per such row.
            var banDichs = NDContext.BanDichs.All(where: "NgonNguId= 5");
            foreach (var banDich in banDichs)
            {
                banDich.Dich = string.Empty;
                banDich.NgonNguId = ngonNgu.Id;
                banDich.Insert();
            }
            // The response is remapped from the entity, and the cache entry is removed only after
            // all inserts have succeeded.
            apiNgonNgu = Mapper.Map<NgonNgu, ApiNgonNgu>(ngonNgu);

            //cache
            cache.Remove(key: ngonNguKey);
            return apiNgonNgu;
        }

        // PUT api/v1/<controller>/5
        [HttpPut]
        public ApiNgonNgu Put(int? id, [FromBody]ApiNgonNgu apiNgonNgu)
        {
            // The route id is not read; only the body is mapped and updated, and the cache entry
            // is cleared afterwards.
            var ngonNgu = Mapper.Map<ApiNgonNgu, NgonNgu>(apiNgonNgu);
            ngonNgu.Update();
            apiNgonNgu = Mapper.Map<NgonNgu, ApiNgonNgu>(ngonNgu);

            //cache
            cache.Remove(key: ngonNguKey);
            return apiNgonNgu;
        }

        // DELETE api/v1/<controller>/5
        [HttpDelete]
        public void Delete(int? id)
        {
            var ngonNgu = NDContext.NgonNgus.Single(id);
            // A missing row raises a plain Exception before Delete is called.
            if (ngonNgu == null) throw new Exception("Không tìm thấy ngôn ngữ bạn chọn");
            ngonNgu.Delete();
        }

        // ------------DELETE LIST
        [HttpPost]
        [Route("api/v1/NgonNgus/DeleteList")]
        public void XoaDanhSach(List<ApiNgonNgu> apiNgonNgu)
        {
            // Each posted item is mapped and deleted in turn with no lookup, so an exception
            // part-way stops the loop after earlier items are already deleted.
            foreach(var item in apiNgonNgu)
            {
                var ngonNgu = Mapper.Map<ApiNgonNgu, NgonNgu>(item);
                ngonNgu.Delete();
            }    
        }
    }
}
