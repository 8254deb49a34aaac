/*
 * Covers the permission-group API: create, list, rename and delete, with the update also sent
 * through the Quyens route. It checks that the group named Administrators is hidden from a user
 * who is not the administrator, under several query shapes. It also checks that a group with
 * IsSystem set keeps its name and cannot be deleted, and which fields a new group needs. Every row
 * made here has a name from Unique, so lookups by name find one row.
 */
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class NhomQuyensTests
    {
        [Fact]
        public void PermissionGroupsAreCreatedListedRenamedAndDeleted()
        {
            string ten = Unique("Group");
            Post("api/v1/NhomQuyens", new { Ten = ten, ThuocDonViId = 1, AppId = 1 });
            var id = NDContext.NhomQuyens.Single("Ten = @0", ten).Id;
            // Called with a null token, so the existence query needs no sign-in.
            Assert.True((bool)Get("api/v1/nhomquyens/KiemTraNhomQuyenNayDaCoChua?filter=Ten='" + ten + "'", null));

            // Single finds the new group only if it falls within the first 100 rows that the 1=1
            // filter returns.
            var group = Get("api/v1/NhomQuyens?pageSize=100&filter=1=1")["ApiNhomQuyens"].Single(g => (int)g["Id"] == id);

            group["Ten"] = ten + " renamed";
            Put("api/v1/NhomQuyens/" + id, group);
            Assert.Equal(ten + " renamed", NDContext.NhomQuyens.Single(id).Ten);
            // A PUT to api/v1/Quyens with the group as body also writes MoTa on the NhomQuyen row,
            // so both routes update the same record.
            group["MoTa"] = "via Quyens";
            Put("api/v1/Quyens", group);
            Assert.Equal("via Quyens", NDContext.NhomQuyens.Single(id).MoTa);

            Delete("api/v1/NhomQuyens/" + id);
            Assert.Null(NDContext.NhomQuyens.Single(id));
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/NhomQuyens", null, null).Status);
        }

        [Fact]
        public void AdministratorsGroupIsHiddenFromOtherUsers()
        {
            // Unique puts a space after the prefix, and the space is removed to keep the address
            // one word.
            string email = Unique("user").Replace(" ", "") + "@x.local";
            // The new user is given no group, so their token is not the administrator's.
            new NguoiDung { Email = email, TenDangNhap = email, DonViId = 1 }.Insert();

            // The count is read directly from the database. The new user's total is one lower than
            // the administrator's, so exactly one row is hidden from them.
            int count = NDContext.NhomQuyens.Count();
            Assert.Equal(count - 1, (int)Get("api/v1/NhomQuyens?pageSize=10&filter=1=1", Token(email))["ToTalRow"]);
            Assert.Equal(count, (int)Get("api/v1/NhomQuyens?pageSize=10&filter=1=1")["ToTalRow"]);
            var seen = Get("api/v1/NhomQuyens?pageSize=10&filter=1=1&sort=Id", Token(email))["ApiNhomQuyens"];
            Assert.DoesNotContain(seen, g => (string)g["Ten"] == "Administrators");
            // without a filter, with a filter of two choices, with a list of groups asked for by expand
            Assert.Equal(count - 1, (int)Get("api/v1/NhomQuyens?pageSize=10", Token(email))["ToTalRow"]);
            // The OR filter would match Administrators by name, and the expand expression matches
            // every id, so the group stays hidden even when the caller's own query would select
            // it.
            foreach (string query in new[] { "filter=" + Uri.EscapeDataString("Ten LIKE '%Admin%' OR MoTa LIKE '%Admin%'"), "expand=" + Uri.EscapeDataString("Id > 0") })
                Assert.DoesNotContain(Get("api/v1/NhomQuyens?pageSize=100&" + query, Token(email))["ApiNhomQuyens"], g => (string)g["Ten"] == "Administrators");
        }

        [Fact]
        public void SystemGroupKeepsItsNameAndNewGroupsNeedNameUnitAndApp()
        {
            string ten = Unique("System");
            int id = new NhomQuyen { Ten = ten, IsSystem = true, AppId = 1 }.Insert();
            var group = Get("api/v1/NhomQuyens/" + id);

            // A change to MoTa alone is saved for a system group; only the rename on the next
            // request is refused with status 500.
            group["MoTa"] = "kept name";
            Put("api/v1/NhomQuyens/" + id, group);
            Assert.Equal("kept name", NDContext.NhomQuyens.Single(id).MoTa);
            group["Ten"] = "other";
            var renamed = Send("PUT", "api/v1/NhomQuyens/" + id, group);
            Assert.Equal(HttpStatusCode.InternalServerError, renamed.Status);
            Assert.Contains("nhóm quyền hệ thống", renamed.Text);
            Assert.Equal(ten, NDContext.NhomQuyens.Single(id).Ten);
            Assert.Contains("nhóm quyền hệ thống", Send("DELETE", "api/v1/NhomQuyens/" + id).Text);
            // The bulk delete refuses a list that holds a system group, and the row is still there
            // afterwards.
            Assert.Contains("nhóm quyền hệ thống", Send("POST", "api/v1/nhomquyens/XoaDanhSach", new[] { Get("api/v1/NhomQuyens/" + id) }).Text);
            Assert.NotNull(NDContext.NhomQuyens.Single(id));

            Assert.Contains("Vui lòng nhập tên", Send("POST", "api/v1/NhomQuyens", new { Ten = " ", ThuocDonViId = 1, AppId = 1 }).Text);
            Assert.Contains("Vui lòng chọn đơn vị", Send("POST", "api/v1/NhomQuyens", new { Ten = "x", AppId = 1 }).Text);
            // With IsSystem set and no ThuocDonViId, the reply names the missing app rather than
            // the unit, so the unit requirement does not stop this request.
            Assert.Contains("Vui lòng chọn phầm mềm", Send("POST", "api/v1/NhomQuyens", new { Ten = "x", IsSystem = true }).Text);
        }
    }
}
