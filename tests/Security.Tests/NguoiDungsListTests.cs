/*
 * Tests the many user list endpoints against one fixed organisation built by Org, with unit,
 * departments, groups, position and users. Ids sorts the returned ids so comparisons ignore
 * response order. S trims aggregated text. Token switches to a non-administrator, user B, where
 * the tests check scoping to the caller's own unit or department.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class NguoiDungsListTests
    {
        /// <summary>
        /// A unit U with departments D1, D2. A (representative of D1) and B (D2) share the name part Tok and are in
        /// permission group Nq, work group Nlv and position Cv; C (D1, Nq) may not sign in; E (unit 1, no department) shares Tok.
        /// </summary>
        public class Org
        {
            /// <summary>
            /// Ids of the inserted rows, filled in by the constructor. Insert returns the new id.
            /// </summary>
            public int U, D1, D2, A, B, C, E, Nq, Nlv, Cv;
            /// <summary>
            /// Field initialisers run before the constructor body, so Tok and both emails are
            /// already set when User is called.
            /// </summary>
            public string Tok = Unique("Nguyễn"), EmailA = Mail(), EmailB = Mail();

            public Org()
            {
                // U hangs under department 1 and both departments hang under U.
                U = new PhongBan { Ten = Unique("Đơn vị"), Loai = "donvi", PhongBanParentId = 1 }.Insert();
                D1 = new PhongBan { Ten = Unique("Phòng"), Loai = "phong", PhongBanParentId = U }.Insert();
                D2 = new PhongBan { Ten = Unique("Phòng"), Loai = "phong", PhongBanParentId = U }.Insert();
                Nq = new NhomQuyen { Ten = Unique("Nhóm quyền") }.Insert();
                Nlv = new NhomLamViec { Ten = Unique("Nhóm làm việc") }.Insert();
                Cv = new ChucVu { Ten = Unique("Trưởng phòng") }.Insert();
                // A represents D1 and is in Nlv. B is in D2 and in Nlv but is not a
                // representative. C is in D1, not in Nlv, and has KhongChoDangNhap set. E has no
                // staff row and belongs to unit 1.
                A = User(Tok + " A", EmailA, D1, true, true, false);
                B = User(Tok + " B", EmailB, D2, false, true, false);
                C = User(Unique("Trần"), Mail(), D1, false, false, true);
                E = new NguoiDung { Ten = Tok + " E", Email = Mail(), DonViId = 1 }.Insert();
            }

            /// <summary>
            /// Each user made here belongs to unit U, has one staff row with position Cv, is in
            /// group Nq and is in Nlv only when asked.
            /// </summary>
            private int User(string ten, string email, int phong, bool daiDien, bool nhomLamViec, bool khongChoDangNhap)
            {
                int id = new NguoiDung { Ten = ten, HoVaTenDem = "Văn", Email = email, DonViId = U, KhongChoDangNhap = khongChoDangNhap }.Insert();
                new NhanVien { NguoiDungId = id, PhongBanId = phong, ChucVuId = Cv, NguoiDaiDienPB = daiDien }.Insert();
                new NguoiDungThuocNhomQuyen { NguoiDungId = id, NhomQuyenId = Nq }.Insert();
                if (nhomLamViec) new NguoiDungThamGiaNhom { NguoiDungId = id, NhomLamViecId = Nlv }.Insert();
                return id;
            }
        }

        // (through TestHost, whose start also sets the DataDirectory that direct inserts need)
        public static string Mail() { return Unique("u").Replace(" ", "") + "@test.local"; }

        // the given SQL's stuff(', ' + …, 1, 1, '') leaves the space after the separator, as on SQL Server
        private static string S(JToken t) { return ((string)t).Trim(); }

        /// <summary>
        /// Sorting makes the expected arrays below independent of the order the API returns rows
        /// in.
        /// </summary>
        private static int[] Ids(JToken rows) { return rows.Select(r => (int)r["Id"]).OrderBy(i => i).ToArray(); }

        [Fact]
        public void PagedListsReturnTheUsersWithDepartmentGroupsAndPositions()
        {
            var o = new Org();
            // Scoped to U the list holds A, B and C. E is in unit 1 and is left out.
            var page = Get("api/v1/NguoiDungs?phongBanId=" + o.U + "&filter=1=1&page=1&pageSize=10");
            Assert.Equal(3, (int)page["ToTalRow"]);
            Assert.Equal(new[] { o.A, o.B, o.C }, Ids(page["ApiNhanViens"]));
            var a = page["ApiNhanViens"].Single(r => (int)r["Id"] == o.A);
            Assert.Equal(NDContext.PhongBans.Single(o.D1).Ten, S(a["TenPhongBan"]));
            Assert.Equal(NDContext.NhomQuyens.Single(o.Nq).Ten, S(a["NhomQuyens"]));
            Assert.Equal(NDContext.ChucVus.Single(o.Cv).Ten, S(a["ChucVus"]));
            Assert.Equal(NDContext.NhomLamViecs.Single(o.Nlv).Ten, S(a["NhomLamViecs"]));
            Assert.Equal(NDContext.PhongBans.Single(o.U).Ten, (string)a["TenDonVi"]);

            // Page 2 with size 2 leaves one of the three rows, while the total stays 3.
            page = Get("api/v1/NguoiDungs?phongBanId=" + o.U + "&filter=1=1&page=2&pageSize=2");
            Assert.Equal(3, (int)page["ToTalRow"]);
            Assert.Single(page["ApiNhanViens"]);

            // The criterion is an SQL fragment appended to the query; it refers to the user table
            // by the alias nd.
            page = Get("api/v1/NguoiDungs/GetDSNguoiDungTheoTieuChi?phongBanId=" + o.U + "&filter=1=1&filterByTieuChi=" + Uri.EscapeDataString(" AND nd.Id = " + o.B));
            Assert.Equal(1, (int)page["ToTalRow"]);
            Assert.Equal(new[] { o.B }, Ids(page["ApiNhanViens"]));
            Assert.Equal(NDContext.NhomQuyens.Single(o.Nq).Ten, S(page["ApiNhanViens"][0]["NhomQuyens"]));

            // The Nlv members are A and B within U, and only A within D1.
            page = Get("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomLamViec?phongBanId=" + o.U + "&filter=1=1&nhomId=" + o.Nlv + "&pageSize=10");
            Assert.Equal(2, (int)page["ToTalRow"]);
            Assert.Equal(new[] { o.A, o.B }, Ids(page["ApiNhanViens"]));
            page = Get("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomLamViec?phongBanId=" + o.D1 + "&filter=1=1&nhomId=" + o.Nlv + "&pageSize=10");
            Assert.Equal(1, (int)page["ToTalRow"]);
            Assert.Equal(new[] { o.A }, Ids(page["ApiNhanViens"]));

            // C, who may not sign in, is still in the permission-group list.
            page = Get("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyen?phongBanId=" + o.U + "&nhomQuyenId=" + o.Nq + "&pageSize=10");
            Assert.Equal(3, (int)page["ToTalRow"]);
            Assert.Equal(new[] { o.A, o.B, o.C }, Ids(page["ApiNhanViens"]));

            // V2: the department's representative in the group; V3: representative in nqTruongPhong or anyone in nqNhanVBDen
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyenV2?phongBanId=" + o.D1 + "&nhomQuyenId=" + o.Nq)["ApiNhanViens"]));
            // With 0 for nqNhanVBDen only D1's representative in Nq matches, which gives A.
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiDungTheoNhomQuyenV3?phongBanId=" + o.D1 + "&nqTruongPhong=" + o.Nq + "&nqNhanVBDen=0")["ApiNhanViens"]));
        }

        [Fact]
        public void PlainListsFindUsersByUnitGroupDepartmentAndEmail()
        {
            var o = new Org();
            // Filtering on DonViId = U returns A, B and C. E has unit 1.
            Assert.Equal(new[] { o.A, o.B, o.C }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiDung?filter=" + Uri.EscapeDataString("DonViId = " + o.U))));
            Assert.Equal(new[] { o.A, o.B }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiDungByGroupId?id=" + o.Nlv)));
            // users who may not sign in are left out
            var byDept = Get("api/v1/NguoiDungs/GetDSNguoiDungByPhongBanId?id=" + o.D1);
            Assert.Equal(new[] { o.A }, Ids(byDept));
            Assert.Equal(NDContext.PhongBans.Single(o.D1).Ten, (string)byDept[0]["TenPhongBan"]);
            // The first eight characters of A's email match only A.
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiDungTheoEmail?expand=" + o.EmailA.Substring(0, 8))));
            Assert.Equal(new[] { o.D1 }, Ids(Get("api/v1/NguoiDungs/" + o.A + "/department")));
            Assert.Equal(new[] { o.Nq }, Ids(Get("api/v1/NguoiDungs/GetNhomQuyenCuaNguoiDung?id=" + o.A)));
        }

        [Fact]
        public void RecipientsDirectorsAndSearch()
        {
            var o = new Org();
            string tok = Uri.EscapeDataString(o.Tok);
            // In D1, A is the only user whose name contains Tok. Across U both A and B match, and
            // with no scope E is added too.
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiNhan?pbId=" + o.D1 + "&expand=" + tok)));
            Assert.Equal(new[] { o.A, o.B }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiNhan?dvId=" + o.U + "&expand=" + tok)));
            Assert.Equal(new[] { o.A, o.B, o.E }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiNhan?expand=" + tok)));
            // a user outside Administrators gets the recipients of the own unit
            Assert.Equal(new[] { o.A, o.B }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiNhan?expand=" + tok, Token(o.EmailB))));

            // A, as D1's representative, is the only director returned for both the unit and the
            // department.
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiChiDao?dvId=" + o.U)));
            Assert.Equal(new[] { o.A }, Ids(Get("api/v1/NguoiDungs/GetDSNguoiChiDao?pbId=" + o.D1)));

            // the name searched is in bold (Tok starts with "Nguyễn"; the full Tok keeps other tests' rows out)
            string html = (string)Post("api/v1/NguoiDungs/SearchEngine", o.Tok);
            // The result is a single div of paragraphs, one per user, with the matched text in
            // bold.
            Assert.StartsWith("<div><p>", html);
            Assert.EndsWith("</p></div>", html);
            Assert.Contains("<p><span> <b>" + o.Tok + "</b> A</span><span> " + o.EmailA + "</span></p>", html);
            Assert.Contains("<b>" + o.Tok + "</b> E", html);
            // In a name with angle brackets, the brackets come back HTML-escaped while the
            // parentheses are kept.
            new NguoiDung { Ten = o.Tok + " <Bư> (An)", Email = Mail(), DonViId = 1 }.Insert();
            html = (string)Post("api/v1/NguoiDungs/SearchEngine", o.Tok + " <Bư> (An)");
            Assert.Contains("<span> <b>" + o.Tok + " &lt;Bư&gt; (An)</b></span>", html);
        }

        [Fact]
        public void NonAdministratorListsOnlyTheGivenDepartment()
        {
            var o = new Org();
            // B, a non-administrator, asking for D1 gets A and C, so C is listed here even though
            // C may not sign in.
            var page = Get("api/v1/NguoiDungs?donViId=" + o.D1 + "&filter=1=1&page=1&pageSize=10", Token(o.EmailB));
            Assert.Equal(new[] { o.A, o.C }, Ids(page["ApiNhanViens"]));
            Assert.Equal(2, (int)page["ToTalRow"]);
            // an administrator passing only donViId sees every department
            Assert.Contains(o.B, Ids(Get("api/v1/NguoiDungs?donViId=" + o.D1 + "&filter=1=1&page=1&pageSize=100")["ApiNhanViens"]));
        }
    }
}
