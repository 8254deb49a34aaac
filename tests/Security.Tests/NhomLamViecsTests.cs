/*
 * Drives the work-group API through the hosted site and checks each reply against rows read back
 * through NDContext. The first test takes one group through create, input checks, the name-exists
 * query, a one-row page, a rename and delete. The second inserts a group with IsSystem set
 * straight into the database. It shows that PUT, DELETE and the bulk XoaDanhSach call all refuse
 * that group, while an ordinary group is removed by XoaDanhSach.
 */
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class NhomLamViecsTests
    {
        [Fact]
        public void WorkGroupsAreCreatedListedEditedAndDeleted()
        {
            string ten = Unique("Team");
            Post("api/v1/NhomLamViecs", new { Ten = ten, ThuocDonViId = 1, AppId = 1 });
            // The POST reply is not used, so the new id is found by the unique name.
            var id = NDContext.NhomLamViecs.Single("Ten = @0", ten).Id;
            // The name here is a single space, so a name made only of whitespace gets the same
            // message as a missing one.
            Assert.Contains("Vui lòng nhập tên", Send("POST", "api/v1/NhomLamViecs", new { Ten = " ", ThuocDonViId = 1, AppId = 1 }).Text);
            // With no AppId a different message comes back, so the app is checked apart from the
            // name.
            Assert.Contains("Vui lòng chọn phần mềm", Send("POST", "api/v1/NhomLamViecs", new { Ten = ten, ThuocDonViId = 1 }).Text);
            // A null token sends no Authorization header, so this existence query answers a caller
            // who is not signed in.
            Assert.True((bool)Get("api/v1/nhomlamviecs/KiemTraKhoiNhomNayDaCoChua?filter=Ten='" + ten + "'", null));

            // The id filter limits the page to the new row, and the same reply also lists units
            // under ApiDonVis.
            var list = Get("api/v1/NhomLamViecs?pageSize=1&filter=Id=" + id);
            Assert.Equal(1, (int)list["TotalRow"]);
            Assert.Contains(list["ApiDonVis"], d => (int)d["Id"] == 1);
            var group = list["ApiNhomLamViecs"].Single();
            Assert.Equal(ten, (string)Get("api/v1/NhomLamViecs/" + id)["Ten"]);

            // The row from the list is sent back as the PUT body, so every listed field takes part
            // in the update.
            group["Ten"] = "";
            Assert.Contains("Vui lòng nhập tên", Send("PUT", "api/v1/NhomLamViecs/" + id, group).Text);
            group["Ten"] = ten + " renamed";
            Put("api/v1/NhomLamViecs/" + id, group);
            Assert.Equal(ten + " renamed", NDContext.NhomLamViecs.Single(id).Ten);

            Delete("api/v1/NhomLamViecs/" + id);
            Assert.Null(NDContext.NhomLamViecs.Single(id));
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/NhomLamViecs", null, null).Status);
        }

        [Fact]
        public void SystemWorkGroupCannotBeChangedOrDeleted()
        {
            string ten = Unique("System");
            // Insert writes the row directly and returns its id, which skips the POST checks so
            // IsSystem can be set.
            int id = new NhomLamViec { Ten = ten, IsSystem = true, AppId = 1 }.Insert();
            var changed = Get("api/v1/NhomLamViecs/" + id);
            changed["Ten"] = ten + " renamed";
            Assert.Contains("nhóm quyền hệ thống", Send("PUT", "api/v1/NhomLamViecs/" + id, changed).Text);
            Assert.Equal(ten, NDContext.NhomLamViecs.Single(id).Ten);
            var plain = new NhomLamViec { Ten = Unique("Plain") };
            plain.Insert();

            var deleted = Send("DELETE", "api/v1/NhomLamViecs/" + id);
            // A refused delete comes back as status 500 with the reason in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, deleted.Status);
            Assert.Contains("nhóm quyền hệ thống", deleted.Text);

            // XoaDanhSach takes an array of whole groups as GET returns them.
            Post("api/v1/nhomlamviecs/XoaDanhSach", new[] { Get("api/v1/NhomLamViecs/" + plain.Id) });
            Assert.Null(NDContext.NhomLamViecs.Single(plain.Id));
            var system = new[] { Get("api/v1/NhomLamViecs/" + id) };
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/nhomlamviecs/XoaDanhSach", system).Status);
            Assert.NotNull(NDContext.NhomLamViecs.Single(id));
        }
    }
}
