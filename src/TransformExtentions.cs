using AutoMapper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PSC.UseFul
{
    public static class TransformExtentions
    {
        /// <summary>
        /// The selected ids joined by commas ("1,2,3"), or "" when there are none.
        /// </summary>
        public static string CommaSeparate<T, TKey>(this IEnumerable<T> src, Func<T, TKey> selector)
        {
            return string.Join(",", src.Select(selector).Where(x => x != null));
        }

        public static TDest Map<TSource, TDest>(this TSource src)
        {
            return Mapper.Map<TSource, TDest>(src);
        }

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 text, the form NguoiDung.MatKhau is stored in.
        /// </summary>
        public static string AsEncodeMD5(this string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The text without Vietnamese diacritics (đ becomes d).
        /// </summary>
        public static string AsNonUnicode(this string input)
        {
            if (input == null)
                return null;
            var normalized = input.Replace('đ', 'd').Replace('Đ', 'D').Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in normalized)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> src, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            return src.Where(x => seen.Add(keySelector(x)));
        }
    }
}
