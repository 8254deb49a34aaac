using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace QUADARIO.Security
{
    /// <summary>
    /// Tìm người dùng theo tên (Ten, HoVaTenDem, TenDayDu), email và tên đăng nhập qua một chỉ mục Lucene trong bộ nhớ.
    /// Mỗi trường được lập chỉ mục hai lần: giữ dấu và bỏ dấu (trường "..._KhongDau"); từ tìm có dấu thì so với
    /// bản giữ dấu ("Nguyễn" không ra "Nguyên"), từ không dấu thì so với bản bỏ dấu ("nguyen" ra cả hai).
    /// </summary>
    public static class GoLucene
    {
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        private static readonly string[] Fields = { "Ten", "HoVaTenDem", "TenDayDu", "Email", "TenDangNhap" };
        private static readonly RAMDirectory directory = new RAMDirectory();
        private static readonly object locker = new object();

        private const string KhongDau = "_KhongDau";

        private static readonly Analyzer analyzer = Analyzer.NewAnonymous((fieldName, reader) =>
        {
            var tokenizer = new StandardTokenizer(Version, reader);
            TokenStream result = new LowerCaseFilter(Version, tokenizer);
            if (fieldName.EndsWith(KhongDau))
                result = new ASCIIFoldingFilter(result);
            return new TokenStreamComponents(tokenizer, result);
        }, Analyzer.PER_FIELD_REUSE_STRATEGY);

        /// <summary>
        /// Thêm hoặc cập nhật (theo Id) các người dùng vào chỉ mục.
        /// </summary>
        public static void AddUpdateLuceneIndex(IEnumerable<NguoiDung> nguoiDungs)
        {
            LapChiMuc(nguoiDungs, OpenMode.CREATE_OR_APPEND);
        }

        private static void LapChiMuc(IEnumerable<NguoiDung> nguoiDungs, OpenMode openMode)
        {
            lock (locker)
            {
                using (var writer = new IndexWriter(directory, new IndexWriterConfig(Version, analyzer) { OpenMode = openMode }))
                {
                    foreach (var nguoiDung in nguoiDungs)
                    {
                        if (nguoiDung == null || !nguoiDung.Id.HasValue) continue;
                        var doc = new Document();
                        doc.Add(new StringField("Id", nguoiDung.Id.ToString(), Field.Store.YES));
                        ThemTruong(doc, "Ten", nguoiDung.Ten);
                        ThemTruong(doc, "HoVaTenDem", nguoiDung.HoVaTenDem);
                        ThemTruong(doc, "TenDayDu", nguoiDung.TenDayDu);
                        ThemTruong(doc, "Email", nguoiDung.Email);
                        ThemTruong(doc, "TenDangNhap", nguoiDung.TenDangNhap);
                        writer.UpdateDocument(new Term("Id", nguoiDung.Id.ToString()), doc);
                    }
                    writer.Commit();
                }
            }
        }

        /// <summary>
        /// Người dùng có mọi từ của input là đầu của một từ trong các trường tên, email, tên đăng nhập
        /// (hoặc trong trường fieldName nếu có), theo thứ tự điểm.
        /// </summary>
        public static IEnumerable<NguoiDung> Search(string input, string fieldName = "")
        {
            var tuKhoas = TachTu(input, "");
            var tuKhoaKhongDaus = TachTu(input, KhongDau);
            if (tuKhoas.Count == 0 || tuKhoas.Count != tuKhoaKhongDaus.Count) return new List<NguoiDung>();

            //Chỉ mục trống (hoặc số người dùng đã khác) thì lập lại từ bảng NguoiDung
            lock (locker)
            {
                var soNguoiDung = 0;
                if (DirectoryReader.IndexExists(directory))
                    using (var reader = DirectoryReader.Open(directory))
                        soNguoiDung = reader.NumDocs;
                if (soNguoiDung == 0 || soNguoiDung != NDContext.NguoiDungs.Count())
                    LapChiMuc(NDContext.NguoiDungs.All(), OpenMode.CREATE);
            }

            var fields = Fields;
            if (!string.IsNullOrWhiteSpace(fieldName))
                fields = new[] { Fields.FirstOrDefault(t => string.Equals(t, fieldName.Trim(), StringComparison.OrdinalIgnoreCase)) ?? fieldName.Trim() };

            var query = new BooleanQuery();
            for (var i = 0; i < tuKhoas.Count; i++)
            {
                var coDau = tuKhoas[i] != tuKhoaKhongDaus[i];
                var queryTu = new BooleanQuery();
                foreach (var field in fields)
                {
                    if (coDau)
                        queryTu.Add(new PrefixQuery(new Term(field, tuKhoas[i])), Occur.SHOULD);
                    else
                        queryTu.Add(new PrefixQuery(new Term(field + KhongDau, tuKhoaKhongDaus[i])), Occur.SHOULD);
                }
                query.Add(queryTu, Occur.MUST);
            }

            var ids = new List<int>();
            using (var reader = DirectoryReader.Open(directory))
            {
                var searcher = new IndexSearcher(reader);
                var hits = searcher.Search(query, 1000).ScoreDocs;
                foreach (var hit in hits)
                    ids.Add(int.Parse(searcher.Doc(hit.Doc).Get("Id")));
            }
            if (ids.Count == 0) return new List<NguoiDung>();

            var nguoiDungs = NDContext.NguoiDungs.All("Id In (" + string.Join(",", ids) + ")").ToList();
            return ids.Select(id => nguoiDungs.FirstOrDefault(t => t.Id == id)).Where(t => t != null).ToList();
        }

        private static void ThemTruong(Document doc, string field, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            doc.Add(new TextField(field, ChuanHoa(value), Field.Store.NO));
            doc.Add(new TextField(field + KhongDau, ChuanHoa(value), Field.Store.NO));
        }

        //Dựng sẵn chữ có dấu (NFC) và tách email, tên đăng nhập theo các dấu . @ _ -
        private static string ChuanHoa(string value)
        {
            return Regex.Replace(value.Normalize(NormalizationForm.FormC), @"[^\p{L}\p{M}\p{N}]+", " ");
        }

        private static List<string> TachTu(string input, string fieldName)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(input)) return result;
            using (var tokenStream = analyzer.GetTokenStream(fieldName, new StringReader(ChuanHoa(input))))
            {
                var term = tokenStream.AddAttribute<ICharTermAttribute>();
                tokenStream.Reset();
                while (tokenStream.IncrementToken())
                    result.Add(term.ToString());
                tokenStream.End();
            }
            return result;
        }
    }
}
