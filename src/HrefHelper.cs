/*
 * These helpers build and parse resource links for the mapping configuration. Each To*Href
 * extension on int? appends a collection segment and the id to one shared root. ToId recovers the
 * id from the text after the last slash, so it works for any of these segments.
 */
using System;

namespace QUADARIO.Security.Rest.v1
{
    public static class HrefHelper
    {
        /// <summary>
        /// Every generated href starts with this prefix. Changing it alters all links but not ToId,
        /// which reads only the final segment.
        /// </summary>
        private static string root = "http://localhost:58381/api/v1/";

        public static string ToChucNangHref(this int? id)
        {
            // A null id turns into an empty string through Nullable ToString, so the href ends
            // with "chucnangs/". ToId cannot parse that back: int.Parse of an empty string throws
            // FormatException.
            return (root + "chucnangs/") + id.ToString();
        }

        public static string ToChucVuHref(this int? id)
        {
            return (root + "chucvus/") + id.ToString();
        }     

        public static string ToDoiTuongDuocPhanQuyenHref(this int? id)
        {
            return (root + "doituongduocphanquyens/") + id.ToString();
        }

        public static string ToNguoiDungHref(this int? id)
        {
            return (root + "nguoidungs/") + id.ToString();
        }

        public static string ToPhanMemHref(this int? id)
        {
            return (root + "danhsachphanmems/") + id.ToString();
        }

        public static string ToNhanVienHref(this int? id)
        {
            return (root + "nhanviens/") + id.ToString();
        }

        public static string ToNhanVienThamGiaNhomHref(this int? id)
        {
            return (root + "nhanvienthamgianhoms/") + id.ToString();
        }

        public static string ToNhanVienThuocNhomQuyenHref(this int? id)
        {
            return (root + "nhanvienthuocnhomquyens/") + id.ToString();
        }

        public static string ToNhomLamViecHref(this int? id)
        {
            return (root + "nhomlamviecs/") + id.ToString();
        }

        public static string ToNhomQuyenHref(this int? id)
        {
            return (root + "nhomquyens/") + id.ToString();
        }

        public static string ToPhanQuyenHref(this int? id)
        {
            return (root + "phanquyens/") + id.ToString();
        }

        public static string ToPhongBanHref(this int? id)
        {
            return (root + "phongbans/") + id.ToString();
        }
        public static string ToDonViHanhChinhHref(this int? id)
        {
            return (root + "donvihanhchinhs/") + id.ToString();
        }

        public static string ToMenuHref(this int? id)
        {
            return (root + "menus/") + id.ToString();
        }

        public static string ToDonViPhanMemHref(this int? id)
        {
            return (root + "donviphanmems/") + id.ToString();
        }

        public static int? ToId(this string href)
        {
            if (string.IsNullOrEmpty(href))
                return null;
            // The method takes everything after the last '/'. For example, ".../nhomquyens/12"
            // gives 12. A trailing query, a trailing slash or non-digit text makes int.Parse
            // throw, and text with no slash at all is parsed whole.
            return int.Parse(href.Substring(href.LastIndexOf('/') + 1));
        }

    }
}
