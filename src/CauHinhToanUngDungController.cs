/*
 * Exposes Web API endpoints that set up the whole application's organisation data. Post imports
 * departments, positions, users, employee rows and group memberships from the first worksheet of
 * an Excel file, in three passes, so that names created early can be looked up later. UploadFiles
 * stores an upload under the web root. A set of endpoints lists, adds, edits and deletes
 * ConfigRouteLink rows. ImportNguoiDungTuHRM copies positions, a department subtree and active
 * staff from the HRM context into the ND context. Both import paths use the static PwDefault as
 * the starting password for new users.
 */
using Bytescout.Spreadsheet;
using QUADARIO.Base.Rest.v1;
using PSC.UseFul;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Every action needs an authenticated caller except GetConfigLink and GetDSTuHRM, which opt
    /// out with AllowAnonymous.
    /// </summary>
    [Authorize]
    public class CauHinhToanUngDungController : BaseApiController
    {
        /// <summary>
        /// Read once from app settings when the type initialises, and null if the key is absent.
        /// Post passes it to the NguoiDung constructor for each new user. The HRM import assigns it
        /// to MatKhau only when it creates a user, so existing users keep their passwords on a
        /// re-import.
        /// </summary>
        private static string PwDefault = ConfigurationSettings.AppSettings["PwDefault"];         
        /// <summary>
        /// Runs in three passes over the rows of the sheet: departments by name, then positions by
        /// name, then users with their employee rows and groups. Each pass first looks for an
        /// existing record, so running the same file again inserts no duplicate departments or
        /// positions and leaves existing users untouched. The user pass depends on the first two,
        /// because it looks up departments and positions by the exact names they were inserted
        /// under.
        /// </summary>
        [HttpPost]
        public void Post([FromBody] string pathExcel)
        {
            // Turns the virtual path from the body into a physical path, so the existence check
            // and the read below work on the server's file system.
            pathExcel = System.Web.HttpContext.Current.Server.MapPath(pathExcel);
            // Used as PhongBanParentId of every department this method creates, as DonViId of new
            // users and as ThuocDonViId of their employee rows.
            int DonViPhanMem = 3707;
            if (!System.IO.File.Exists(pathExcel)) throw new System.IO.FileNotFoundException("Không tìm thấy file excel");
            // Rows that have no value in column 1, 2 or 6 never reach this table, because
            // ReadExcelFile drops them.
            DataTable dt = ReadExcelFile("sheet1", pathExcel);
            List<ApiPhongBan> phongbansApi = new List<ApiPhongBan>();
            List<string> chucvusApi = new List<string>();
            List<NguoiDungTam> nguoiDungTams = new List<NguoiDungTam>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Columns are read by position: 0 email, 1 given name, 2 family name, 3 phone, 4
                // academic title, 5 position, 6 department. Only the phone and title columns are
                // checked for DBNull and become empty strings; the others are cast straight to
                // string.
                string email = (string)dt.Rows[i][0];
                string ten = (string)dt.Rows[i][1];
                string ho = (string)dt.Rows[i][2];
                string dienthoai = dt.Rows[i][3] == DBNull.Value ? "" : (string)dt.Rows[i][3];
                string hochamhocvi = dt.Rows[i][4] == DBNull.Value ? "" : (string)dt.Rows[i][4];
                string chucvu = (string)dt.Rows[i][5];
                string tenphongban = (string)dt.Rows[i][6];

                NguoiDungTam nguoiDungTam = new NguoiDungTam
                {
                    Email = email,
                    Ten = ten,
                    Ho = ho,
                    SoDT = dienthoai,
                    HocHamHocVi = hochamhocvi,
                    ChucVu = chucvu,
                    PhongBan = new PhongBan
                    {
                        Ten = tenphongban,
                    }
                };
                // The row is kept whole, including the raw position text with any semicolons, for
                // the third pass that creates the user.
                nguoiDungTams.Add(nguoiDungTam);
                // The position cell may list several positions. "; " is first normalised to ";"
                // and then split, so "Trưởng phòng; Giảng viên" gives two names. A trailing ";"
                // yields an empty piece, which the insert loop skips.
                if (dt.Rows[i][5].ToString().Contains(";"))
                {
                    string[] tens = dt.Rows[i][5].ToString().Replace("; ", ";").Split(';');
                    foreach (var item in tens)
                    {
                        chucvusApi.Add(item);
                    }
                }
                else
                {
                    chucvusApi.Add(chucvu);
                }
                ApiPhongBan phongbansapi = new ApiPhongBan
                {
                    Ten = tenphongban
                };
                phongbansApi.Add(phongbansapi);
            }
            // Keeps the first entry for each exact, case-sensitive name. "Khoa A" and "Khoa A "
            // therefore stay separate and would become two departments.
            phongbansApi = phongbansApi.DistinctBy(p => p.Ten).ToList();
            foreach (ApiPhongBan apiPhongBan in phongbansApi)
            {
                PhongBan phongBan = new PhongBan();
                // A department is created only when no row has this exact name. New ones hang
                // under DonViPhanMem with Loai "phongban"; an existing row with the same name is
                // reused as is, whatever its parent.
                PhongBan phongBan1 = NDContext.PhongBans.All(where: "Ten = @0", args: apiPhongBan.Ten).FirstOrDefault();
                if (phongBan1 == null)
                {
                    phongBan.Ten = apiPhongBan.Ten;
                    phongBan.PhongBanParentId = DonViPhanMem;
                    phongBan.Loai = "phongban";
                    phongBan.Insert();
                }
            }
            // Exact string de-duplication, done after all rows are split. A name such as "A " left
            // by "A ; B" (only "; " is normalised) stays distinct from "A".
            chucvusApi = chucvusApi.Distinct().ToList();
            foreach (string tenchucvu in chucvusApi)
            {
                ChucVu chucVu = new ChucVu();
                // Skips the empty names produced by a trailing or doubled semicolon; each
                // remaining name is inserted only if no position has it yet.
                if (!string.IsNullOrEmpty(tenchucvu))
                {
                    ChucVu chuc = NDContext.ChucVus.All(where: "Ten = @0", args: tenchucvu).FirstOrDefault();
                    if (chuc == null)
                    {
                        chucVu.Ten = tenchucvu;
                        chucVu.Insert();
                    }
                }
            }
            // Creates a user only when none is found. An existing user gets no update, no employee
            // row and no group change from this import.
            foreach (NguoiDungTam tam in nguoiDungTams)
            {
                // Built before the existence check but inserted only in the not-found branch
                // below.
                NguoiDung nguoiDung = new NguoiDung(tam.Email, tam.Ten, tam.Ho, tam.SoDT, tam.HocHamHocVi, PwDefault);
                NguoiDung nguoiDung1 = new NguoiDung();
                // With an email, the match is on email alone. Without one, the match is on a login
                // name made from the initials of the family name, a space and the given name,
                // passed through AsNonUnicode. For example, Ho "Nguyen Van" and Ten "An" give Hos
                // ["Nguyen", "Van"], initials "NV" and the candidate "NV An". Ho must not contain
                // consecutive inner spaces, because an empty piece makes Substring(0, 1) throw.
                if (!string.IsNullOrEmpty(tam.Email)) nguoiDung1 = NDContext.NguoiDungs.All(where: "Email = @0", args: tam.Email).FirstOrDefault();
                else
                {
                    string[] Hos = tam.Ho.Trim().Split(' ');
                    string HoVietTat = string.Join("", Hos.Select(s => s.Substring(0, 1)));
                    string chuoimoi = (HoVietTat + " " + tam.Ten).AsNonUnicode();
                    nguoiDung1 = NDContext.NguoiDungs.All(where: "TenDangNhap = @0", args: chuoimoi).FirstOrDefault();
                }
                if (nguoiDung1 == null)
                {
                    nguoiDung.DonViId = DonViPhanMem;
                    // The id returned by Insert is kept because the employee rows and group
                    // memberships below reference it.
                    nguoiDung.Id = nguoiDung.Insert();
                    NhanVien nv = new NhanVien();
                    // The department was inserted in the first pass under this same name. If the
                    // lookup still returns null, the employee row is saved without a department.
                    PhongBan pb = NDContext.PhongBans.Single(where: "Ten = @0", args: tam.PhongBan.Ten);
                    if (pb != null) nv.PhongBanId = pb.Id;
                    // A case-insensitive substring test on the full position text. A cell such as
                    // "Giảng viên; Trưởng khoa" marks the person as the department representative.
                    // The same test decides the extra group further down.
                    if (tam.ChucVu.ToLower().Contains("trưởng phòng") || tam.ChucVu.ToLower().Contains("trưởng khoa"))
                    {
                        nv.NguoiDaiDienPB = true;
                    }
                    // A non-empty position cell gives one Insert per position name that exists.
                    // The empty case gives a single employee row with no position.
                    if (!string.IsNullOrEmpty(tam.ChucVu))
                    {
                        if (tam.ChucVu.Contains(";"))
                        {
                            // The same NhanVien object is filled and passed to Insert once for
                            // each matching name, so the department and the representative flag
                            // are carried into every call. Names that match no position are
                            // skipped, and if none match, nothing is inserted.
                            string[] tenchucvu = tam.ChucVu.Replace("; ", ";").Split(';');
                            foreach (string chucvu in tenchucvu)
                            {
                                ChucVu chuc = NDContext.ChucVus.Single(where: "Ten = @0", args: chucvu);
                                if (chuc != null)
                                {
                                    nv.ChucVuId = chuc.Id;
                                    nv.ChucVuText = chuc.Ten;
                                    nv.ThuocDonViId = DonViPhanMem;
                                    nv.NguoiDungId = nguoiDung.Id;
                                    nv.Id = nv.Insert();
                                }
                            }
                        }
                        else
                        {
                            // A single position is looked up by its exact full text. If it is not
                            // found, no employee row is written for this user.
                            ChucVu chuc = NDContext.ChucVus.Single(where: "Ten = @0", args: tam.ChucVu);
                            if (chuc != null)
                            {
                                nv.ChucVuId = chuc.Id;
                                nv.ChucVuText = chuc.Ten;
                                nv.ThuocDonViId = DonViPhanMem;
                                nv.NguoiDungId = nguoiDung.Id;
                                nv.Id = nv.Insert();
                            }
                        }
                    }
                    else
                    {
                        nv.ThuocDonViId = DonViPhanMem;
                        nv.NguoiDungId = nguoiDung.Id;
                        nv.Id = nv.Insert();
                    }
                    NguoiDungThuocNhomQuyen ct = NDContext.NguoiDungThuocNhomQuyens.Single(where: "NguoiDungId = @0", args: nguoiDung.Id);
                    if (ct == null)
                    {
                        NguoiDungThuocNhomQuyen ngduoc = new NguoiDungThuocNhomQuyen();
                        ngduoc.NguoiDungId = nguoiDung.Id;
                        //Nhóm Quản trị đơn vị phần mềm
                        ngduoc.NhomQuyenId = 52;
                        ngduoc.Insert();
                        //Nhóm Thụ lý có nhiều người ủy quyền
                        ngduoc = new NguoiDungThuocNhomQuyen();
                        ngduoc.NguoiDungId = nguoiDung.Id;
                        ngduoc.NhomQuyenId = 80;
                        ngduoc.Insert();
                        //Nhóm Trưởng phòng
                        if (tam.ChucVu.ToLower().Contains("trưởng phòng") || tam.ChucVu.ToLower().Contains("trưởng khoa"))
                        {
                            ngduoc = new NguoiDungThuocNhomQuyen();
                            ngduoc.NguoiDungId = nguoiDung.Id;
                            ngduoc.NhomQuyenId = 58;
                            ngduoc.Insert();
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Loads the workbook and reads its first worksheet. Row 0 supplies the column names and
        /// rows 1 through UsedRangeRowMax supply the data, over columns 0 through
        /// LastFormatedColumn. A row is kept only if it has some non-empty cell and values in
        /// columns 1, 2 and 6, which are the given name, family name and department that Post
        /// reads. The result is a DataTable of string columns that Post indexes by position.
        /// </summary>
        private DataTable ReadExcelFile(string sheetName = "sheet1", string path = "")
        {
            DataTable dtResult = new DataTable();
            Spreadsheet spreadsheet = new Spreadsheet();
            spreadsheet.LoadFromFile(path);
            var worksheet = spreadsheet.Workbook.Worksheets[0];

            // Header text becomes the column name. Two identical header cells make Columns.Add
            // throw a DuplicateNameException and stop the import.
            for (int j = 0; j <= worksheet.Columns.LastFormatedColumn; j++)
            {
                var cell = worksheet.Cell(0, j);
                dtResult.Columns.Add(cell.ValueAsString);
            }
            // Starts at 1 so that the header row is not read as data.
            int beginCell = 1;
            for (int i = beginCell; i <= worksheet.UsedRangeRowMax; i++)
            {
                DataRow NewRow = dtResult.NewRow();
                // Fully blank rows are skipped before any cell is read.
                if (worksheet.Rows[i].IsNotEmptyCells)
                {
                    bool Check = true;
                    for (int j = 0; j <= worksheet.Columns.LastFormatedColumn; j++)
                    {
                        var cell = worksheet.Cell(i, j);
                        // Stops reading the row at the first missing required cell and marks it to
                        // be dropped. For example, a row with no department in column 6 never
                        // reaches Post.
                        if (j == 1 || j == 2 || j == 6)
                        {
                            if (cell.Value == null)
                            {
                                Check = false;
                                break;
                            }
                        }
                        // Text is preferred. If reading as a string throws, the numeric value is
                        // stored instead, and the string-typed column converts it to text.
                        try
                        {
                            NewRow[j] = cell.ValueAsString;
                        }
                        catch (Exception)
                        {
                            NewRow[j] = cell.ValueAsDouble;
                        }

                    }
                    if (Check)
                        dtResult.Rows.Add(NewRow);
                }

            }
            // Closes the workbook once the table is filled; the returned DataTable no longer
            // depends on it.
            spreadsheet.Close();
            return dtResult;
        }

        /// <summary>
        /// Saves the first file of the multipart request under a folder given relative to the
        /// application root, creating the folder if needed. The reply is the relative path of the
        /// stored file. A request with no file throws at the Files[0] index, and file types that
        /// FileHelper treats as server files are refused before anything is written.
        /// </summary>
        [HttpPost]
        [Route("api/v1/CauHinhToanUngDungController/UploadFiles")]
        public string UploadFiles(string path)
        {
            var file = HttpContext.Current.Request.Files[0];
            if (FileHelper.IsServerFile(file.FileName))
                throw new ArgumentException("Không được tải lên loại tệp này", "file");
            // GetFullPath collapses ".." segments. A path that climbs above the root therefore
            // resolves outside it, and IsInsideFolder turns it away before any folder is created.
            var rootPath = System.IO.Path.GetFullPath(HttpContext.Current.Server.MapPath("~"));
            var realPath = System.IO.Path.GetFullPath(rootPath + path);
            if (!IsInsideFolder(rootPath, realPath))
            {
                throw new ArgumentException("Đường dẫn không hợp lệ", "path");
            }
            if (!System.IO.Directory.Exists(realPath))
            {
                System.IO.Directory.CreateDirectory(realPath);
            }
            // The current tick count is added after the base name, so "ds.xlsx" is stored as "ds"
            // plus the tick digits plus ".xlsx". Uploads of the same file name therefore get
            // different stored names.
            var filename = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
            filename += DateTime.Now.Ticks.ToString();
            var filePath = realPath + "/" + filename + System.IO.Path.GetExtension(file.FileName);
            file.SaveAs(filePath);
            // Built from the caller's path rather than the physical one, so the reply is relative
            // to the application root.
            return path + "/" + filename + System.IO.Path.GetExtension(file.FileName);
        }

        /// <summary>
        /// Returns true when fullPath is the base folder itself or lies under it, comparing
        /// case-insensitively after trailing separators are trimmed. The separator is appended
        /// before StartsWith, so with base "C:\site" a path "C:\site2\x" is rejected even though
        /// its text begins with "C:\site".
        /// </summary>
        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            char sep = System.IO.Path.DirectorySeparatorChar;
            string baseTrimmed = basePath.TrimEnd(sep, System.IO.Path.AltDirectorySeparatorChar);
            string fullTrimmed = fullPath.TrimEnd(sep, System.IO.Path.AltDirectorySeparatorChar);
            return string.Equals(fullTrimmed, baseTrimmed, StringComparison.OrdinalIgnoreCase)
                || fullTrimmed.StartsWith(baseTrimmed + sep, StringComparison.OrdinalIgnoreCase);
        }

        #region Mapping
        [HttpGet]
        [Route("api/v1/CauHinhToanUngDung/GetConfigRouteLink")]
        public IEnumerable<ApiConfigRouteLink> GetConfigRouteLink()
        {
            // Returns every ConfigRouteLink row, mapped by AutoMapper to the API type with no
            // filtering.
            var linkConfig = NDContext.ConfigRouteLinks.All();
            return AutoMapper.Mapper.Map<IEnumerable<ConfigRouteLink>, IEnumerable<QUADARIO.Security.Rest.v1.ApiConfigRouteLink>>(linkConfig);
        }
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/CauHinhToanUngDung/GetConfigLink")]
        public Dictionary<string, object> GetConfigLink()
        {
            // The result always has these six keys. A key whose AppName has no row holds null, and
            // if several rows share an AppName, the first one returned is used.
            var linkConfig = NDContext.ConfigRouteLinks.All();
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["TTHCApp"] = linkConfig.Where(x => x.AppName == "TTHCApp").FirstOrDefault();
            result["NDApp"] = linkConfig.Where(x => x.AppName == "NDApp").FirstOrDefault();
            result["MotCuaApp"] = linkConfig.Where(x => x.AppName == "MotCuaApp").FirstOrDefault();
            result["KhachHangApp"] = linkConfig.Where(x => x.AppName == "KhachHangApp").FirstOrDefault();
            result["DVCTT"] = linkConfig.Where(x => x.AppName == "DVCTT").FirstOrDefault();
            result["KetQua"] = linkConfig.Where(x => x.AppName == "KetQua").FirstOrDefault();
            return result;
        }
        [HttpPost]
        [Route("api/v1/CauHinhToanUngDung/AddConfigRouteLink")]
        public ApiConfigRouteLink AddConfigRouteLink([FromBody] ApiConfigRouteLink apiConfig)
        {
            try
            {
                // A blank or whitespace-only AppName is refused with a BusinessLayerException
                // carrying 500.
                if (string.IsNullOrWhiteSpace(apiConfig.AppName)) throw new BusinessLayerException(500, "Vui lòng nhập tên");
                var config = AutoMapper.Mapper.Map<QUADARIO.Security.Rest.v1.ApiConfigRouteLink, ConfigRouteLink>(apiConfig);
                // The mapped entity is inserted, but the method returns the request object as it
                // was received.
                config.Insert();
                return apiConfig;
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
        [HttpPut]
        [Route("api/v1/CauHinhToanUngDung/EditConfigRouteLink")]
        public ApiConfigRouteLink EditConfigRouteLink([FromBody] ApiConfigRouteLink apiConfig)
        {
            try
            {
                // Same AppName check as the add endpoint. Which row Update changes depends on the
                // key values mapped over from the request.
                if (string.IsNullOrWhiteSpace(apiConfig.AppName)) throw new BusinessLayerException(500, "Vui lòng nhập tên");
                var config = AutoMapper.Mapper.Map<QUADARIO.Security.Rest.v1.ApiConfigRouteLink, ConfigRouteLink>(apiConfig);
                config.Update();
                return apiConfig;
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
        [HttpDelete]
        [Route("api/v1/CauHinhToanUngDung/DeleteConfigRouteLink")]
        public void DeleteConfigRouteLink(int? id)
        {
            try
            {
                // Loads the row by the given id and deletes it.
                var searchConfig = NDContext.ConfigRouteLinks.Single(id);
                searchConfig.Delete();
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
        #endregion Mapping
        [HttpGet]
        [AllowAnonymous]
        [Route("api/v1/CauHinhToanUngDung/GetDSTuHRM")]
        public IEnumerable<DropdownDataSelect> GetDSTuHRM(string keyword = "")
        {
            try
            {
                // Delegates to NguoiDung.LayDanhSachPhongBan. The keyword defaults to an empty
                // string when the query string omits it.
                return NguoiDung.LayDanhSachPhongBan(keyword);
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
        //api nhập người dùng từ HRM

        [HttpGet]
        [Route("api/v1/CauHinhToanUngDung/ImportNguoiDungTuHRM")]
        public void ImportNguoiDungTuHRM(Guid? idDonVi, int? nhomQuyenMacDinh = null)
        {
            try
            {
                // Runs in three stages: HRM positions, then the department subtree of idDonVi, and
                // for each department, its active staff as users and employee rows. Each record is
                // written in its own short NDUnitOfWork that is completed immediately. The outer
                // unit is completed only at the end, after all of them. Every ND record is matched
                // to its HRM source through an HRMOid-style key, which makes a rerun update rows
                // instead of duplicating them.
                using (NDUnitOfWork unitOfWork = new NDUnitOfWork())
                {
                    //Thêm mới hoặc Chỉnh sửa các thuộc tính tương ứng của bảng chức vụ
                    IEnumerable<HRM.Domain.ChucVu> chucvus = HRM.Domain.HRMContext.ChucVus.All();
                    // Upserts positions keyed on HRMOid: missing ones are inserted with the HRM
                    // name, and existing ones take the current HRM name. All positions are written
                    // before any employee row is built, because employee rows resolve their
                    // position through this HRMOid.
                    foreach (HRM.Domain.ChucVu chucvu in chucvus)
                    {
                        using (NDUnitOfWork tempUnitOfWork = new NDUnitOfWork())
                        {
                            ChucVu exit = NDContext.ChucVus.All(where: "HRMOid='" + chucvu.Oid.ToString() + "'").FirstOrDefault();
                            if (exit == null)
                            {
                                ChucVu chuc = new ChucVu();
                                chuc.Ten = chucvu.TenChucVu;
                                chuc.HRMOid = chucvu.Oid;
                                tempUnitOfWork.Insert<ChucVu>(chuc);
                            }
                            else
                            {
                                ChucVu exitchuc = NDContext.ChucVus.All(where: "HRMOid='" + chucvu.Oid.ToString() + "'").FirstOrDefault();
                                exitchuc.Ten = chucvu.TenChucVu;
                                exitchuc.HRMOid = chucvu.Oid;
                                tempUnitOfWork.Update<ChucVu>(exitchuc);
                            }
                            tempUnitOfWork.Complete();
                        }
                    }
                    //Thêm mới hoặc Chỉnh sửa các thuộc tính tương ứng của bảng phòng ban
                    HRM.Domain.TreeNode<HRM.Domain.BoPhan> treeNode = HRM.Domain.TTHCCache.PhanMemTree(idDonVi);
                    // Narrows the tree to the node for idDonVi. If it is absent, the request fails
                    // with a BusinessLayerException before any department or staff is touched.
                    HRM.Domain.TreeNode<HRM.Domain.BoPhan> treeNodeResult = treeNode.FindNode(t => t.Data.Oid == idDonVi);
                    if(treeNodeResult==null)
                        throw new BusinessLayerException(500, "Không tìm thấy đơn vị này");
                    List<HRM.Domain.TreeNode<HRM.Domain.BoPhan>> flatTree = treeNodeResult.ToList();
                    foreach (HRM.Domain.TreeNode<HRM.Domain.BoPhan> item in flatTree)
                    {
                        using (NDUnitOfWork unitOfWorkPhongBan = new NDUnitOfWork())
                        {
                            // The HRMOid count decides between insert and update. The unit node is
                            // stored with Loai "donvi" and no parent. Every other node becomes
                            // "phongban" under the ND department whose HRMOid equals its
                            // BoPhanCha.
                            int check = NDContext.PhongBans.Count("HRMOid='" + item.Data.Oid.ToString() + "'");
                            if (check == 0)
                            {
                                HRM.Domain.BoPhan bophan = HRM.Domain.HRMContext.BoPhans.Single("Oid='" + item.Data.Oid.ToString() + "'");
                                if (item.Data.Oid == idDonVi)
                                {
                                    
                                    PhongBan phong = new PhongBan
                                    {
                                        Ten = bophan.TenBoPhan,
                                        MaPhongBan = bophan.MaQuanLy,
                                        HRMOid = bophan.Oid,
                                        HRMChaOid = bophan.BoPhanCha,
                                        PhongBanParentId = null,
                                        Loai = "donvi"
                                    };
                                    unitOfWorkPhongBan.Insert<PhongBan>(phong);
                                }
                                else
                                {
                                    // First throws if no ND department has the parent's HRMOid
                                    // yet, so a parent must appear earlier in flatTree or already
                                    // exist from a previous run.
                                    PhongBan phongBanCha = NDContext.PhongBans.All(where: "HRMOid='" + bophan.BoPhanCha + "'").First();
                                    PhongBan phong = new PhongBan
                                    {
                                        Ten = bophan.TenBoPhan,
                                        MaPhongBan = bophan.MaQuanLy,
                                        HRMOid = bophan.Oid,
                                        HRMChaOid = bophan.BoPhanCha,
                                        PhongBanParentId = phongBanCha == null ? (int?)null : phongBanCha.Id,
                                        Loai = "phongban"
                                    };
                                    unitOfWorkPhongBan.Insert<PhongBan>(phong);
                                }
                            }
                            else
                            {
                                PhongBan phong = NDContext.PhongBans.All(where: "HRMOid='" + item.Data.Oid.ToString() + "'").FirstOrDefault();
                                HRM.Domain.BoPhan bophan = HRM.Domain.HRMContext.BoPhans.Single("Oid='" + item.Data.Oid.ToString() + "'");
                                if (item.Data.Oid == idDonVi)
                                {
                                    phong.Ten = bophan.TenBoPhan;
                                    phong.MaPhongBan = bophan.MaQuanLy;
                                    phong.HRMOid = bophan.Oid;
                                    phong.HRMChaOid = bophan.BoPhanCha;
                                    phong.PhongBanParentId = null;
                                    phong.Loai = "donvi";
                                    unitOfWorkPhongBan.Update<PhongBan>(phong);

                                }
                                else
                                {
                                    PhongBan phongBanCha = NDContext.PhongBans.All(where: "HRMOid='" + bophan.BoPhanCha + "'").  First();
                                    phong.Ten = bophan.TenBoPhan;
                                    phong.MaPhongBan = bophan.MaQuanLy;
                                    phong.HRMOid = bophan.Oid;
                                    phong.HRMChaOid = bophan.BoPhanCha;
                                    phong.PhongBanParentId = phongBanCha == null ? (int?)null : phongBanCha.Id;
                                    phong.Loai = "phongban";
                                    unitOfWorkPhongBan.Update<PhongBan>(phong);
                                }

                            }
                            // The department is committed before its staff are processed, because
                            // the employee rows below look this department up by HRMOid.
                            unitOfWorkPhongBan.Complete();
                            // Loaded with First, so the unit's own department must already exist
                            // here; otherwise the import stops. Its Id becomes DonViId of users
                            // and ThuocDonViId of employee rows.
                            PhongBan donvi = NDContext.PhongBans.All(where: "HRMOid='" + idDonVi.ToString() + "'").First();
                            //Thêm mới hoặc Chỉnh sửa các thuộc tính tương ứng của bảng Người dùng
                            string query = "select nv.* from NhanVien nv join TinhTrang tt on nv.TinhTrang=tt.Oid where BoPhan=@0 and ISNULL(tt.DaNghiViec,0)<>1";
                            // The inner join drops HRM employees with no matching TinhTrang row.
                            // ISNULL treats a missing DaNghiViec as 0, so only rows explicitly
                            // flagged 1 are excluded as having left.
                            List<HRM.Domain.NhanVien> nhanViens = HRM.Domain.HRMContext.NhanViens.Query(query, item.Data.Oid).ToList();
                            int f = 0;
                            if (nhanViens.Count() != 0)
                            {
                                foreach (HRM.Domain.NhanVien nhanVien1 in nhanViens)
                                {
                                    f++;
                                    if (f == 276)
                                    {
                                        // The HoSo is fetched by the employee's own Oid and only
                                        // when GCRecord is null. The user created from it
                                        // therefore carries HRMOid equal to nhanVien1.Oid, which
                                        // is the key the employee-row step uses to find the user
                                        // again.
                                        IEnumerable<HRM.Domain.HoSo> danhSachHoSoImport = HRM.Domain.HRMContext.HoSos.All(where: "GCRecord is null" + " AND Oid= '" + nhanVien1.Oid.ToString() + "'");
                                        if (danhSachHoSoImport != null && danhSachHoSoImport.Count() > 0)
                                        {
                                            foreach (HRM.Domain.HoSo hoSoResult in danhSachHoSoImport)
                                            {
                                                using (NDUnitOfWork unit = new NDUnitOfWork())
                                                {

                                                    // Decides between creating and refreshing the user,
                                                    // keyed on the HoSo Oid.
                                                    int check1 = NDContext.NguoiDungs.Count("HRMOid= '" + hoSoResult.Oid.ToString() + "'");
                                                    if (check1 == 0)

                                                    {
                                                        // TenDayDu adds a space between the names only when
                                                        // Ho does not already end with one: "Nguyen Van" and
                                                        // "An" give "Nguyen Van An", and so does "Nguyen Van
                                                        // " with "An". An empty Ho makes the last-character
                                                        // index throw.
                                                        NguoiDung nguoiDung = new NguoiDung
                                                        {
                                                            HoVaTenDem = hoSoResult.Ho,
                                                            Ten = hoSoResult.Ten,
                                                            TenDayDu = hoSoResult.Ho[hoSoResult.Ho.Length - 1] == ' ' ? hoSoResult.Ho + hoSoResult.Ten : hoSoResult.Ho + " " + hoSoResult.Ten,
                                                            HRMOid = hoSoResult.Oid,
                                                            DonViId = donvi == null ? (int?)null : donvi.Id,
                                                            NgaySinh = hoSoResult.NgaySinh,
                                                            Email = hoSoResult.Email,
                                                            SoDT = hoSoResult.DienThoaiDiDong,
                                                            SoCMND = hoSoResult.CMND,
                                                            NgayCapCMND = hoSoResult.NgayCap,
                                                            KhongChoDangNhap = false,
                                                            MatKhau = PwDefault
                                                        };
                                                        // The first candidate login is the family name plus
                                                        // the given name through AsNonUnicode, in lower
                                                        // case. If it is taken, the initials of the family
                                                        // name plus the given name are tried, and then that
                                                        // form with 1, 2, and so on appended until free. For
                                                        // Ho "Tran Thi" and Ten "Binh", the tries after the
                                                        // first are "TTBinh", "TTBinh1", "TTBinh2", with
                                                        // those forms not lower-cased.
                                                        nguoiDung.TenDangNhap = hoSoResult.Ho.AsNonUnicode().ToLower() + hoSoResult.Ten.AsNonUnicode().ToLower();
                                                        int Check = NDContext.NguoiDungs.Count("TenDangNhap= @0", nguoiDung.TenDangNhap);
                                                        if (Check > 0)
                                                        {
                                                            string[] Hos = hoSoResult.Ho.Trim().Split(' ');
                                                            string HoVietTat = string.Join("", Hos.Select(s => s.Substring(0, 1)));
                                                            nguoiDung.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode();
                                                            //tên viết tắt cũng đã có người dùng thì thêm số thứ tự
                                                            for (int so = 1; NDContext.NguoiDungs.Count("TenDangNhap= @0", nguoiDung.TenDangNhap) > 0; so++)
                                                                nguoiDung.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode() + so;
                                                        }
                                                        nguoiDung.Insert();
                                                    }
                                                    else
                                                    {

                                                        // An existing user is refreshed from HRM and their
                                                        // login name is recomputed. The uniqueness checks
                                                        // exclude the user's own Id, so keeping the same
                                                        // name does not count as a clash. MatKhau is left
                                                        // untouched, and KhongChoDangNhap is set back to
                                                        // false, so a user blocked from logging in is
                                                        // re-enabled.
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + hoSoResult.Oid.ToString() + "'").FirstOrDefault();
                                                        nguoiDung2.HoVaTenDem = hoSoResult.Ho;
                                                        nguoiDung2.Ten = hoSoResult.Ten;
                                                        nguoiDung2.TenDayDu = hoSoResult.Ho[hoSoResult.Ho.Length - 1] == ' ' ? hoSoResult.Ho + hoSoResult.Ten : hoSoResult.Ho + " " + hoSoResult.Ten;
                                                        nguoiDung2.HRMOid = hoSoResult.Oid;
                                                        nguoiDung2.DonViId = donvi == null ? (int?)null : donvi.Id;
                                                        nguoiDung2.TenDangNhap = hoSoResult.Ho.AsNonUnicode().ToLower() + hoSoResult.Ten.AsNonUnicode().ToLower();
                                                        int Check = NDContext.NguoiDungs.Count("TenDangNhap= @0" + " and Id != " + nguoiDung2.Id.ToString(), nguoiDung2.TenDangNhap);
                                                        if (Check > 0)
                                                        {
                                                            string[] Hos = hoSoResult.Ho.Trim().Split(' ');
                                                            string HoVietTat = string.Join("", Hos.Select(s => s.Substring(0, 1)));
                                                            nguoiDung2.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode();
                                                            //tên viết tắt cũng đã có người dùng thì thêm số thứ tự
                                                            for (int so = 1; NDContext.NguoiDungs.Count("TenDangNhap= @0 and Id != @1", nguoiDung2.TenDangNhap, nguoiDung2.Id) > 0; so++)
                                                                nguoiDung2.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode() + so;
                                                        }
                                                        nguoiDung2.NgaySinh = hoSoResult.NgaySinh;
                                                        nguoiDung2.Email = hoSoResult.Email;
                                                        nguoiDung2.SoDT = hoSoResult.DienThoaiDiDong;
                                                        nguoiDung2.SoCMND = hoSoResult.CMND;
                                                        nguoiDung2.NgayCapCMND = hoSoResult.NgayCap;
                                                        nguoiDung2.KhongChoDangNhap = false;
                                                        nguoiDung2.Update();
                                                    }

                                                    unit.Complete();
                                                }
                                            }
                                            using (NDUnitOfWork unitOfWorkNhanVien = new NDUnitOfWork())
                                            {
                                                // Upserts the employee row keyed on HRMHoSoOid.
                                                // Without a ThongTinNhanVien record, the employee is
                                                // skipped in both branches.
                                                int checknhanvien = NDContext.NhanViens.Count("HRMHoSoOid='" + nhanVien1.Oid.ToString() + "'");
                                                if (checknhanvien == 0)
                                                {
                                                    HRM.Domain.ThongTinNhanVien thongTinNhanVien = HRM.Domain.HRMContext.ThongTinNhanViens.Single("Oid='" + nhanVien1.Oid.ToString() + "'");
                                                    if (thongTinNhanVien != null)
                                                    {
                                                        PhongBan phongBanNguoiDung = NDContext.PhongBans.All(where: "HRMOid= '" + item.Data.Oid.ToString() + "'").FirstOrDefault();
                                                        // The HRM position is matched to the ND position
                                                        // carrying that HRMOid, upserted at the start. With
                                                        // no HRM position, ChucVuId and ChucVuText stay
                                                        // null.
                                                        ChucVu chucVuNguoiDung = thongTinNhanVien.ChucVu == null ? null : NDContext.ChucVus.All(where: "HRMOid= '" + thongTinNhanVien.ChucVu.ToString() + "'").FirstOrDefault();
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                        NhanVien nVien
                                                            = new NhanVien
                                                            {
                                                                HRMHoSoOid = nhanVien1.Oid,
                                                                HRMBoPhanOid = nhanVien1.BoPhan,
                                                                HRMChucVuOid = thongTinNhanVien.ChucVu,
                                                                PhongBanId = phongBanNguoiDung == null ? (int?)null : phongBanNguoiDung.Id,
                                                                ChucVuId = chucVuNguoiDung == null ? (int?)null : chucVuNguoiDung.Id,
                                                                ChucVuText = chucVuNguoiDung == null ? null : chucVuNguoiDung.Ten,
                                                                NguoiDungId = nguoiDung2 == null ? (int?)null : nguoiDung2.Id,
                                                                ThuocDonViId = donvi == null ? (int?)null : donvi.Id
                                                            };
                                                        // Only a newly created employee row with a linked
                                                        // user gets the default group. NhomQuyenId is
                                                        // nhomQuyenMacDinh as passed, which may be null when
                                                        // the caller omits it.
                                                        unitOfWorkNhanVien.Insert<NhanVien>(nVien);
                                                        if (nguoiDung2 != null)
                                                        {
                                                            NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen
                                                            {
                                                                NguoiDungId = nguoiDung2.Id,
                                                                NhomQuyenId = nhomQuyenMacDinh
                                                            };
                                                            unitOfWorkNhanVien.Insert<NguoiDungThuocNhomQuyen>(nguoiDungThuocNhomQuyen);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The update branch rewrites the links on the
                                                    // existing row but adds no group membership. An
                                                    // employee already imported keeps whatever groups
                                                    // they had.
                                                    NhanVien nVien = NDContext.NhanViens.All(where: "HRMHoSoOid='" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                    HRM.Domain.ThongTinNhanVien thongTinNhanVien = HRM.Domain.HRMContext.ThongTinNhanViens.Single("Oid='" + nhanVien1.Oid.ToString() + "'");
                                                    if (thongTinNhanVien != null)
                                                    {
                                                        PhongBan phongBanNguoiDung = NDContext.PhongBans.All(where: "HRMOid= '" + item.Data.Oid.ToString() + "'").FirstOrDefault();
                                                        ChucVu chucVuNguoiDung = thongTinNhanVien.ChucVu == null ? null : NDContext.ChucVus.All(where: "HRMOid= '" + thongTinNhanVien.ChucVu.ToString() + "'").FirstOrDefault();
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                        nVien.HRMHoSoOid = nhanVien1.Oid;
                                                        nVien.HRMBoPhanOid = nhanVien1.BoPhan;
                                                        nVien.HRMChucVuOid = thongTinNhanVien.ChucVu;
                                                        nVien.PhongBanId = phongBanNguoiDung == null ? (int?)null : phongBanNguoiDung.Id;
                                                        nVien.ChucVuId = chucVuNguoiDung == null ? (int?)null : chucVuNguoiDung.Id;
                                                        nVien.ChucVuText = chucVuNguoiDung == null ? null : chucVuNguoiDung.Ten;
                                                        nVien.NguoiDungId = nguoiDung2 == null ? (int?)null : nguoiDung2.Id;
                                                        nVien.ThuocDonViId = donvi == null ? (int?)null : donvi.Id;
                                                        unitOfWorkNhanVien.Update<NhanVien>(nVien);
                                                    }
                                                }
                                                // Commits the employee row, and any group
                                                // membership, for this one person.
                                                unitOfWorkNhanVien.Complete();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        IEnumerable<HRM.Domain.HoSo> danhSachHoSoImport = HRM.Domain.HRMContext.HoSos.All(where: "GCRecord is null" + " AND Oid= '" + nhanVien1.Oid.ToString() + "'");
                                        if (danhSachHoSoImport != null && danhSachHoSoImport.Count() > 0)
                                        {
                                            foreach (HRM.Domain.HoSo hoSoResult in danhSachHoSoImport)
                                            {
                                                using (NDUnitOfWork unit = new NDUnitOfWork())
                                                {

                                                    // An existing user matched on HRMOid is updated;
                                                    // otherwise one is created with PwDefault as its
                                                    // password.
                                                    int check1 = NDContext.NguoiDungs.Count("HRMOid= '" + hoSoResult.Oid.ToString() + "'");
                                                    if (check1 == 0)

                                                    {
                                                        NguoiDung nguoiDung = new NguoiDung
                                                        {
                                                            HoVaTenDem = hoSoResult.Ho,
                                                            Ten = hoSoResult.Ten,
                                                            TenDayDu = hoSoResult.Ho[hoSoResult.Ho.Length - 1] == ' ' ? hoSoResult.Ho + hoSoResult.Ten : hoSoResult.Ho + " " + hoSoResult.Ten,
                                                            HRMOid = hoSoResult.Oid,
                                                            DonViId = donvi == null ? (int?)null : donvi.Id,
                                                            NgaySinh = hoSoResult.NgaySinh,
                                                            Email = hoSoResult.Email,
                                                            SoDT = hoSoResult.DienThoaiDiDong,
                                                            SoCMND = hoSoResult.CMND,
                                                            NgayCapCMND = hoSoResult.NgayCap,
                                                            KhongChoDangNhap = false,
                                                            MatKhau = PwDefault
                                                        };
                                                        // The login name is derived only from the family and
                                                        // given names from HRM; the email does not take part
                                                        // in choosing it.
                                                        nguoiDung.TenDangNhap = hoSoResult.Ho.AsNonUnicode().ToLower() + hoSoResult.Ten.AsNonUnicode().ToLower();
                                                        int Check = NDContext.NguoiDungs.Count("TenDangNhap= @0", nguoiDung.TenDangNhap);
                                                        if (Check > 0)
                                                        {
                                                            string[] Hos = hoSoResult.Ho.Trim().Split(' ');
                                                            string HoVietTat = string.Join("", Hos.Select(s => s.Substring(0, 1)));
                                                            nguoiDung.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode();
                                                            //tên viết tắt cũng đã có người dùng thì thêm số thứ tự
                                                            for (int so = 1; NDContext.NguoiDungs.Count("TenDangNhap= @0", nguoiDung.TenDangNhap) > 0; so++)
                                                                nguoiDung.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode() + so;
                                                        }
                                                        nguoiDung.Insert();
                                                    }
                                                    else
                                                    {

                                                        // FirstOrDefault here is expected to find the user,
                                                        // because the count above was non-zero for the same
                                                        // HRMOid.
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + hoSoResult.Oid.ToString() + "'").FirstOrDefault();
                                                        nguoiDung2.HoVaTenDem = hoSoResult.Ho;
                                                        nguoiDung2.Ten = hoSoResult.Ten;
                                                        nguoiDung2.TenDayDu = hoSoResult.Ho[hoSoResult.Ho.Length - 1] == ' ' ? hoSoResult.Ho + hoSoResult.Ten : hoSoResult.Ho + " " + hoSoResult.Ten;
                                                        nguoiDung2.HRMOid = hoSoResult.Oid;
                                                        nguoiDung2.DonViId = donvi == null ? (int?)null : donvi.Id;
                                                        nguoiDung2.TenDangNhap = hoSoResult.Ho.AsNonUnicode().ToLower() + hoSoResult.Ten.AsNonUnicode().ToLower();
                                                        int Check = NDContext.NguoiDungs.Count("TenDangNhap= @0" + " and Id != " + nguoiDung2.Id.ToString(), nguoiDung2.TenDangNhap);
                                                        if (Check > 0)
                                                        {
                                                            string[] Hos = hoSoResult.Ho.Trim().Split(' ');
                                                            string HoVietTat = string.Join("", Hos.Select(s => s.Substring(0, 1)));
                                                            nguoiDung2.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode();
                                                            //tên viết tắt cũng đã có người dùng thì thêm số thứ tự
                                                            for (int so = 1; NDContext.NguoiDungs.Count("TenDangNhap= @0 and Id != @1", nguoiDung2.TenDangNhap, nguoiDung2.Id) > 0; so++)
                                                                nguoiDung2.TenDangNhap = (HoVietTat + hoSoResult.Ten).AsNonUnicode() + so;
                                                        }
                                                        nguoiDung2.NgaySinh = hoSoResult.NgaySinh;
                                                        nguoiDung2.Email = hoSoResult.Email;
                                                        nguoiDung2.SoDT = hoSoResult.DienThoaiDiDong;
                                                        nguoiDung2.SoCMND = hoSoResult.CMND;
                                                        nguoiDung2.NgayCapCMND = hoSoResult.NgayCap;
                                                        nguoiDung2.KhongChoDangNhap = false;
                                                        nguoiDung2.Update();
                                                    }

                                                    // Each user is committed on its own, so users
                                                    // written before a later failure in this loop stay
                                                    // saved.
                                                    unit.Complete();
                                                }
                                            }
                                            using (NDUnitOfWork unitOfWorkNhanVien = new NDUnitOfWork())
                                            {
                                                // The employee row is found through HRMHoSoOid,
                                                // which equals the HRM employee Oid, the same value
                                                // used as the user's HRMOid.
                                                int checknhanvien = NDContext.NhanViens.Count("HRMHoSoOid='" + nhanVien1.Oid.ToString() + "'");
                                                if (checknhanvien == 0)
                                                {
                                                    HRM.Domain.ThongTinNhanVien thongTinNhanVien = HRM.Domain.HRMContext.ThongTinNhanViens.Single("Oid='" + nhanVien1.Oid.ToString() + "'");
                                                    if (thongTinNhanVien != null)
                                                    {
                                                        PhongBan phongBanNguoiDung = NDContext.PhongBans.All(where: "HRMOid= '" + item.Data.Oid.ToString() + "'").FirstOrDefault();
                                                        ChucVu chucVuNguoiDung = thongTinNhanVien.ChucVu == null ? null : NDContext.ChucVus.All(where: "HRMOid= '" + thongTinNhanVien.ChucVu.ToString() + "'").FirstOrDefault();
                                                        // The user committed just above is found through the
                                                        // employee Oid. If no user exists, the employee row
                                                        // is saved with a null NguoiDungId and no group.
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                        NhanVien nVien
                                                            = new NhanVien
                                                            {
                                                                HRMHoSoOid = nhanVien1.Oid,
                                                                HRMBoPhanOid = nhanVien1.BoPhan,
                                                                HRMChucVuOid = thongTinNhanVien.ChucVu,
                                                                PhongBanId = phongBanNguoiDung == null ? (int?)null : phongBanNguoiDung.Id,
                                                                ChucVuId = chucVuNguoiDung == null ? (int?)null : chucVuNguoiDung.Id,
                                                                ChucVuText = chucVuNguoiDung == null ? null : chucVuNguoiDung.Ten,
                                                                NguoiDungId = nguoiDung2 == null ? (int?)null : nguoiDung2.Id,
                                                                ThuocDonViId = donvi == null ? (int?)null : donvi.Id
                                                            };
                                                        // New employee rows are linked to this tree node's
                                                        // department, the unit's department and the matched
                                                        // position.
                                                        unitOfWorkNhanVien.Insert<NhanVien>(nVien);
                                                        if (nguoiDung2 != null)
                                                        {
                                                            NguoiDungThuocNhomQuyen nguoiDungThuocNhomQuyen = new NguoiDungThuocNhomQuyen
                                                            {
                                                                NguoiDungId = nguoiDung2.Id,
                                                                NhomQuyenId = nhomQuyenMacDinh
                                                            };
                                                            unitOfWorkNhanVien.Insert<NguoiDungThuocNhomQuyen>(nguoiDungThuocNhomQuyen);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The existing employee row is refreshed in place,
                                                    // including HRMBoPhanOid. A person who moved
                                                    // department in HRM follows the new department on
                                                    // the next import.
                                                    NhanVien nVien = NDContext.NhanViens.All(where: "HRMHoSoOid='" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                    HRM.Domain.ThongTinNhanVien thongTinNhanVien = HRM.Domain.HRMContext.ThongTinNhanViens.Single("Oid='" + nhanVien1.Oid.ToString() + "'");
                                                    if (thongTinNhanVien != null)
                                                    {
                                                        PhongBan phongBanNguoiDung = NDContext.PhongBans.All(where: "HRMOid= '" + item.Data.Oid.ToString() + "'").FirstOrDefault();
                                                        ChucVu chucVuNguoiDung = thongTinNhanVien.ChucVu == null ? null : NDContext.ChucVus.All(where: "HRMOid= '" + thongTinNhanVien.ChucVu.ToString() + "'").FirstOrDefault();
                                                        NguoiDung nguoiDung2 = NDContext.NguoiDungs.All(where: "HRMOid= '" + nhanVien1.Oid.ToString() + "'").FirstOrDefault();
                                                        nVien.HRMHoSoOid = nhanVien1.Oid;
                                                        nVien.HRMBoPhanOid = nhanVien1.BoPhan;
                                                        nVien.HRMChucVuOid = thongTinNhanVien.ChucVu;
                                                        nVien.PhongBanId = phongBanNguoiDung == null ? (int?)null : phongBanNguoiDung.Id;
                                                        nVien.ChucVuId = chucVuNguoiDung == null ? (int?)null : chucVuNguoiDung.Id;
                                                        nVien.ChucVuText = chucVuNguoiDung == null ? null : chucVuNguoiDung.Ten;
                                                        nVien.NguoiDungId = nguoiDung2 == null ? (int?)null : nguoiDung2.Id;
                                                        nVien.ThuocDonViId = donvi == null ? (int?)null : donvi.Id;
                                                        unitOfWorkNhanVien.Update<NhanVien>(nVien);
                                                    }
                                                }
                                                // Completing here commits the employee row before
                                                // the loop moves on to the next employee.
                                                unitOfWorkNhanVien.Complete();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached only after every position, department and employee in the subtree
                    // has been processed; the work above was already committed by the inner units.
                    unitOfWork.Complete();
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
    }
}
