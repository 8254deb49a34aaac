/*
 * Exposes file endpoints under the web application root: saving images sent as base64 or fetched
 * from an http or https URL, listing the jpg and png files in a folder, rendering a folder tree as
 * HTML, deleting files and folders, and reading and writing text files. Every path that is read,
 * written, listed or deleted is joined to MapPath("~") and passed through EnsureInsideRoot, which
 * throws UnauthorizedAccessException when the resolved full path falls outside the root. Text-file
 * endpoints also reject names that FileHelper.IsServerFile flags. FileHelper supplies the
 * timestamp-based image file names and a random 8-character string.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.Http;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace QUADARIO.Security.Rest.v1
{
    [AllowAnonymous]
    public class UsersController : BaseApiController
    {
        /// <summary>
        /// Request body for the text-file endpoints: path is a folder relative to the site root,
        /// filename is the file inside it, and content is the text to write.
        /// </summary>
        public class ReadFileText
        {
            public string path { get; set; }
            public string content { get; set; }
            public string filename { get; set; }
        }
        [HttpPost]
        [Route("api/v1/users/uploadimagesbase64")]
        public string SaveConvertImage(UploadBase64 upload)
        {
            // Drops everything up to and including the first comma, which removes a data URL
            // prefix such as "data:image/png;base64,". With no comma, IndexOf returns -1, so
            // Substring(0) keeps the whole string.
            int i = upload.photo.IndexOf(",");
            upload.photo = upload.photo.Substring(i + 1);
            // The URL-style folder path that is returned to the client, built from thumuc and a
            // leading "/".
            string serverPath = "/" + upload.thumuc;
            // An invalid base64 string makes FromBase64String throw FormatException, which this
            // action does not catch.
            byte[] bytes = Convert.FromBase64String(upload.photo);
            string pathFolder = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~") + upload.thumuc);
            if (!Directory.Exists(pathFolder))
            {
                Directory.CreateDirectory(pathFolder);
            }
            return UpLoadbytesImage(bytes, pathFolder, serverPath);
        }
        [HttpPost]
        [Route("api/v1/users/saveimageurl")]
        // Lưu file theo link ảnh
        public string SaveImageurl(UploadBase64 upload)
        {
            // Only absolute http and https URLs are accepted. A relative or malformed URL already
            // makes new Uri throw, and any other scheme is refused with
            // UnauthorizedAccessException.
            WebClient client = new WebClient();
            var link = new Uri(upload.photo);
            if (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps)
                throw new UnauthorizedAccessException();
            string path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~") + upload.thumuc);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Downloads the whole response body into memory before decoding it as an image.
            byte[] data = client.DownloadData(link);
            string stringFile = "/" + upload.thumuc;
            var pathFile = UpLoadbytesImage(data, path, stringFile);
            return pathFile;

        }
        /// <summary>
        /// Lưu file
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="path"></param>
        /// <param name="stringFile"></param>
        /// <returns></returns>
        private string UpLoadbytesImage(byte[] bytes, string path, string stringFile)
        {
            // Saves the bytes under a timestamp name and returns the URL-style path with the
            // extension added. The name is the SE Asia time with milliseconds and AM/PM, passed
            // through Unsigned: slashes, colons, dots and spaces become separators, so the result
            // is digit groups joined by hyphens and ending in "-am" or "-pm".
            Image image = null;
            string fileName = FileHelper.Unsigned(FileHelper.DateTimeNow.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            string imagePath = path + "/" + fileName;
            stringFile = stringFile + "/" + fileName;
            using (var ms = new MemoryStream(bytes))
            {
                // Image.FromStream throws ArgumentException when the bytes are not a readable
                // image. JPEG data is saved as .jpg, and every other format is re-encoded and
                // saved as .png.
                image = Image.FromStream(ms, true);
                if (ImageFormat.Jpeg.Equals(image.RawFormat))
                {
                    imagePath = imagePath + ".jpg";
                    stringFile = stringFile + ".jpg";
                    image.Save(imagePath, ImageFormat.Jpeg);
                }
                else
                {
                    imagePath = imagePath + ".png";
                    stringFile = stringFile + ".png";
                    image.Save(imagePath, ImageFormat.Png);
                }
                ms.Position = 0;
            }
            return stringFile;
        }
        [HttpGet]
        [Route("api/v1/users/getImage")]
        public object GetAllImage(string thumuc)
        {
            // Lists only files directly inside the folder whose names end in .jpg or .png,
            // compared case-insensitively. Each entry gives key as the URL-style path and value as
            // the bare file name. Returns null when the folder does not exist.
            var path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~/") + thumuc);
            if (Directory.Exists(path))
            {
                var folders = (from directory in Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                               select directory)
                               .Where(m => m.ToLower().EndsWith(".jpg") || m.ToLower().EndsWith(".png"))
                               .Select(f => new { key = "/" + thumuc + "/" + Path.GetFileName(f), value = Path.GetFileName(f) }).ToList();
                return folders;
            }
            return null;
        }

        /// <summary>
        /// Shrinks an image to at most maxWidth pixels wide, keeping its aspect ratio, and never
        /// enlarges it. For example, 1600x900 with maxWidth 800 gives a ratio of 0.5 and a size of
        /// 800x450. An image already within the width is redrawn at its own size.
        /// </summary>
        private static Bitmap ScaleImageRatio(Image image, int maxWidth)
        {

            int width = image.Width;
            int height = image.Height;


            if (image.Width > maxWidth)
            {
                double widthRatio = (maxWidth * 1.0) / (image.Width * 1.0);
                double ratio = Math.Min(widthRatio, 1.0);

                width = (int)(image.Width * ratio);
                height = (int)(image.Height * ratio);

            }

            Bitmap bmp = new Bitmap(width, height);

            Graphics.FromImage(bmp).DrawImage(image, 0, 0, width, height);
            return bmp;
        }
        [HttpGet]
        [Route("api/v1/users/getFolder")]
        public string GetTreeView(string thumuc)
        {
            // Creates the folder if it is missing, then returns an HTML list that starts with a
            // root entry whose data-value is empty, followed by the subfolders built by GetFoder.
            var path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~/") + thumuc);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string tree = "<ul class='tree' style='padding-left: 10px;'>" + " <li ><span class='active' data-value=''>Thư mục gốc</span></li>" + GetFoder(path, path) + "</ul>";
            return tree;
        }
        /// <summary>
        /// Delete files
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/v1/users/deletefile")]
        public bool DeleteFileinFolder(string[] item)
        {
            try
            {
                // Each entry is a path relative to the site root and is handed to DeleteFile,
                // which catches its own errors.
                foreach (var i in item)
                {
                    DeleteFile(i);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Xóa folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/v1/users/deletefolder")]
        public bool DeleteFolderChild(string path)
        {
            try
            {
                // DeleteFolder refuses the site root itself and returns false for it.
                return DeleteFolder(path);
            }
            catch
            {
                return false;
            }
        }

        [HttpPost]
        [Route("api/v1/users/signature")]
        public string signature(ReadFileText item)
        {
            try
            {
                // Both the folder and the combined file path are checked against the root, and the
                // file name is checked against IsServerFile, before any folder or file is created.
                item.path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~") + item.path);
                string filePath = EnsureInsideRoot(item.path + "/" + item.filename);
                if (FileHelper.IsServerFile(item.filename))
                    throw new UnauthorizedAccessException();
                if (!Directory.Exists(item.path))
                {
                    Directory.CreateDirectory(item.path);
                }
                item.path = filePath;
                string read = string.Empty;
                if (!File.Exists(item.path))
                {
                    // Creates an empty file and disposes the writer at once, releasing the handle.
                    // The result for a new file is therefore "".
                    using (File.CreateText(item.path)) ;
                }
                else
                {
                    using (StreamReader sr = File.OpenText(item.path))
                    {
                        String input;
                        // Lines are joined without separators, so a file with the lines "ab" and
                        // "cd" returns "abcd". Any failure returns "".
                        while ((input = sr.ReadLine()) != null)
                        {
                            read = read + input;
                        }
                    }
                }
                return read;
            }
            catch (Exception)
            {

                return "";
            }

        }
        [HttpPost]
        [Route("api/v1/users/readfile")]
        public bool ReadFile(ReadFileText item)
        {
            try
            {
                // Writes item.content followed by a line break to path/filename, replacing any
                // existing content. The folder is not created here, so a missing folder makes the
                // StreamWriter throw and the action returns false.
                item.path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~") + item.path + "/" + item.filename);
                if (FileHelper.IsServerFile(item.filename))
                    throw new UnauthorizedAccessException();
                StreamWriter sw = new StreamWriter(item.path);
                sw.WriteLine(item.content);
                sw.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Recursively renders the subfolders of path as HTML list items. data-value is the
        /// folder's path relative to pathdata with forward slashes, and the label is the last
        /// segment. For example, with pathdata ...\img, the folder ...\img\a\b gets data-value
        /// "/a/b" and label "b". Only folders that have subfolders get an expander div and a nested
        /// list.
        /// </summary>
        private String GetFoder(string path, string pathdata)
        {
            var folderList = "";
            foreach (var dir in Directory.GetDirectories(path))
            {

                var path2 = dir.Substring(pathdata.Length).Replace(@"\", "/");
                // Both the relative path and the label are HTML-encoded before being placed in the
                // markup.
                folderList += "<li> <span  data-value='" + HttpUtility.HtmlEncode(path2) + "'>" + HttpUtility.HtmlEncode(dir.Remove(0, path.Length).Replace(@"\", "")) + "</span>";
                string[] ldir = Directory.GetDirectories(path + dir.Remove(0, path.Length));
                if ((from f in ldir
                     select f).ToList().Count() > 0)
                {
                    folderList += "<div class='expander' ></div><ul>";
                    folderList += GetFoder(path + dir.Remove(0, path.Length), pathdata);


                }


            }
            folderList += "</ul></li>";

            return folderList;

        }
        /// <summary>
        /// Returns false on any error instead of throwing. File.Delete itself does not throw when
        /// the file is absent.
        /// </summary>
        private bool DeleteFile(string file)
        {
            try
            {
                var path = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~/") + file);
                System.IO.File.Delete(path);
                return true;
            }
            catch
            {
                return false;

            }
        }
        private bool DeleteFolder(string url)
        {
            try
            {
                var pathFolder = EnsureInsideRoot(HttpContext.Current.Server.MapPath("~/") + url);
                // Compares full paths case-insensitively after trimming trailing separators, so a
                // url of "" or "/" resolves to the root and is refused. Any other folder inside
                // the root is deleted together with its contents.
                if (string.Equals(Path.GetFullPath(pathFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    Path.GetFullPath(HttpContext.Current.Server.MapPath("~/")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return false;
                Directory.Delete(pathFolder, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resolves path to a full path and requires it either to start with the root plus a
        /// trailing separator or to equal the root exactly. The trailing separator keeps a sibling
        /// such as C:\site2 from passing as C:\site, and ".." segments are resolved before the
        /// check. On success it returns the original, unnormalised path string.
        /// </summary>
        private static string EnsureInsideRoot(string path)
        {
            string root = Path.GetFullPath(HttpContext.Current.Server.MapPath("~/"));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(full + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException();
            }
            return path;
        }
    }
    /// <summary>
    /// Request body for the image uploads: photo holds base64 data (optionally as a data URL) or an
    /// image URL, and thumuc is the target folder relative to the site root.
    /// </summary>
    public class UploadBase64
    {
        public string photo { get; set; }
        public string thumuc { get; set; }
    }
    public static class FileHelper
    {
        /// <summary>
        /// Đuôi của các tệp mà máy chủ web chạy, nạp hoặc đọc làm cấu hình khi chúng nằm trong thư mục của trang
        /// (trang, dịch vụ, mã nguồn, thư viện, web.config): không được ghi các tệp này vào đó.
        /// </summary>
        private static readonly string[] DuoiTepMayChu = { ".aspx", ".ascx", ".ashx", ".asmx", ".asax", ".axd", ".master", ".svc", ".cshtml", ".vbhtml",
            ".soap", ".rem", ".config", ".cs", ".vb", ".dll", ".exe", ".asp", ".asa", ".cer", ".cdx", ".shtml", ".shtm", ".stm" };

        /// <summary>
        /// Trailing dots and spaces are trimmed before the extension is taken, so "web.config." is
        /// flagged. The comparison ignores case, and a null name counts as empty and is not
        /// flagged.
        /// </summary>
        public static bool IsServerFile(string fileName)
        {
            return DuoiTepMayChu.Contains(Path.GetExtension((fileName ?? "").TrimEnd('.', ' ')).ToLowerInvariant());
        }


        public static DateTime DateTimeNow
        {
            get
            {
                // Converts the current UTC time to the "SE Asia Standard Time" zone and returns it
                // as a DateTime without an offset. FindSystemTimeZoneById throws if that zone id
                // is not installed.
                return TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time")).DateTime;
            }
        }
        /// <summary>
        /// Turns text into a lowercase hyphenated slug. FormD splits letters from their combining
        /// marks and the regex removes the marks. Đ and đ do not decompose, so they are mapped to D
        /// and d explicitly. Every non-word character and underscore becomes a space, the result is
        /// trimmed, and whitespace runs become "-". For example, "Đông Á_2" becomes "dong-a-2".
        /// </summary>
        public static String Unsigned(String str)
        {
            Regex regex = new Regex(@"\p{IsCombiningDiacriticalMarks}+");

            String temp = str.Normalize(NormalizationForm.FormD);
            str = regex.Replace(temp, String.Empty).Replace('\u0111', 'd').Replace('\u0110', 'D');
            str = str.ToLower();
            str = new Regex(@"\W|_").Replace(str, " ");
            str = str.Trim();
            str = new Regex(@"\s+").Replace(str, "-");
            return str;

        }
        /// <summary>
        /// Builds 8 characters from the 62-character alphabet. For each character, four bytes from
        /// RNGCryptoServiceProvider are read as an unsigned integer and reduced modulo 62 to pick
        /// an index. The same buffer is refilled for every character.
        /// </summary>
        public static string RandomCapchar()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            using (var random = new RNGCryptoServiceProvider())
            {
                var buffer = new byte[4];
                var result = new string(Enumerable.Repeat(chars, 8).Select(s =>
                {
                    random.GetBytes(buffer);
                    return s[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)s.Length)];
                }).ToArray());
                return result;
            }
        }
    }
    public class RequestSend
    {
        public string certName { get; set; }
        public string subjectCommonName { get; set; }
        public int ndId { get; set; }
    }
}
