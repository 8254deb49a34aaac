/*
 * Lists users for the employee screens. The default GET returns one page of users, the full
 * permission-group list and a total row count. GetDSNhanVien returns unpaged NhanVien entities,
 * filtered and sorted the same way. The remaining actions do no data access.
 */
using QUADARIO.Security.Rest.v1;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using QUADARIO.Base;

namespace QUADARIO.Security.Rest.v1
{
    [Authorize]
    public class NhanViensController : BaseApiController
    {
        // GET api/NhanVien
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            int totalRow = 0;

            var nhomQuyens = NDContext.NhomQuyens.All();
            var apiNhomQuyens = Mapper.Map<IEnumerable<NhomQuyen>, IEnumerable<ApiNhomQuyen>>(nhomQuyens);

            // NDFilter.Where turns the filter text into a clause and puts its arguments in args,
            // which go on to Paged; Paged reports the match count through totalRow, which becomes
            // ToTalRow.
            var nguoiDungs = NDContext.NguoiDungs.Paged(out totalRow, NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), page, pageSize, args);
            var apinhanviens = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(nguoiDungs);

            dictionary["NhomQuyens"] = apiNhomQuyens;
            dictionary["ToTalRow"] = totalRow;
            dictionary["ApiNhanVien"] = apinhanviens;
            return dictionary;
        }

        // GET api/NhanVien
        [HttpGet]
        [Route("api/v1/NhanViens/GetDSNhanVien")]
        public IEnumerable<NhanVien> GetDSNhanVien(string expand = "", string filter = null, string sort = "CreatedOn DESC")
        {
            // Unlike the paged GET, entities are returned as stored, without mapping to an Api
            // type and without paging.
            IEnumerable<NhanVien> nhanviens = NDContext.NhanViens.All(NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), 0, args);
            return nhanviens;
        }

        // GET api/NhanVien/5
        [HttpGet]
        public ApiNhanVien Get(int? id, string expand = "")
        {

                // Returns an empty object whatever id is given.
                return new ApiNhanVien();
        }
        // POST api/NhanVien
        [HttpPost]
        public ApiNhanVien Post([FromBody]ApiNhanVien apinhanvien)
        {

                return apinhanvien;
        }

        // PUT api/NhanVien/5
        [HttpPut]
        public ApiNhanVien Put(int? id, [FromBody]ApiNhanVien apinhanvien)
        {

                return apinhanvien;
        }

        // DELETE api/NhanVien/5
        [HttpDelete]
        public ApiNhanVien Delete(int? id)
        {
                return new ApiNhanVien();
        }
    }
}
