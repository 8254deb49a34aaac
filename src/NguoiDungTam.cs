/*
 * Plain data holder with six string properties and one PhongBan entity; it has no behavior,
 * defaults or validation, so every property starts null until set.
 */
using AutoMapper;
using QUADARIO.Base.Rest.v1;
using log4net;
using QUADARIO.Security;
using QUADARIO.Security.Rest.v1;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.IO.Compression;
using System.Net.Http.Headers;
using HRM.Domain;

namespace QUADARIO.Security.Rest.v1
{
    public class NguoiDungTam
    {
        public string Email { get; set; }
        public string Ten { get; set; }
        public string Ho { get; set; }
        public string SoDT { get; set; }
        public string HocHamHocVi { get; set; }
        public string ChucVu { get; set; }
        /// <summary>
        /// The only non-string member holds a domain PhongBan, not an ApiPhongBan.
        /// </summary>
        public PhongBan PhongBan { get; set; }
    }
}
