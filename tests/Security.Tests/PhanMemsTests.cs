/*
 * Tests the software tree API. A helper posts an entry of a given kind under an optional parent
 * and reads the row back by name. One test builds an app, a module and a form and checks how the
 * tree nests them. The other checks the ChucNang row made for a function, the top-level list,
 * paging, editing, deletion through XoaPhanMem, and the errors for a missing or nameless entry.
 */
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class PhanMemsTests
    {
        /// <summary>
        /// The entry is read back by Ten, so each name passed in must be unique. ControllerName and
        /// ActionName are fixed because these tests don't look at them.
        /// </summary>
        private static PhanMem Add(string ten, string loai, int? parentId = null)
        {
            Post("api/v1/PhanMems", new { Ten = ten, Loai = loai, ParentId = parentId, ControllerName = "C", ActionName = "A" });
            return NDContext.PhanMems.Single("Ten = @0", ten);
        }

        [Fact]
        public void TreeOfAnAppNestsItsModulesAndForms()
        {
            var app = Add(Unique("App"), "app");
            var module = Add(Unique("Module"), "module", app.Id);
            var form = Add(Unique("Form"), "form", module.Id);

            // The app is the root under ApiPhanMem. Its children hold modules labelled "Module - "
            // plus the name, and each module's children hold its forms.
            var tree = Get("api/v1/PhanMems/GetTreePhanMem?id=" + app.Id)["ApiPhanMem"];
            Assert.Equal(app.Ten, (string)tree["Ten"]);
            var m = tree["children"].Single();
            Assert.Equal("Module - " + module.Ten, (string)m["label"]);
            Assert.Equal(form.Id, (int)m["children"].Single()["Id"]);
        }

        [Fact]
        public void ModulesAreListedEditedAndDeleted()
        {
            var app = Add(Unique("App"), "app");
            var module = Add(Unique("Module"), "module", app.Id);
            string function = Unique("Function");
            Add(function, "function", module.Id);
            // Adding a function entry also writes a ChucNang row whose DoiTuongDuocPhanQuyenId
            // holds the parent module's id as text.
            Assert.Equal(module.Id.ToString(), NDContext.ChucNangs.Single("Ten = @0", function).DoiTuongDuocPhanQuyenId);

            var apps = Get("api/v1/PhanMems")["ApiPhanMems"];
            Assert.Contains(apps, p => (string)p["Ten"] == app.Ten);
            // The unpaged list includes the new app but leaves out its module.
            Assert.DoesNotContain(apps, p => (string)p["Ten"] == module.Ten);
            var paged = Get("api/v1/PhanMems?pageSize=2&sort=Id");
            // With paging, ToTalRow counts every PhanMem row, modules included, while the page
            // itself holds only pageSize rows.
            Assert.Equal(NDContext.PhanMems.Count(), (int)paged["ToTalRow"]);
            Assert.Equal(2, paged["ApiPhanMems"].Count());

            var edited = Get("api/v1/PhanMems/" + module.Id);
            edited["MoTa"] = "changed";
            Put("api/v1/PhanMems/" + module.Id, edited);
            Assert.Equal("changed", NDContext.PhanMems.Single(module.Id).MoTa);
            // Deletion is a POST to XoaPhanMem with the whole entry as body, not an HTTP DELETE.
            Post("api/v1/PhanMems/XoaPhanMem", edited);
            Assert.Null(NDContext.PhanMems.Single(module.Id));

            var missing = Send("GET", "api/v1/PhanMems/" + module.Id);
            // Reading a deleted id gives status 500 with the not-found message in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, missing.Status);
            Assert.Contains("Không tìm được phần mềm", missing.Text);
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/PhanMems", new { Ten = "", Loai = "app" }).Status);
        }
    }
}
