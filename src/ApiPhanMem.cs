/*
 * A tree node for module, form and function entries, plus a wrapper for a set of them. ApiPhanMem
 * carries its ids, controller and action names, an optional ParentId and child nodes, and computes
 * a display label from Loai; DataQuanLyPhanMem bundles a set of nodes, one selected node and a row
 * count.
 */
using QUADARIO.Base.Rest.v1;
using System;
using System.Collections.Generic;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiPhanMem : ApiEntity
    {
        public ApiPhanMem()
        {
            this.children = new List<ApiPhanMem>();
        }
        public int Id { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string Ten { get; set; }
        /// <summary>
        /// Maps Loai to a prefix using exact, case-sensitive comparisons: Loai "form" with Ten "X"
        /// gives "Form - X"; any other Loai, including null or "Form", gives an empty string.
        /// </summary>
        public string label
        {
            get
            {
                var result = "";
                if (this.Loai == "module")
                {
                    result = "Module - " + Ten;
                }
                else if (this.Loai == "form")
                {
                    result = "Form - " + Ten;
                }
                else if (this.Loai == "function")
                {
                    result = "Function - " + Ten;
                }
                return result;
            }
        }
        public string Loai { get; set; }
        public string MoTa { get; set; }
        public int? ParentId { get; set; }
        public Nullable<int> AppId { get; set; }
        public List<ApiPhanMem> children { get; set; }

    }
    public class DataQuanLyPhanMem
    {
        public DataQuanLyPhanMem()
        {
            this.ApiPhanMems = new List<ApiPhanMem>();
        }
        public IEnumerable<ApiPhanMem> ApiPhanMems { get; set; }
        public ApiPhanMem ApiPhanMem { get; set; }
        public int TotalRows { get; set; }

    }
}
