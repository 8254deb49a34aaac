/*
 * Serves ASP.NET Web API endpoints over the NguoiDung table and the tables linked to it: NhanVien,
 * PhongBan, NhomQuyen, NhomLamViec and their link tables. It also calls an external certificate
 * service. Most list endpoints share one path: they turn a PhongBan subtree from PhongBanTree_V1
 * into a comma-joined Id list and build a WHERE fragment and argument array with NDFilter. They
 * then run an unpaged count and a paged query through NDContext and return both under ApiNhanViens
 * and ToTalRow. Post and Put check the request against stored rows, pass the change to SetLog
 * unless the caller is a super admin, and then write; Put may then call RegisCertificate, which
 * also backs the CreateCertificate route.
 */
using QUADARIO.Base.Rest.v1;
using QUADARIO.Security.Jwt;
using PSC.UseFul;
using QUADARIO.Security.Rest.v1;
using HRM.Domain;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http;
using AutoMapper;
using System.Collections;
using System.Web.UI;
using System.Configuration;
using System.Threading.Tasks;
using log4net;
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using System.Net.Http;
using static QUADARIO.Security.Rest.v1.SecurityCache;
using System.Web.Http.Results;
using Newtonsoft.Json.Linq;
using System.Web.Http.Description;
using System.Text.RegularExpressions;

namespace QUADARIO.Security.Rest.v1
{
	/// <summary>
	/// The catch blocks throughout rethrow the same exception object, some after writing it to Log,
	/// so callers see the original exception type.
	/// </summary>
	public class NguoiDungsController : BaseApiController
    {
        /// <summary>
        /// Shared log4net logger; Post, Put and the two HieuChinh methods write info and error
        /// entries to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NguoiDungsController));


        /// <summary>
        /// Read once in the static initializer; RegisCertificate passes it to bool.Parse on every
        /// call, so the setting must read true or false in any letter case, or that call throws
        /// before its try block.
        /// </summary>
        static string allowSigned = ConfigurationSettings.AppSettings["allowSigned"];
        /// <summary>
        /// Base address used by RegisCertificate for the certificate request.
        /// </summary>
        static string PscOnlineESignBaseUrl = ConfigurationSettings.AppSettings["PscOnlineESignBaseUrl"];
        /// <summary>
        /// Sent as the code query parameter of every certificate request.
        /// </summary>
        static string PscOnlineESignApiKey = ConfigurationSettings.AppSettings["PscOnlineESignApiKey"];
        /// <summary>
        /// These subject settings are sent unchanged with every certificate request and are not
        /// taken from the request body.
        /// </summary>
        static string subjectCountry = ConfigurationSettings.AppSettings["subjectCountry"];
        static string subjectLocality = ConfigurationSettings.AppSettings["subjectLocality"];
        static string subjectState = ConfigurationSettings.AppSettings["subjectState"];
        static string subjectOrganizationalUnit = ConfigurationSettings.AppSettings["subjectOrganizationalUnit"];

        /// <summary>
        /// Returns one page of NguoiDung rows linked through NhanVien to a PhongBan subtree, with
        /// aggregated names, or an empty dictionary when that subtree yields no Ids.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", int? donViId = null, int? phongBanId = null, string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int? pageSize = null)
        {
            var returnStr = string.Empty;


            // A given phongBanId takes precedence over donViId as the subtree root.
            if (phongBanId != null) donViId = phongBanId;
            // For AdminKySo callers the root is forced to phongBanIdClams, overriding both query
            // values.
            if (NguoiDungHienTaiIsAdminKySo)
            {
                donViId = phongBanIdClams;
            }
            var phongbans = new List<PhongBan>();
            // Administrators without phongBanId get every PhongBan in the tree; in every other
            // case only the node matching donViId and its descendants are listed.
            if (NguoiDungHienTaiIsAdministrator)
            {
                if (phongBanId != null)
                    phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
                else phongbans = PhongBanTree_V1.GetList(t => t.Id, t => t.Ten);
            }
            else
            {
                phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
            }

            // The joined Ids go straight into the IN (...) lists of both queries; an empty result
            // skips both queries and leaves dataReturn with no keys.
            returnStr = phongbans.CommaSeparate(t => t.Id);



            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                int ToTalRow = 0;
                // The SQL reads @0 as the page index and @1 as the page size, so the args produced
                // here must start with page and pageSize, which is why both are handed to
                // NDFilter.Where.
                filter = NDFilter.Where(filter, out var args, page, pageSize);
                sort = NDFilter.OrderBy(sort);
                if (returnStr != "")
                {
                    // The CTE x picks one page of distinct NguoiDung Ids in Id DESC order; the
                    // outer query then fetches each user's columns and the STUFF/FOR XML lists.
                    // Paging happens first, so sort only reorders rows inside the page that Id
                    // DESC chose. Example: page 3 with pageSize 20 gives OFFSET 40 and the next 20
                    // Ids. In the FROM clause the left join to PhongBan p sits inside the inner
                    // join, whose ON x.Id = e.Id comes last.
                    string sql = $@"
                        declare @PageSize int
                        declare @Index int
                        set @Index=@0
                        set @PageSize=@1

                        ;WITH x AS
                        (
	                        SELECT distinct nd.Id FROM dbo.NguoiDung nd
	                        join NhanVien nv on nv.NguoiDungId=nd.Id
	                        join PhongBan pb on pb.Id=nv.PhongBanId
	                        WHERE nv.PhongBanId in ({returnStr}) AND {filter}
                            ORDER BY Id DESC
                            OFFSET  @PageSize * (@Index - 1) ROWS
                            FETCH NEXT @PageSize ROWS ONLY
                        )
                        SELECT e.DonViId, e.Id, e.HoVaTenDem, e.Ten, e.Email, e.TenDangNhap, p.Ten as TenDonVi,
                        stuff(
	                        (SELECT '; ' + pb.Ten
                            FROM NhanVien nv1 join PhongBan pb on pb.Id = nv1.PhongBanId
	                        WHERE nv1.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as TenPhongBan,
                        stuff(
	                        (SELECT ', ' + nq.Ten
                            FROM NhomQuyen nq
							join NguoiDungThuocNhomQuyen ndnq on ndnq.NhomQuyenId = nq.Id
	                        WHERE ndnq.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomQuyens,
						stuff(
	                        (SELECT ', ' + cv.Ten
                            FROM ChucVu cv
							join NhanVien nv on nv.ChucVuId = cv.Id
	                        WHERE nv.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as ChucVus,
                        stuff(
	                        (SELECT ', ' + nlv.Ten
                            FROM NhomLamViec nlv
							join NguoiDungThamGiaNhom ndtgn on ndtgn.NhomLamViecId = nlv.Id
	                        WHERE ndtgn.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomLamViecs,
                        e.CreatedOn,e.SoCCCD,e.IsRegisSinged,e.IsSignedPublic
                        FROM x INNER JOIN dbo.NguoiDung AS e
                        left join PhongBan p on p.Id=e.DonViId
                        ON x.Id = e.Id
                        ORDER BY e.{sort}";
                    // Counts matching users without paging, under the same IN list and filter;
                    // ROW_NUMBER makes every inner row unique, so only Count(distinct Id)
                    // collapses a user who appears through several NhanVien rows.
                    string sqlCount = $@"Select Count(distinct Id) from ( select distinct  ROW_NUMBER() OVER(ORDER BY nd.CreatedOn DESC) AS Row1, nd.Id  from NguoiDung nd join NhanVien nv on nd.Id=nv.NguoiDungId where nv.PhongBanId in ({returnStr}) AND {filter} ) as New ";
                    // The count and the page query receive the same args array, so both texts see
                    // the same @ parameter values.
                    ToTalRow = NDContext.Scalar(sqlCount, args);
                    var data = NDContext.Query(sql, args);

                    // Callers read the page from ApiNhanViens and the unpaged total from ToTalRow;
                    // both keys exist only when the IN list was non-empty.
                    dataReturn["ApiNhanViens"] = data;
                    dataReturn["ToTalRow"] = ToTalRow;
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// lấy danh sách người dùng theo đơn vị và phòng ban
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoTieuChi")]
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> GetDSNguoiDungTheoTieuChi(string expand = "", int? donViId = null, int? phongBanId = null, string filter = null, string filterByTieuChi = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int? pageSize = 10)
        {
            // Unlike Get, there is no AdminKySo override here, and pageSize defaults to 10 instead
            // of null.
            var returnStr = string.Empty;


            if (phongBanId != null) donViId = phongBanId;

            var phongbans = new List<PhongBan>();
            // Same subtree rule as Get: the whole tree only for administrators without phongBanId,
            // otherwise the subtree under donViId.
            if (NguoiDungHienTaiIsAdministrator)
            {
                if (phongBanId != null)
                    phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
                else phongbans = PhongBanTree_V1.GetList(t => t.Id, t => t.Ten);
            }
            else
            {
                phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
            }

            returnStr = phongbans.CommaSeparate(t => t.Id);



            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                int ToTalRow = 0;
                // The second Where call receives the args already built for filter and returns its
                // result in the same variable, so one array carries the parameters of both
                // fragments.
                filter = NDFilter.Where(filter, out var args, page, pageSize);
                filterByTieuChi = NDFilter.Where(filterByTieuChi, out args, args);
                sort = NDFilter.OrderBy(sort);
                if (returnStr != "")
                {
                    // Here the CTE itself selects each user's full row and name lists. The extra
                    // left joins to ChucVu, NhomQuyen and NhomLamViec repeat a user once per
                    // related row, and DISTINCT collapses the repeats because every selected
                    // column depends only on the user. filterByTieuChi is appended directly after
                    // filter, with no operator between them. STUFF(..., 1, 1, '') drops just the
                    // first character, so names A and B with the '; ' form give ' A; B' with a
                    // leading space.
                    string sql = $@"
                        declare @PageSize int
                        declare @Index int
                        set @Index=@0
                        set @PageSize=@1

                        ;WITH x AS
                        (
                            SELECT distinct nd.DonViId, nd.Id, nd.HoVaTenDem, nd.Ten, nd.Email, nd.TenDangNhap, dv.Ten as TenDonVi,
							stuff(
	                            (SELECT '; ' + pb.Ten
                                FROM NhanVien nv1 join PhongBan pb on pb.Id = nv1.PhongBanId
	                            WHERE nv1.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as TenPhongBan,
							stuff(
	                            (SELECT ', ' + nq.Ten
                                FROM NhomQuyen nq
							    join NguoiDungThuocNhomQuyen ndnq on ndnq.NhomQuyenId = nq.Id
	                            WHERE ndnq.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as NhomQuyens,
						    stuff(
	                            (SELECT ', ' + cv.Ten
                                FROM ChucVu cv
							    join NhanVien nv on nv.ChucVuId = cv.Id
	                            WHERE nv.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as ChucVus,
                            stuff(
	                            (SELECT ', ' + nlv.Ten
                                FROM NhomLamViec nlv
							    join NguoiDungThamGiaNhom ndtgn on ndtgn.NhomLamViecId = nlv.Id
	                            WHERE ndtgn.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as NhomLamViecs,
							nd.CreatedOn
							FROM dbo.NguoiDung nd
	                        join NhanVien nv on nv.NguoiDungId=nd.Id
	                        join PhongBan pb on pb.Id=nv.PhongBanId
                            left join PhongBan dv on dv.Id = nd.DonViId
							left join ChucVu cv on cv.Id=nv.ChucVuId
							left join NguoiDungThuocNhomQuyen ndnq on ndnq.NguoiDungId = nd.Id
							left join NhomQuyen nq on nq.Id = ndnq.NhomQuyenId
							left join NguoiDungThamGiaNhom ndtgn on ndtgn.NguoiDungId = nd.Id
							left join NhomLamViec nlv on nlv.Id = ndtgn.NhomLamViecId
	                        WHERE nv.PhongBanId in ({returnStr}) AND {filter}{filterByTieuChi}
							ORDER BY Id DESC
							OFFSET  @PageSize * (@Index - 1) ROWS
							FETCH NEXT @PageSize ROWS ONLY
                        )
                        SELECT * FROM x
                        ORDER BY x.{sort}";

                    // The count repeats the CTE's joins and WHERE without paging; a change to the
                    // joins or conditions of one query must be copied to the other, or ToTalRow
                    // and the pages disagree.
                    string sqlCount = $@"
                            Select Count(distinct Id) from ( SELECT distinct  ROW_NUMBER() OVER(ORDER BY nd.CreatedOn DESC) AS Row1, nd.Id,
							stuff(
	                            (SELECT '; ' + pb.Ten
                                FROM NhanVien nv1 join PhongBan pb on pb.Id = nv1.PhongBanId
	                            WHERE nv1.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as TenPhongBan,
							stuff(
	                            (SELECT ', ' + nq.Ten
                                FROM NhomQuyen nq
							    join NguoiDungThuocNhomQuyen ndnq on ndnq.NhomQuyenId = nq.Id
	                            WHERE ndnq.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as NhomQuyens,
						    stuff(
	                            (SELECT ', ' + cv.Ten
                                FROM ChucVu cv
							    join NhanVien nv on nv.ChucVuId = cv.Id
	                            WHERE nv.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as ChucVus,
                            stuff(
	                            (SELECT ', ' + nlv.Ten
                                FROM NhomLamViec nlv
							    join NguoiDungThamGiaNhom ndtgn on ndtgn.NhomLamViecId = nlv.Id
	                            WHERE ndtgn.NguoiDungId = nd.Id
	                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                            ) as NhomLamViecs,
							nd.CreatedOn
							FROM dbo.NguoiDung nd
	                        join NhanVien nv on nv.NguoiDungId=nd.Id
	                        join PhongBan pb on pb.Id=nv.PhongBanId
                            left join PhongBan dv on dv.Id = nd.DonViId
							left join ChucVu cv on cv.Id=nv.ChucVuId
							left join NguoiDungThuocNhomQuyen ndnq on ndnq.NguoiDungId = nd.Id
							left join NhomQuyen nq on nq.Id = ndnq.NhomQuyenId
							left join NguoiDungThamGiaNhom ndtgn on ndtgn.NguoiDungId = nd.Id
							left join NhomLamViec nlv on nlv.Id = ndtgn.NhomLamViecId
	                        WHERE nv.PhongBanId in ({returnStr}) AND {filter}{filterByTieuChi}) as New ";

                    ToTalRow = NDContext.Scalar(sqlCount, args);
                    var data = NDContext.Query(sql, args);

                    dataReturn["ApiNhanViens"] = data;
                    dataReturn["ToTalRow"] = ToTalRow;
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// lấy danh sách người dùng theo nhóm làm việc
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomLamViec")]
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> GetDSNguoiDungTheoNhomLamViec(string expand = "", int? donViId = null, int? phongBanId = null, string filter = null, string search = null, string sort = "CreatedOn DESC", int? nhomId = null, int page = 1, int? pageSize = null)
        {
            var returnStr = string.Empty;

            // 3707 is compared literally; on a match donViId becomes the Id of the single PhongBan
            // whose PhongBanParentId and PhongBanTheoNhomParentId are both null, and a non-null
            // phongBanId still overrides it on the next line.
            if (donViId == 3707)
            {
                var donViBanQlxd = NDContext.PhongBans.Single("PhongBanParentId is null and PhongBanTheoNhomParentId is null");
                donViId = donViBanQlxd.Id;
            }

            if (phongBanId != null) donViId = phongBanId;

            var phongbans = new List<PhongBan>();
            if (NguoiDungHienTaiIsAdministrator)
            {
                if (phongBanId != null)
                    phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
                else phongbans = PhongBanTree_V1.GetList(t => t.Id, t => t.Ten);
            }
            else
            {
                phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
            }

            returnStr = phongbans.CommaSeparate(t => t.Id);



            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                int ToTalRow = 0;
                // Args follow the same layout as in Get: page at @0 and page size at @1.
                filter = NDFilter.Where(filter, out var args, page, pageSize);
                sort = NDFilter.OrderBy(sort);
                if (returnStr != "")
                {
                    // The right join to NguoiDungThamGiaNhom supplies NhomLamViecId. The WHERE
                    // tests on nv.PhongBanId and on the group Id keep only rows where both sides
                    // matched. The x.NhomLamViecId returned on each row therefore always equals
                    // nhomId.
                    string sql = $@"
                        declare @PageSize int
                        declare @Index int
                        set @Index=@0
                        set @PageSize=@1

                        ;WITH x AS
                        (
	                        SELECT distinct nd.Id, ndtgn.NhomLamViecId FROM dbo.NguoiDung nd
	                        join NhanVien nv on nv.NguoiDungId=nd.Id
	                        join PhongBan pb on pb.Id=nv.PhongBanId
                            right join NguoiDungThamGiaNhom ndtgn on nd.Id = ndtgn.NguoiDungId
	                        WHERE nv.PhongBanId in ({returnStr}) AND {filter} AND ndtgn.NhomLamViecId = {nhomId}
                            ORDER BY Id DESC
                            OFFSET  @PageSize * (@Index - 1) ROWS
                            FETCH NEXT @PageSize ROWS ONLY
                        )
                        SELECT e.DonViId, e.Id, e.HoVaTenDem, e.Ten, e.Email, e.TenDangNhap, p.Ten as TenDonVi,
                        stuff(
	                        (SELECT '; ' + pb.Ten
                            FROM NhanVien nv1 join PhongBan pb on pb.Id = nv1.PhongBanId
	                        WHERE nv1.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as TenPhongBan,
                        stuff(
	                        (SELECT ', ' + nq.Ten
                            FROM NhomQuyen nq
							join NguoiDungThuocNhomQuyen ndnq on ndnq.NhomQuyenId = nq.Id
	                        WHERE ndnq.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomQuyens,
						stuff(
	                        (SELECT ', ' + cv.Ten
                            FROM ChucVu cv
							join NhanVien nv on nv.ChucVuId = cv.Id
	                        WHERE nv.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as ChucVus,
                        stuff(
	                        (SELECT ', ' + nlv.Ten
                            FROM NhomLamViec nlv
							join NguoiDungThamGiaNhom ndtgn on ndtgn.NhomLamViecId = nlv.Id
	                        WHERE ndtgn.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomLamViecs,
                        e.CreatedOn, x.NhomLamViecId
                        FROM x INNER JOIN dbo.NguoiDung AS e
                        left join PhongBan p on p.Id=e.DonViId
                        ON x.Id = e.Id
                        ORDER BY e.{sort}";

                    // Counts distinct users in the subtree who belong to group nhomId, under the
                    // same conditions as the CTE but without paging.
                    string sqlCount = $@"Select Count(distinct Id) from ( select distinct  ROW_NUMBER() OVER(ORDER BY nd.CreatedOn DESC) AS Row1, nd.Id  from NguoiDung nd join NhanVien nv on nd.Id=nv.NguoiDungId right join NguoiDungThamGiaNhom ndtgn on nd.Id = ndtgn.NguoiDungId where nv.PhongBanId in ({returnStr}) AND {filter} AND ndtgn.NhomLamViecId = {nhomId} ) as New ";

                    ToTalRow = NDContext.Scalar(sqlCount, args);
                    var data = NDContext.Query(sql, args);

                    dataReturn["ApiNhanViens"] = data;
                    dataReturn["ToTalRow"] = ToTalRow;
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// lấy danh sách người dùng theo nhóm quyền
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyen")]
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> GetDSNguoiDungTheoNhomQuyen(string expand = "", int? donViId = null, int? phongBanId = null, string filter = null, string search = null, string sort = "CreatedOn DESC", int? nhomQuyenId = null, int page = 1, int? pageSize = null)
        {
            var returnStr = string.Empty;

            // Same 3707 replacement as GetDSNguoiDungTheoNhomLamViec, again overridden by a
            // non-null phongBanId.
            if (donViId == 3707)
            {
                var donViBanQlxd = NDContext.PhongBans.Single("PhongBanParentId is null and PhongBanTheoNhomParentId is null");
                donViId = donViBanQlxd.Id;
            }

            if (phongBanId != null) donViId = phongBanId;

            var phongbans = new List<PhongBan>();
            if (NguoiDungHienTaiIsAdministrator)
            {
                if (phongBanId != null)
                    phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
                else phongbans = PhongBanTree_V1.GetList(t => t.Id, t => t.Ten);
            }
            else
            {
                phongbans = PhongBanTree_V1.FindNode(t => t.Data.Id == donViId).GetList(t => t.Id, t => t.Ten);
            }

            returnStr = phongbans.CommaSeparate(t => t.Id);



            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                int ToTalRow = 0;

                //ghép tiêu chí search thêm
                var args = new object[] { page, pageSize };
                // Here the caller's filter is optional. Without it the WHERE clause gets no extra
                // AND and args stays {page, pageSize}. With it, Where receives that array and
                // returns the combined one through args, and the fragment gets its own leading '
                // AND '.
                if (filter != null)
                    filter = " AND " + NDFilter.Where(filter, out args, args);
                else filter = "";
                sort = NDFilter.OrderBy(sort);

                if (returnStr != "")
                {
                    // The CTE keeps one row per user, group and PhongBan, while the count below
                    // counts each user once. Example: a user with NhanVien rows in PhongBan 5 and
                    // 8, both in the list, shows as two rows with different PhongBanId values but
                    // adds 1 to ToTalRow.
                    string sql = $@"
                        declare @PageSize int
                        declare @Index int
                        set @Index=@0
                        set @PageSize=@1

                        ;WITH x AS
                        (
	                        SELECT distinct nd.Id, ndtnq.NhomQuyenId, pb.Id as PhongBanId FROM dbo.NguoiDung nd
	                        join NhanVien nv on nv.NguoiDungId=nd.Id
	                        join PhongBan pb on pb.Id=nv.PhongBanId
                            right join NguoiDungThuocNhomQuyen ndtnq on nd.Id = ndtnq.NguoiDungId
	                        WHERE nv.PhongBanId in ({returnStr}) {filter} AND ndtnq.NhomQuyenId = {nhomQuyenId}
                            ORDER BY Id DESC
                            OFFSET  @PageSize * (@Index - 1) ROWS
                            FETCH NEXT @PageSize ROWS ONLY
                        )
                        SELECT e.DonViId, e.Id, e.HoVaTenDem, e.Ten, e.Email, e.TenDangNhap, p.Ten as TenDonVi,
                        stuff(
	                        (SELECT '; ' + pb.Ten
                            FROM NhanVien nv1 join PhongBan pb on pb.Id = nv1.PhongBanId
	                        WHERE nv1.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as TenPhongBan,
                        stuff(
	                        (SELECT ', ' + nq.Ten
                            FROM NhomQuyen nq
							join NguoiDungThuocNhomQuyen ndnq on ndnq.NhomQuyenId = nq.Id
	                        WHERE ndnq.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomQuyens,
						stuff(
	                        (SELECT ', ' + cv.Ten
                            FROM ChucVu cv
							join NhanVien nv on nv.ChucVuId = cv.Id
	                        WHERE nv.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as ChucVus,
                        stuff(
	                        (SELECT ', ' + nlv.Ten
                            FROM NhomLamViec nlv
							join NguoiDungThamGiaNhom ndtgn on ndtgn.NhomLamViecId = nlv.Id
	                        WHERE ndtgn.NguoiDungId = x.Id
	                        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, ''
                        ) as NhomLamViecs,
                        e.CreatedOn, x.NhomQuyenId, x.PhongBanId
                        FROM x INNER JOIN dbo.NguoiDung AS e
                        left join PhongBan p on p.Id=e.DonViId
                        ON x.Id = e.Id
                        ORDER BY e.{sort}";

                    string sqlCount = $@"Select Count(distinct Id) from ( select distinct  ROW_NUMBER() OVER(ORDER BY nd.CreatedOn DESC) AS Row1, nd.Id  from NguoiDung nd join NhanVien nv on nd.Id=nv.NguoiDungId right join NguoiDungThuocNhomQuyen ndtnq on nd.Id = ndtnq.NguoiDungId where nv.PhongBanId in ({returnStr}) {filter} AND ndtnq.NhomQuyenId = {nhomQuyenId} ) as New ";

                    ToTalRow = NDContext.Scalar(sqlCount, args);
                    var data = NDContext.Query(sql, args);

                    dataReturn["ApiNhanViens"] = data;
                    dataReturn["ToTalRow"] = ToTalRow;
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// lấy danh sách người dùng theo nhóm quyền V2
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyenV2")]
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> GetDSNguoiDungTheoNhomQuyenV2(string expand = "", int? donViId = null, int? phongBanId = null, string filter = null, string search = null, string sort = "CreatedOn DESC", int? nhomQuyenId = null, int page = 1, int? pageSize = null)
        {
            // Returns the NguoiDung rows whose NhanVien entry is in phongBanId, limited to that
            // PhongBan's NguoiDaiDienPB = 1 user when that user is in group nhomQuyenId, each with
            // its PhongBan name; no total is returned.
            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                // The = comparison needs the inner query to yield at most one NguoiDungId: none
                // gives an empty result, and more than one makes SQL Server raise an error.
                // NhanVien and NguoiDung are joined in the comma form, with the match in WHERE.
                string sql = $@"
                select nd.*, (select pb.Ten from PhongBan pb where pb.Id = nv.PhongBanId) as TenPhongBan from NhanVien nv,NguoiDung nd where nv.NguoiDungId = (select NguoiDungId from NguoiDungThuocNhomQuyen 
                where NguoiDungId  in (select NguoiDungId from NhanVien where PhongBanId = {phongBanId} and NguoiDaiDienPB = 1) and NhomQuyenId = {nhomQuyenId}) 
                 and nv.NguoiDungId = nd.Id and nv.PhongBanId = {phongBanId}
                ";
                var data = NDContext.Query(sql, page, pageSize);

                dataReturn["ApiNhanViens"] = data;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// lấy danh sách người dùng theo nhóm quyền V3
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyenV3")]
        [AllowAnonymous]
        [HttpGet]
        public Dictionary<string, object> GetDSNguoiDungTheoNhomQuyenV3(int? phongBanId = null, int? nqTruongPhong = null, int? nqNhanVBDen = null, int page = 1, int? pageSize = null)
        {
            // Returns NguoiDung rows of PhongBan phongBanId, each tagged with a NhomQuyenId from
            // NguoiDungThuocNhomQuyen, with no total.
            var dataReturn = new Dictionary<String, dynamic>();
            try
            {
                // x holds NguoiDungThuocNhomQuyen pairs that pass the NguoiDaiDienPB and
                // NhomQuyenId test against nqTruongPhong and nqNhanVBDen. A user with several
                // matching pairs returns one row per pair, and again for each NhanVien row they
                // have in phongBanId.
                string sql = $@"
                ;with x as
                (
	                select NguoiDungId,NhomQuyenId from NguoiDungThuocNhomQuyen 
                                where NguoiDungId  in (select NguoiDungId from NhanVien where PhongBanId = {phongBanId} and ((NguoiDaiDienPB = 1 and NhomQuyenId = {nqTruongPhong}) or  NhomQuyenId = {nqNhanVBDen}))
                )
                 select nd.*, (select pb.Ten from PhongBan pb where pb.Id = nv.PhongBanId) as TenPhongBan,x.NhomQuyenId
		                from x
		                join NhanVien nv on x.NguoiDungId=nv.NguoiDungId
		                join NguoiDung nd on x.NguoiDungId=nd.Id
                        where nv.PhongBanId = {phongBanId}
                ";
                var data = NDContext.Query(sql, page, pageSize);

                dataReturn["ApiNhanViens"] = data;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataReturn;
        }

        /// <summary>
        /// Lay danh sach nguoi dung
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDung")]
        [AllowAnonymous]
        public IEnumerable<NguoiDung> GetDSNguoiDung(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC")
        {
            try
            {
                var lstReturn = new List<NguoiDung>();
                // Unpaged: returns every NguoiDung matching filter, ordered by sort.
                lstReturn = NDContext.NguoiDungs.All(NDFilter.Where(filter, out var args), NDFilter.OrderBy(sort), 0, args).ToList();
                return lstReturn;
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
        /// With an id, loads that NguoiDung and attaches the PhongBan of its first NhanVien entry;
        /// without one, returns a new, unstored ApiNguoiDung pre-filled with PhongBan and DonVi
        /// data.
        /// </summary>
        [HttpGet]
        [Authorize]
        public async Task<ApiNguoiDung> Get(int? id, int? donViId = null, int? phongBanId = null)
        {
            try
            {
                if (id.HasValue)
                {
                    var nguoiDung = NDContext.NguoiDungs.Single(id);
                    var reVal = Mapper.Map<NguoiDung, ApiNguoiDung>(nguoiDung);
                    // Only the first NhanVien entry is used. With no entry, or with a null
                    // PhongBanId on it, ThuocPhongBan stays unset.
                    var nhanvien = reVal.DanhSachThongTinNhanVienCuaNguoiDung.FirstOrDefault();
                    if (nhanvien != null && nhanvien.PhongBanId != null)
                    {
                        reVal.ThuocPhongBan = Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(nhanvien.PhongBanId));
                    }

                    return reVal;
                }
                else
                {
                    var nguoidungMoi = new ApiNguoiDung();
                    nguoidungMoi.DangNhapLanDau = false;
                    nguoidungMoi.KhongChoDangNhap = false;
                    nguoidungMoi.DoiMatKhauKhiDangNhapLanDau = false;
                    // DoiMatKhauKhiDangNhapLanDau ends up true, because this assignment replaces
                    // the false set just above.
                    nguoidungMoi.DoiMatKhauKhiDangNhapLanDau = true;
                    // PhongBan data is attached only when both donViId and phongBanId are given; a
                    // PhongBanParentId of 1 on the loaded row is replaced by phongBanId itself.
                    if (donViId.HasValue && phongBanId.HasValue)
                    {
                        var apiPhongBan = Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(phongBanId));
                        if (apiPhongBan.PhongBanParentId == 1) apiPhongBan.PhongBanParentId = phongBanId;
                        apiPhongBan.ThuocDonVi = Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(donViId));
                        nguoidungMoi.ThuocPhongBan = apiPhongBan;
                    }

                    // Administrators get the PhongBan with no parent and Loai 'donvi'; other
                    // callers get the row for their own DonViIdNguoiDanhNhap.
                    if (NguoiDungHienTaiIsAdministrator)
                        nguoidungMoi.ThuocDonVi =
                            Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single("PhongBanParentId is null and Loai = 'donvi'"));
                    else
                        nguoidungMoi.ThuocDonVi =
                            Mapper.Map<PhongBan, ApiPhongBan>(NDContext.PhongBans.Single(DonViIdNguoiDanhNhap));
                    return nguoidungMoi;
                }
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
        /// Runs a SQL Server FREETEXT search of s over Ten and Email and returns an HTML fragment
        /// with one &lt;p&gt; per hit.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("api/v1/NguoiDungs/SearchEngine")]
        public string SearchEngine([FromBody] string s)
        {
            // s is sent as parameter @0. FREETEXT matches by word forms, so a hit may lack the
            // literal text of s; such values come back without bold.
            var lstData = NDContext.NguoiDungs.All(@" FREETEXT((Ten,Email),  @0 ) ", null, 0, s);
            var reVal = "<div>";
            //chữ tìm được in đậm; cả tên và email đều mã hóa HTML
            Func<string, string> toDam = t => string.Concat(Regex.Split(t ?? "", "(" + Regex.Escape(s) + ")", RegexOptions.IgnoreCase)
                .Select((phan, i) => i % 2 == 1 ? "<b>" + System.Web.HttpUtility.HtmlEncode(phan) + "</b>" : System.Web.HttpUtility.HtmlEncode(phan)));
            foreach (var kq in lstData)
            {
                // Regex.Split with a capturing group keeps the matches, so the pieces at odd
                // indexes are the matches. Example: Ten 'Anh Tuan' and s 'an' split into '', 'An',
                // 'h Tu', 'an', '', which gives '<b>An</b>h Tu<b>an</b>'. A null Ten or Email
                // becomes an empty string.
                var ketQuaTen = toDam(kq.Ten);
                var ketQuaEmail = toDam(kq.Email);
                reVal += "<p>";
                reVal += "<span> " + ketQuaTen + "</span>";
                reVal += "<span> " + ketQuaEmail + "</span>";
                reVal += "</p>";



            }
            reVal += "</div>";
            return reVal;
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/NguoiDungs/{id}/department")]
        public IEnumerable<PhongBan> GetDepartment(int? id, string expand = "")
        {
            // Returns whatever LayDanhSachPhongBanTheoNguoiDung gives for user id.
            return
                NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(id);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/NguoiDungs/GetDSNguoiNhan")]
        public IEnumerable<object> GetDSNguoiNhan(string expand = "", string type = "", int? pbId = null, int? dvId = null)
        {

            // Administrators get the list for the requested pbId and dvId; everyone else is
            // limited to their own DonViIdNguoiDanhNhap, and a request with no IdNguoiDangNhap
            // gets an empty list.
            if (NguoiDungHienTaiIsAdministrator)
            { // Neu la Administrator
                return NguoiDung.LayDanhSachNguoiNhan("", expand, type, pbId, dvId);
            }
            else
            {
                var userId = IdNguoiDangNhap;
                // The caller's dvId is discarded for non-administrators.
                dvId = DonViIdNguoiDanhNhap;
                if (userId != null)
                {
                    var nhanviens = NDContext.NhanViens.All("NguoiDungId = @0", null, 0, userId);
                    // A user with more than one NhanVien row has all their PhongBanIds passed as a
                    // comma-joined string in place of pbId; with one row or none, the requested
                    // pbId is used. Example: rows in PhongBan 4 and 9 pass both Ids and ignore
                    // pbId.
                    if (nhanviens.Count() > 1)
                    {
                        string pbIds = nhanviens.CommaSeparate(t => t.PhongBanId);
                        return NguoiDung.LayDanhSachNguoiNhan("", expand, type, pbIds, dvId);
                    }
                    return NguoiDung.LayDanhSachNguoiNhan("", expand, type, pbId, dvId);
                }
                else
                {
                    return Enumerable.Empty<object>();
                }
            }
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/NguoiDungs/GetDSNguoiChiDao")]
        public IEnumerable<object> GetDSNguoiChiDao(string expand = "", string type = "", int? pbId = null, int? dvId = null)
        {
            return NguoiDung.LayDanhSachNguoiChiDao(expand, pbId, dvId);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/v1/NguoiDungs/GetNhomQuyenCuaNguoiDung")]
        public IEnumerable<object> GetNhomQuyenCuaNguoiDung(int? id)
        {
            // A null id returns an empty sequence without a query.
            if (id != null)
            {
                return NDContext.NhomQuyens.LayDanhSachNhomQuyenTheoNguoiDung(id);
            }
            else
                return Enumerable.Empty<object>();
        }
        
        /// <summary>
        /// Shared precondition for Post and Put: a missing DonViId ends the request with
        /// BusinessLayerException code 500 before any write.
        /// </summary>
        private void CheckNguoiDungRuler(ApiNguoiDung apinguoidung)
        {
            if (apinguoidung.DonViId == null)
                throw new BusinessLayerException(500, "Vui lòng chọn đơn vị trực thuộc");
        }
        /// <summary>
        /// Them moi Ngươi dùng.
        /// </summary>
        /// <param name="apinguoidung">Thong tin Nguoi dung</param>
        /// <returns>Nguoi dung</returns>
        [HttpPost]
        public NguoiDung Post([FromBody] ApiNguoiDung apinguoidung)
        {
            // Rejects the request when an entry flags NguoiDaiDienPB for a PhongBan that another
            // NhanVien row already holds the flag for; the message names the current holder. These
            // checks run before CheckNguoiDungRuler and outside the try, so their exceptions are
            // not logged.
            foreach (ApiNhanVien nv in apinguoidung.DanhSachThongTinNhanVienCuaNguoiDung)
            {
                if (nv.PhongBan != null && nv.NguoiDaiDienPB == true)
                {
                    var nguoiDungDaiDienPhongBan = NDContext.NhanViens.Single("NguoiDaiDienPB = @0 and PhongBanId =@1 ", 1, nv.PhongBan.Id);
                    if (nguoiDungDaiDienPhongBan != null)
                        throw new BusinessLayerException(500, $"{NDContext.NguoiDungs.Single(nguoiDungDaiDienPhongBan.NguoiDungId).TenDayDu} đã là người đại diện cho phòng này rồi!");
                }
              
            }
            CheckNguoiDungRuler(apinguoidung);
            try
            {
                // NgaySinh is moved forward seven hours before mapping; Put does not apply this
                // shift.
                if (apinguoidung.NgaySinh != null)
                    apinguoidung.NgaySinh = apinguoidung.NgaySinh.Value.AddHours(7);
                // A login name must be unique only among rows whose Loai is null, so a row with a
                // non-null Loai may already use the same TenDangNhap.
                if (apinguoidung.TenDangNhap != null)
                {
                    var tendangnhap = NDContext.NguoiDungs.All("TenDangNhap=@0 and Loai is null", null, 0, apinguoidung.TenDangNhap);
                    if (tendangnhap.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Tên đăng nhập đã được sử dụng, vui lòng nhập tên đăng nhập khác");
                    }
                }
                var nguoidung = Mapper.Map<ApiNguoiDung, NguoiDung>(apinguoidung);
                // Every new user starts with the default avatar path, whatever the request
                // carried.
                nguoidung.Photo = "/App/assets/img/avatars/imagedefault.png";
                // Inserts by super admins are not passed to SetLog; for other callers the old
                // value is null because the row is new.
                if (!NguoiDungHienTaiIsSuperAdmin)
                {
                    SetLog(IdNguoiDangNhap, null, nguoidung);
                }
                // Insert's return value becomes the Id, so the returned object carries the new
                // key.
                nguoidung.Id = nguoidung.Insert();
                Log.InfoFormat($"Thêm mới người dùng");
                return nguoidung;
            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi thêm mới người dùng - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi thêm mới người dùng - Ex: {ex}");
                throw ex;
            }
        }
        /// <summary>
        /// Cap nhat Ngươi dùng.
        /// </summary>
        /// <param name="id">Id Nguoi dung</param>
        /// <param name="apinguoidung">Thong tin Nguoi dung</param>
        /// <returns>Nguoi dung</returns>
        [HttpPut]
        [Authorize]
        public async Task<ApiNguoiDung> Put(int? id, [FromBody] ApiNguoiDung apinguoidung)
        {
            // Set when the stored SoCCCD changes; after a successful update it triggers a new
            // certificate registration.
            bool resetESign = false;
            foreach (ApiNhanVien item in apinguoidung.DanhSachThongTinNhanVienCuaNguoiDung)
            {
                if (item.PhongBan != null)
                {
                    if (item.NguoiDaiDienPB == true)
                    {
                        // Same NguoiDaiDienPB rule as Post, except that the entry's own
                        // NguoiDungId is excluded, so a user keeps a flag they already hold.
                        var nguoiDungDaiDienPhongBan = NDContext.NhanViens.Single("NguoiDaiDienPB = @0 and PhongBanId =@1 and NguoiDungId != @2", 1, item.PhongBan.Id, item.NguoiDungId);
                        if (nguoiDungDaiDienPhongBan != null)
                            throw new BusinessLayerException(500, $"{NDContext.NguoiDungs.Single(nguoiDungDaiDienPhongBan.NguoiDungId).TenDayDu} đã là người đại diện cho phòng này rồi!");
                    }
                }

            }
            CheckNguoiDungRuler(apinguoidung);
            try
            {
                var nguoidung = Mapper.Map<ApiNguoiDung, NguoiDung>(apinguoidung);
                nguoidung.Id = id;
                // This is the row as stored before the update. It supplies the old SoCCCD and
                // MatKhau for the checks below and the old state for SetLog.
                var nguoiDungLog = NDContext.NguoiDungs.Single(nguoidung.Id);

                // Compared case-insensitively, and only when a value was stored. Example: stored
                // 'AB12' with new 'ab12' keeps resetESign false, stored 'AB12' with new null sets
                // it true, and an empty stored value never sets it.
                if (!string.IsNullOrEmpty(nguoiDungLog.SoCCCD) && nguoiDungLog.SoCCCD.ToLower() != nguoidung.SoCCCD?.ToLower())
                    resetESign = true;

                if (apinguoidung.TenDangNhap != null)
                {
                    // Uniqueness excludes the row whose Id is apinguoidung.Id, the body's Id
                    // rather than the route id, and as in Post it counts only rows with a null
                    // Loai.
                    var tendangnhap = NDContext.NguoiDungs.All("TenDangNhap=@0 and Loai is null and Id!=@1", null, 0, apinguoidung.TenDangNhap, apinguoidung.Id);
                    if (tendangnhap.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Tên đăng nhập đã được sử dụng, vui lòng nhập tên đăng nhập khác");
                    }
                }
                if (apinguoidung.Email != null)
                {
                    // An email must be unique across all NguoiDung rows except that Id, with no
                    // Loai condition.
                    var emailExists = NDContext.NguoiDungs.All("Email = @0 and Id != @1", null, 0, apinguoidung.Email, apinguoidung.Id).FirstOrDefault();
                    if (emailExists != null)
                    {
                        throw new BusinessLayerException(500, "Email đã được sử dụng, vui lòng nhập email khác");
                    }
                }
                // When UpdatePasss is set, AsEncodeMD5 of MatKhauCu must equal the stored MatKhau,
                // or the update stops before any write.
                if (apinguoidung.UpdatePasss)
                {
                    if (apinguoidung.MatKhauCu.AsEncodeMD5() != nguoiDungLog.MatKhau)
                    {
                        throw new BusinessLayerException(500, "Mật khẩu cũ không chính xác, vui lòng nhập đúng mật khẩu cũ");
                    }
                }
                if (!NguoiDungHienTaiIsSuperAdmin)
                {
                    SetLog(IdNguoiDangNhap, nguoiDungLog, nguoidung);
                }
                // Every check above runs before this write, so a failure in any of them leaves the
                // row untouched.
                nguoidung.Update();
                Log.InfoFormat($"Cập nhật người dùng - Id: {id}");

                // Runs after the update, with the new SoCCCD as certName. The dictionary
                // RegisCertificate returns is discarded, so a failed registration does not fail
                // the PUT. The common name falls back to HoVaTenDem plus Ten when TenDayDu is
                // null.
                if (resetESign == true)
                {
                    RequestSend resend = new RequestSend();
                    resend.certName = nguoidung.SoCCCD;
                    resend.ndId = id.Value;
                    resend.subjectCommonName = (nguoidung.TenDayDu == null ? nguoidung.HoVaTenDem + " " + nguoidung.Ten : nguoidung.TenDayDu);
                    await RegisCertificate(resend);
                }
                // Returns the request body, not the row read back after Update.
                return apinguoidung;

            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật người dùng - Id: {id} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi cập nhật người dùng - Id: {id} - Ex: {ex}");
                throw ex;
            }

        }

        [HttpDelete]
        public ApiNguoiDung Delete(int? id)
        {
            var nguoiDung = new ApiNguoiDung();
            return nguoiDung;
        }



        /// <summary>
        /// Logout
        /// </summary>
        /// <returns>Logout NguoiDung</returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("api/v1/NguoiDungs/Logout")]
        public bool? Logout()
        {
            // Looks up the row for IdNguoiDangNhap; without a match the request ends with
            // BusinessLayerException before any history row is written.
            var nguoiDung = NDContext.NguoiDungs.All($" Id = @0", null, 0, IdNguoiDangNhap).FirstOrDefault();

            if (nguoiDung == null)
            {
                throw new BusinessLayerException(500, "Không tồn tại người dùng này!");
            }

            try
            {
                nguoiDung.Id = IdNguoiDangNhap;
                // Builds a LichSuNguoiDung history row from the user with ThucHien set to the
                // logout text; Insert's result is treated as a row count, and 0 raises an error.
                var nguoidungLog = new LichSuNguoiDung(nguoiDung);
                nguoidungLog.NguoiDungId = nguoiDung.Id;
                nguoidungLog.ThucHien = "Đăng xuất";
                int rowCount = nguoidungLog.Insert();
                if (rowCount == 0)
                {
                    throw new BusinessLayerException(500, "Không thể lưu log!");
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// loai 'them' adds each (NguoiDungId, NhomQuyenId) pair not yet stored, and 'xoa' deletes
        /// every stored row for each pair; any other value changes nothing but still writes the
        /// info log entry.
        /// </summary>
        [HttpPost]
        [Route("api/v1/NguoiDungs/HieuChinhNguoiDungNhomQuyens")]
        public void HieuChinhNguoiDungNhomQuyens(string loai, [FromBody]IEnumerable<ApiNguoiDungThuocNhomQuyen> apiNguoiDungThuocNhomQuyens)
        {
            try
            {
                if (loai == "them")
                {
                    // SetLog receives the list as the new value when adding and as the old value
                    // when removing.
                    SetLog(IdNguoiDangNhap, null, apiNguoiDungThuocNhomQuyens);
                    foreach (var item in apiNguoiDungThuocNhomQuyens)
                    {
                        var nguoidungThuocNhomQuyenExists = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0 and NhomQuyenId=@1", null, 0, item.NguoiDungId, item.NhomQuyenId);
                        // Pairs already stored are skipped, so a repeated request does not add
                        // duplicate rows.
                        if (nguoidungThuocNhomQuyenExists.Count() == 0)
                        {
                            var nguoidungThuocNhomQuyen = Mapper.Map<ApiNguoiDungThuocNhomQuyen, NguoiDungThuocNhomQuyen>(item);
                            nguoidungThuocNhomQuyen.Insert();
                        }
                    }
                }
                if (loai == "xoa")
                {
                    SetLog(IdNguoiDangNhap, apiNguoiDungThuocNhomQuyens, null);
                    foreach (var item in apiNguoiDungThuocNhomQuyens)
                    {
                        var nguoidungThuocNhomQuyens = NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId=@0 and NhomQuyenId=@1", null, 0, item.NguoiDungId, item.NhomQuyenId);
                        // Every row for a pair is deleted, including any duplicates stored
                        // earlier.
                        if (nguoidungThuocNhomQuyens.Count() > 0)
                            foreach (var nguoidungThuocNhomQuyen in nguoidungThuocNhomQuyens)
                            {
                                nguoidungThuocNhomQuyen.Delete();
                            }
                    }
                }
                Log.InfoFormat("Hiệu chỉnh người dùng thuộc nhóm quyền - Loại: " + loai);

            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi hiệu chỉnh người dùng thuộc nhóm quyền - Loại: {loai} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi hiệu chỉnh người dùng thuộc nhóm quyền - Loại: {loai} - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Same 'them' and 'xoa' scheme for NguoiDungThamGiaNhom pairs keyed by NguoiDungId and
        /// NhomLamViecId. Here the info entry is written inside each branch, so an unknown loai
        /// logs nothing.
        /// </summary>
        [HttpPost]
        [Route("api/v1/NguoiDungs/HieuChinhNguoiDungThamGiaNhoms")]
        public void HieuChinhNguoiDungThamGiaNhoms(string loai, [FromBody]IEnumerable<ApiNguoiDungThamGiaNhom> apiNguoiDungThamGiaNhoms)
        {
            try
            {
                if (loai == "them")
                {
                    SetLog(IdNguoiDangNhap, null, apiNguoiDungThamGiaNhoms);
                    foreach (var item in apiNguoiDungThamGiaNhoms)
                    {
                        var nguoidungThamGiaNhomExists = NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId=@0 and NhomLamViecId=@1", null, 0, item.NguoiDungId, item.NhomLamViecId);
                        // Pairs already stored are skipped, as in HieuChinhNguoiDungNhomQuyens.
                        if (nguoidungThamGiaNhomExists.Count() == 0)
                        {
                            var nguoidungThamGiaNhom = Mapper.Map<ApiNguoiDungThamGiaNhom, NguoiDungThamGiaNhom>(item);
                            nguoidungThamGiaNhom.Insert();
                        }
                    }
                    Log.InfoFormat("Hiệu chỉnh người dùng tham gia nhóm làm việc - Loại: " + loai);
                }
                if (loai == "xoa")
                {
                    SetLog(IdNguoiDangNhap, apiNguoiDungThamGiaNhoms, null);
                    foreach (var item in apiNguoiDungThamGiaNhoms)
                    {
                        var nguoidungThamGiaNhoms = NDContext.NguoiDungThamGiaNhoms.All("NguoiDungId=@0 and NhomLamViecId=@1", null, 0, item.NguoiDungId, item.NhomLamViecId);
                        if (nguoidungThamGiaNhoms.Count() > 0)
                            foreach (var nguoidungThamGiaNhom in nguoidungThamGiaNhoms)
                            {
                                nguoidungThamGiaNhom.Delete();
                            }
                    }
                    Log.InfoFormat("Hiệu chỉnh người dùng tham gia nhóm làm việc - Loại: " + loai);
                }

            }
            catch (BusinessLayerException ex)
            {
                Log.ErrorFormat($"Lỗi hiệu chỉnh người dùng tham gia nhóm làm việc - Loại: {loai} - Ex: {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Lỗi hiệu chỉnh người dùng tham gia nhóm làm việc - Loại: {loai} - Ex: {ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the NguoiDung rows whose Id is among the NguoiDungIds linked to NhomLamViec id.
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungByGroupId")]
        [AllowAnonymous]
        public IEnumerable<NguoiDung> GetDSNguoiDungByGroupId(int? id)
        {
            try
            {
                var arr = NDContext.NguoiDungThamGiaNhoms.All("NhomLamViecId = " + id, null, 0).ToList();
                string returnStr = string.Empty;

                returnStr = arr.CommaSeparate(t => t.NguoiDungId);

                // An empty Id list becomes the always-false 1=0, so a group with no members
                // returns no rows rather than producing an empty IN ().
                var data = NDContext.NguoiDungs.All(returnStr == "" ? "1=0" : "Id in (" + returnStr + ")");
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
        /// Returns users with a NhanVien row in PhongBan id whose KhongChoDangNhap is not set,
        /// highest ThuTu first.
        /// </summary>
        [Route("api/v1/NguoiDungs/GetDSNguoiDungByPhongBanId")]
        [AllowAnonymous]
        public IEnumerable<NguoiDung> GetDSNguoiDungByPhongBanId(int? id)
        {
            try
            {
                // ISNULL treats a null KhongChoDangNhap as 0, so users with no value are included.
                var sqlString = @"SELECT nd.*, 
                       pb.Ten as TenPhongBan,
                       pb.Id as PhongBanId

                FROM NhanVien nv
                JOIN NguoiDung nd ON nv.NguoiDungId = nd.Id
	            JOIN PhongBan pb ON pb.Id = PhongBanId
                WHERE nv.PhongBanId = @0
                  AND ISNULL(nd.KhongChoDangNhap, 0) = 0
                ORDER BY nv.ThuTu DESC";

                var arr = NDContext.Query(sqlString, id);
                // The JSON round trip turns the dynamic rows into NguoiDung objects. Json.NET by
                // default ignores columns with no matching property, so TenPhongBan and PhongBanId
                // survive only if NguoiDung declares them.
                var data = JsonConvert.DeserializeObject<List<NguoiDung>>(JsonConvert.SerializeObject(arr));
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

        ///API tim kiếm người dùng theo email
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/NguoiDungs/GetDSNguoiDungTheoEmail")]
        public List<ApiNguoiDung> GetDSNguoiDungTheoEmail(string expand = "")
        {
            try
            {
                var returnData = new List<ApiNguoiDung>();
                // expand is the search text here. A non-empty value returns up to 20 users whose
                // Email contains it, and an empty one returns every user. Example: 'abc' becomes
                // the LIKE pattern '%abc%', and a % or _ typed by the caller acts as a LIKE
                // wildcard.
                if (!String.IsNullOrEmpty(expand))
                {
                    string sql = "select top 20 * from NguoiDung";
                    string filter = "Email like @0";
                    var dataSelect = NDContext.NguoiDungs.Query(sql + " Where " + filter, "%" + expand + "%");
                    // With no match the method returns the empty list created above, not null.
                    if (dataSelect.Count() > 0)
                        returnData = Mapper.Map<List<NguoiDung>, List<ApiNguoiDung>>(dataSelect.ToList());
                }
                else
                {
                    var dataSelect = NDContext.NguoiDungs.All();
                    if (dataSelect.Count() > 0)
                        returnData = Mapper.Map<List<NguoiDung>, List<ApiNguoiDung>>(dataSelect.ToList());
                }
                return returnData;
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

        [AllowAnonymous]
        [Route("api/v1/NguoiDungs/GetGroupId")]
        public int? GetGroupId()
        {
            try
            {
                // Reads the NguoiDungThamGiaNhom row of the current user through Single on
                // NguoiDungId and returns its NhomLamViecId.
                var group = NDContext.NguoiDungThamGiaNhoms.Single("NguoiDungId = " + IdNguoiDangNhap);
                return group.NhomLamViecId;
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
        /// Route onto RegisCertificate; Put calls the same private method after a SoCCCD change.
        /// </summary>
        [HttpPost]
        [Route("api/CreateCertificate")]
        public async Task<Dictionary<string, dynamic>> CreateCertificate(RequestSend data)
        {
            return await RegisCertificate(data);
        }

        /// <summary>
        /// Registers an internal certificate for user data.ndId with the external service and
        /// records the outcome in that user's IsRegisSinged, IsRegisSignRep and NgayDangKyNoiBo
        /// columns. Outcomes are reported through the error_code and message keys instead of by
        /// throwing; only a bad allowSigned value throws.
        /// </summary>
        private async Task<Dictionary<string, dynamic>> RegisCertificate(RequestSend data)
        {
            Dictionary<string,dynamic> result = new Dictionary<string, dynamic>();
            if (bool.Parse(allowSigned))
            {
                try
                {
                    // Only administrators may register; others get code 500 with no call and no
                    // update.
                    bool isAdmin = NguoiDungHienTaiIsAdministrator;
                    if (isAdmin)
                    {
                        var nguoidungduoccapquyen = NDContext.NguoiDungs.Single(data.ndId);
                        if (nguoidungduoccapquyen != null)
                        {
                            // Users flagged IsSignedPublic are refused with 500, and their flags
                            // stay unchanged.
                            if (nguoidungduoccapquyen.IsSignedPublic != null && nguoidungduoccapquyen.IsSignedPublic.Value)
                            {
                                result["error_code"] = 500;
                                result["message"] = "Tài khoản đã có chứng thư public không cần đăng ký chứng thư nội bộ";
                            }
                            else
                            {
                                HttpClient _httpClient = new HttpClient();
                                _httpClient.BaseAddress = new Uri(PscOnlineESignBaseUrl);
                                // The service gets the PscOnlineESignApiKey value as code, the
                                // common name, the lower-cased certName and the configured subject
                                // fields. ToLower runs inside the try, so a null certName lands in
                                // the catch, which reports 500 and clears the flags.
                                string queryreset = "?code=" + PscOnlineESignApiKey +
                                    "&subjectCommonName=" + data.subjectCommonName +
                                    "&certName=" + data.certName.ToLower() +
                                    "&subjectCountry=" + subjectCountry +
                                    "&subjectState=" + subjectState +
                                    "&subjectLocality=" + subjectLocality +
                                    "&subjectOrganizationalUnit=" + subjectOrganizationalUnit;
                                HttpResponseMessage response = _httpClient.PostAsync("api/CreateCertificate" + queryreset, null).Result;
                                // A non-success status reports 400 with the service's response
                                // body and clears IsRegisSinged and IsRegisSignRep for the user.
                                if (!response.IsSuccessStatusCode)
                                {
                                    result["error_code"] = 400;
                                    result["message"] = await response.Content.ReadAsStringAsync();
                                    NDContext.Execute("update NguoiDung set IsRegisSinged=0,IsRegisSignRep=0 where Id=@0", data.ndId);
                                }
                                else
                                {
                                    // Success reports 200 with the body, sets IsRegisSinged to 1,
                                    // clears IsRegisSignRep and stamps NgayDangKyNoiBo with the
                                    // server's local time.
                                    result["error_code"] = 200;
                                    result["message"] = await response.Content.ReadAsStringAsync();
                                    NDContext.Execute("update NguoiDung set IsRegisSinged=1,IsRegisSignRep=0,NgayDangKyNoiBo=@0 where Id=@1", DateTime.Now, data.ndId);
                                }
                            }

                        }
                        else
                        {
                            result["error_code"] = 500;
                            result["message"] = "Tài khoản được cấp phép không đúng";
                        }
                    }
                    else
                    {
                        result["error_code"] = 500;
                        result["message"] = "Tài khoản không được phép sử dụng tính năng này";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed connection or an unparsable base URL,
                    // reports 500 with its message and clears both flags.
                    result["error_code"] = 500;
                    result["message"] = ex.Message;
                    NDContext.Execute("update NguoiDung set IsRegisSinged=0,IsRegisSignRep=0 where Id=@0", data.ndId);
                }
            }
            else
            {
                // With allowSigned false, nothing is called and nothing is updated.
                result["error_code"] = 500;
                result["message"] = "tính năng cần được cài đặt, trước khi sử dụng";
            }
            return result;
        }
    }
}
