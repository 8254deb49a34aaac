/*
 * A base Web API controller that reads the caller's identity from claims on
 * ClaimsPrincipal.Current, registers the AutoMapper maps once in its static constructor, and
 * provides hashing and log-context helpers. The identity getters throw HttpResponseException with
 * 401 when the identity is not authenticated, so a derived action ends with an Unauthorized
 * response instead of getting a null. Entity-to-Api maps build Href from Id through HrefHelper,
 * and Api-to-entity maps read Id back from Href with ToId. Both directions rely on the id being
 * the last path segment of the href.
 */
using AutoMapper;
using QUADARIO.Security.Rest.v1;
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Runtime.Caching;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace QUADARIO.Security.Rest.v1
{
    public class BaseApiController : ApiController
    {
        #region Cac thuoc tinh
        protected string EmailNguoiDangNhap
        {
            get
            {
                // Checking authentication first means an anonymous caller gets a 401 response
                // rather than whatever Identity.Name holds for an unauthenticated identity.
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                return ClaimsPrincipal.Current.Identity.Name;
            }
        }
        protected int? IdNguoiDangNhap
        {
            get
            {
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                // Although the property is typed int?, int.Parse never returns null. A missing
                // userId claim makes FindFirst return null, so reading Value throws
                // NullReferenceException. A non-numeric claim value makes int.Parse throw
                // FormatException.
                return int.Parse(ClaimsPrincipal.Current.FindFirst("userId").Value);
            }
        }

        protected int? phongBanIdClams
        {
            get
            {
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                // The phongBanId claim follows the same rules: a missing claim throws, and a
                // non-numeric value throws FormatException.
                return int.Parse(ClaimsPrincipal.Current.FindFirst("phongBanId").Value);
            }
        }

        protected bool NguoiDungHienTaiIsAdministrator
        {
            get
            {
                // A SuperAdmin also passes this check, so code gated on this property admits both
                // roles. Unlike the identity getters, it never throws for an anonymous caller.
                if (ClaimsPrincipal.Current.IsInRole("Administrators") || ClaimsPrincipal.Current.IsInRole("SuperAdmin"))
                    return true;
                else return false;

            }
        }
        protected bool NguoiDungHienTaiIsSuperAdmin
        {
            get
            {
                if (ClaimsPrincipal.Current.IsInRole("SuperAdmin"))
                    return true;
                else return false;

            }
        }

        protected bool NguoiDungHienTaiIsAdminKySo
        {
            get
            {
                if (ClaimsPrincipal.Current.IsInRole("AdminKySo"))
                    return true;
                else return false;

            }
        }

        protected int DonViIdNguoiDanhNhap
        {
            get
            {
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                // The donViId claim is parsed the same way. Unlike IdNguoiDangNhap, the result is
                // a non-nullable int.
                return int.Parse(ClaimsPrincipal.Current.FindFirst("donViId").Value);
            }
        }

        protected ApiPhongBan DonViHienTaiCuaNguoiDangLogin
        {
            get
            {
                if (!ClaimsPrincipal.Current.Identity.IsAuthenticated)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                // This re-reads the same donViId claim as DonViIdNguoiDanhNhap, then uses it as
                // the key for the PhongBans lookup.
                int donViIdNguoiDangNhap = int.Parse(ClaimsPrincipal.Current.FindFirst("donViId").Value);
                var donVi = NDContext.PhongBans.Single(donViIdNguoiDangNhap);
                // A null lookup result is answered with 401 rather than 404, so a caller whose
                // unit no longer resolves is treated as unauthorized.
                if (donVi == null)
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                // This uses the PhongBan to ApiPhongBan map registered in the static constructor,
                // which sets no Href.
                return Mapper.Map<PhongBan, ApiPhongBan>(donVi);
            }
        }

        #endregion

        /// <summary>
        /// The method hashes the UTF-8 bytes of input with SHA-256 and returns Base64 text. The
        /// 32-byte digest always becomes a 44-character string ending in "=". The same input always
        /// gives the same output. A null input makes GetBytes throw ArgumentNullException.
        /// </summary>
        public string GetHash(string input)
        {
            using (HashAlgorithm hashAlgorithm = new SHA256CryptoServiceProvider())
            {
                byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(input);

                byte[] byteHash = hashAlgorithm.ComputeHash(byteValue);

                return Convert.ToBase64String(byteHash);
            }
        }

        private static bool initialized = false;
        /// <summary>
        /// The static constructor runs once per AppDomain, before BaseApiController or any derived
        /// controller is first used. Mapper.Initialize sets the static configuration that every
        /// Mapper.Map call relies on.
        /// </summary>
        static BaseApiController()
        {
            if (!initialized)
            {
                Mapper.Initialize(cfg =>
                {
                // In the entity-to-Api maps, Href is computed from Id and other members match by
                // name. For example, a ChucNang with Id 7 gets root + "chucnangs/7".
                cfg.CreateMap<ChucNang, ApiChucNang>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToChucNangHref(src.Id)));

                cfg.CreateMap<ChucVu, ApiChucVu>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToChucVuHref(src.Id)));

                cfg.CreateMap<DoiTuongDuocPhanQuyen, ApiDoiTuongDuocPhanQuyen>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToDoiTuongDuocPhanQuyenHref(src.Id)));

                // The two collection members are mapped explicitly from the same-named source
                // members, alongside the Href from the nguoidungs segment.
                cfg.CreateMap<NguoiDung, ApiNguoiDung>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNguoiDungHref(src.Id)))
                    .ForMember(dest => dest.DanhSachNhomQuyenCuaNguoiDung, opt => opt.MapFrom(src => src.DanhSachNhomQuyenCuaNguoiDung))
                    .ForMember(dest => dest.DanhSachNhomLamViecCuaNguoiDung, opt => opt.MapFrom(src => src.DanhSachNhomLamViecCuaNguoiDung)); ;

                cfg.CreateMap<PhanMem, ApiPhanMem>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToPhanMemHref(src.Id)));

                cfg.CreateMap<NhanVien, ApiNhanVien>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhanVienHref(src.Id)));
                // NguoiDung also maps to ApiQuanLyNhanVien, using the same nhanviens segment as
                // NhanVien, so both resources link under one path.
                cfg.CreateMap<NguoiDung, ApiQuanLyNhanVien>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhanVienHref(src.Id)));

                // The segment here is nhanvienthamgianhoms, not a name built from NguoiDung.
                cfg.CreateMap<NguoiDungThamGiaNhom, ApiNguoiDungThamGiaNhom>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhanVienThamGiaNhomHref(src.Id)));

                cfg.CreateMap<NguoiDungThuocNhomQuyen, ApiNguoiDungThuocNhomQuyen>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhanVienThuocNhomQuyenHref(src.Id)));

                cfg.CreateMap<NhomLamViec, ApiNhomLamViec>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhomLamViecHref(src.Id)));

                cfg.CreateMap<NhomQuyen, ApiNhomQuyen>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToNhomQuyenHref(src.Id)));

                cfg.CreateMap<PhanQuyen, ApiPhanQuyen>()
                    .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToPhanQuyenHref(src.Id)));

                // PhongBan and DonViHanhChinh map by member names only, so no Href is filled, even
                // though HrefHelper has builders for both.
                cfg.CreateMap<PhongBan, ApiPhongBan>();
                cfg.CreateMap<DonViHanhChinh, ApiDonViHanhChinh>();

                cfg.CreateMap<Menu, ApiMenu>()
                   .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToMenuHref(src.Id)));

                cfg.CreateMap<DonViPhanMem, ApiDonViPhamMem>()
                   .ForMember(dest => dest.Href, opt => opt.MapFrom(src => HrefHelper.ToDonViPhanMemHref(src.Id)));

                // RefreshToken is mapped in this direction only. No ApiRefreshToken to
                // RefreshToken map is registered.
                cfg.CreateMap<RefreshToken, ApiRefreshToken>();






                // In the Api-to-entity maps, Id is parsed from the last segment of Href. For
                // example, ".../chucvus/3" gives 3, while a null or empty Href gives a null Id.
                cfg.CreateMap<ApiChucNang, ChucNang>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiChucVu, ChucVu>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiDoiTuongDuocPhanQuyen, DoiTuongDuocPhanQuyen>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiNguoiDung, NguoiDung>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiPhanMem, PhanMem>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));



                cfg.CreateMap<ApiNhanVien, NhanVien>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));
                cfg.CreateMap<ApiQuanLyNhanVien, NguoiDung>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));



                cfg.CreateMap<ApiNguoiDungThamGiaNhom, NguoiDungThamGiaNhom>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiNguoiDungThuocNhomQuyen, NguoiDungThuocNhomQuyen>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiNhomLamViec, NhomLamViec>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiNhomQuyen, NhomQuyen>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiPhanQuyen, PhanQuyen>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                cfg.CreateMap<ApiPhongBan, PhongBan>();
                cfg.CreateMap<ApiDonViHanhChinh, DonViHanhChinh>();

                cfg.CreateMap<ApiDonViPhamMem, DonViPhanMem>()
                   .ForMember(dest => dest.Id, opt => opt.MapFrom(src => HrefHelper.ToId(src.Href)));

                // ApiMenu to Menu has no Id conversion, unlike the other reverse maps. The Menu Id
                // comes only from a same-named ApiMenu member.
                cfg.CreateMap<ApiMenu, Menu>();

                cfg.CreateMap<ApiConfigRouteLink, ConfigRouteLink>();
                cfg.CreateMap<ConfigRouteLink, ApiConfigRouteLink>();



                cfg.CreateMap<ApiCauHinhChung, CauHinhChung>();
                cfg.CreateMap<CauHinhChung, ApiCauHinhChung>();

                cfg.CreateMap<ApiDanhSachNgayNghi, DanhSachNgayNghi>();
                cfg.CreateMap<DanhSachNgayNghi, ApiDanhSachNgayNghi>();


                // ReverseMap registers both directions, each matched by member names only, with no
                // Href or Id conversion.
                cfg.CreateMap<BanDich, ApiBanDich>().ReverseMap();
                cfg.CreateMap<NgonNgu, ApiNgonNgu>().ReverseMap();
                });
                // This is set only after Initialize returns. An exception thrown while configuring
                // leaves it false.
                initialized = true;
            }
        }

        /// <summary>
        /// Writes to log4net LogicalThreadContext, which belongs to the request's own call, so a
        /// request running at the same time cannot overwrite the values before this request's
        /// log entry is written. Call this right before logging. HttpContext.Current must exist,
        /// or the Path line throws.
        /// </summary>
        public static void SetLog(int? userId = null, object oldobj = null, object newobj = null)
        {
            log4net.LogicalThreadContext.Properties["UserId"] = userId;
            // A null Url stores an empty string. PathAndQuery keeps the path and query but drops
            // the scheme and host.
            log4net.LogicalThreadContext.Properties["Path"] = HttpContext.Current.Request.Url == null ? "" : HttpContext.Current.Request.Url.PathAndQuery;
            // SerializeObject on a null object gives the text "null", so an omitted oldobj or
            // newobj is logged as "null", not as empty.
            log4net.LogicalThreadContext.Properties["Old"] = Newtonsoft.Json.JsonConvert.SerializeObject(oldobj);
            log4net.LogicalThreadContext.Properties["New"] = Newtonsoft.Json.JsonConvert.SerializeObject(newobj);
        }
    }
}
