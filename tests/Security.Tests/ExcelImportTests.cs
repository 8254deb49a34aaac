/*
 * Tests spreadsheet import and file upload. Xlsx writes a minimal workbook into the site's
 * App_Data, and its virtual path is posted to the import endpoint. The results are read back
 * through NDContext and the NguoiDungs listing: departments, positions, users, employee rows and
 * group memberships. The upload test sends a hand-built multipart body and checks where the file
 * lands and which extensions and paths are refused.
 */
using QUADARIO.Security;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ExcelImportTests
    {
        [Fact]
        public void ExcelRowsBecomeDepartmentPositionsUsersAndGroups()
        {
            // u has its spaces removed so it can sit inside emails and the file name.
            string u = Unique("xl").Replace(" ", ""), pb = Unique("Phòng"), tp = Unique("Trưởng phòng"), cv1 = Unique("Chuyên viên"), cv2 = Unique("Thư ký");
            // The first row holds the headers. Row b lists two positions separated by "; ", and
            // row c has no email.
            Xlsx(u, new[] { "Email", "Ten", "Ho", "SoDT", "HocHam", "ChucVu", "PhongBan" },
                new[] { u + "a@x.vn", "An", "Nguyễn Văn", "0901", "ThS", tp, pb },
                new[] { u + "b@x.vn", "Bình", "Trần", null, null, cv1 + "; " + cv2, pb },
                new[] { null, "Cường" + u, "Lê Văn", null, null, cv1, pb });
            Post("api/v1/CauHinhToanUngDung", "~/App_Data/" + u + ".xlsx");
            // The same file is imported twice. The Single calls and the count of 1 below show that
            // the second run adds no duplicate department, user or position.
            Post("api/v1/CauHinhToanUngDung", "~/App_Data/" + u + ".xlsx");

            var phong = NDContext.PhongBans.All("Ten = @0", args: pb).Single();
            Assert.Equal(3707, phong.PhongBanParentId);
            var a = NDContext.NguoiDungs.All("Email = @0", args: u + "a@x.vn").Single();
            // TenDayDu is Ho, a space, then Ten: "Nguyễn Văn" + "An".
            Assert.Equal("Nguyễn Văn An", a.TenDayDu);
            var nvA = NDContext.NhanViens.All("NguoiDungId = @0", args: a.Id).Single();
            Assert.Equal(phong.Id, nvA.PhongBanId);
            Assert.Equal(tp, nvA.ChucVuText);
            // User a, whose row has position tp, is marked NguoiDaiDienPB and gets one group more
            // than b.
            Assert.True(nvA.NguoiDaiDienPB);
            Assert.Equal(new int?[] { 52, 58, 80 }, NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", "NhomQuyenId", 0, a.Id).Select(t => t.NhomQuyenId));

            var b = NDContext.NguoiDungs.All("Email = @0", args: u + "b@x.vn").Single();
            // Row b's "cv1; cv2" becomes two NhanVien rows. Read in Id order, they follow the cell
            // order.
            Assert.Equal(new[] { cv1, cv2 }, NDContext.NhanViens.All("NguoiDungId = @0", "Id", 0, b.Id).Select(t => t.ChucVuText));
            Assert.Equal(new int?[] { 52, 80 }, NDContext.NguoiDungThuocNhomQuyens.All("NguoiDungId = @0", "NhomQuyenId", 0, b.Id).Select(t => t.NhomQuyenId));
            Assert.Equal(1, NDContext.ChucVus.Count("Ten = @0", cv2));
            var c = NDContext.NguoiDungs.All("HoVaTenDem = @0 AND Ten = @1", args: new object[] { "Lê Văn", "Cường" + u }).Single();
            // Row c has no email, and its login name comes out as "LV Cuong" + u: the initials of
            // "Lê Văn", a space, then Ten without diacritics.
            Assert.Equal("LV Cuong" + u, c.TenDangNhap);

            // The department and the groups are the rows the schema seeds: unit 3707, groups 52, 80, 58.
            var rows = Get("api/v1/NguoiDungs?phongBanId=3707&filter=1=1&pageSize=100")["ApiNhanViens"];
            var rowA = rows.Single(r => (int)r["Id"] == a.Id);
            Assert.Equal(pb, ((string)rowA["TenPhongBan"]).Trim());
            // NhomQuyens is one comma-separated string of group names. The names are trimmed and
            // sorted before comparing.
            Assert.Equal(new[] { "Nhóm Quản trị đơn vị phần mềm", "Nhóm Thụ lý có nhiều người ủy quyền", "Nhóm Trưởng phòng" }, ((string)rowA["NhomQuyens"]).Split(',').Select(t => t.Trim()).OrderBy(t => t));

            // A file that does not exist gives 500 and logs an Error row with that message.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/CauHinhToanUngDung", "~/App_Data/none.xlsx").Status);
            Assert.True(NDContext.Scalar("SELECT COUNT(*) FROM Error WHERE Message = @0", "Không tìm thấy file excel") > 0);
        }

        [Fact]
        public void UploadedFileIsSavedUnderTheSiteAndOtherPathsAreRefused()
        {
            // A hand-written multipart body with one file part, a.txt, whose content is "xin
            // chào". b is the boundary.
            string b = "b0undary", body = "--" + b + "\r\nContent-Disposition: form-data; name=\"f\"; filename=\"a.txt\"\r\nContent-Type: text/plain\r\n\r\nxin chào\r\n--" + b + "--\r\n";
            string url = "api/v1/CauHinhToanUngDungController/UploadFiles?path=";
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", url + "/Uploads/t", body, null, "multipart/form-data; boundary=" + b).Status);
            // The reply is a JSON string holding the saved path: the folder, then "a", digits and
            // the original extension.
            string saved = (string)Send("POST", url + "/Uploads/t", body, "admin", "multipart/form-data; boundary=" + b).Json();
            Assert.Matches("^/Uploads/t/a[0-9]+\\.txt$", saved);
            Assert.Equal("xin chào", File.ReadAllText(Site + saved));
            // The same body renamed to .aspx is refused, and no .aspx file appears in the folder.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", url + "/Uploads/t", body.Replace("a.txt", "a.aspx"), "admin", "multipart/form-data; boundary=" + b).Status);
            Assert.Empty(Directory.GetFiles(Site + "/Uploads/t", "*.aspx"));

            // The path climbs out of the site folder into a sibling named after it with "-out".
            // The request is refused, and that folder is never created.
            string outside = "/../" + Path.GetFileName(Site) + "-out";
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", url + outside, body, "admin", "multipart/form-data; boundary=" + b).Status);
            Assert.False(Directory.Exists(Site + "-out"));
        }

        /// <summary>A one-sheet .xlsx at App_Data/name.xlsx of the site, all cells inline strings (null: no cell).</summary>
        private static void Xlsx(string name, params string[][] rows)
        {
            // rel is the shared namespace root, pkg the package-relationships namespace, and doc
            // the prefix for office-document relationship types.
            const string rel = "http://schemas.openxmlformats.org/", pkg = rel + "package/2006/relationships", doc = rel + "officeDocument/2006/relationships/";
            var sheet = new StringBuilder("<worksheet xmlns=\"" + rel + "spreadsheetml/2006/main\"><sheetData>");
            for (int i = 0; i < rows.Length; i++)
            {
                sheet.Append("<row r=\"" + (i + 1) + "\">");
                for (int j = 0; j < rows[i].Length; j++)
                    if (rows[i][j] != null)
                        sheet.Append("<c r=\"" + (char)('A' + j) + (i + 1) + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(rows[i][j]) + "</t></is></c>");
                sheet.Append("</row>");
            }
            // The entries alternate between a zip entry name and its content, so the loop below
            // steps by two.
            var parts = new[]
            {
                "[Content_Types].xml", "<Types xmlns=\"" + rel + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
                "_rels/.rels", "<Relationships xmlns=\"" + pkg + "\"><Relationship Id=\"rId1\" Type=\"" + doc + "officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
                "xl/workbook.xml", "<workbook xmlns=\"" + rel + "spreadsheetml/2006/main\" xmlns:r=\"" + doc.TrimEnd('/') + "\"><sheets><sheet name=\"sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
                "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + pkg + "\"><Relationship Id=\"rId1\" Type=\"" + doc + "worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                "xl/worksheets/sheet1.xml", sheet + "</sheetData></worksheet>",
            };
            // File.Create overwrites any earlier file of that name. Disposing the archive writes
            // the zip directory and closes the file stream.
            using (var zip = new ZipArchive(File.Create(Path.Combine(Site, "App_Data", name + ".xlsx")), ZipArchiveMode.Create))
                for (int i = 0; i < parts.Length; i += 2)
                    using (var w = new StreamWriter(zip.CreateEntry(parts[i]).Open()))
                        w.Write(parts[i + 1]);
        }
    }
}
