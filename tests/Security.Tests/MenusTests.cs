/*
 * Tests the menu tree returned for the signed-in user and the menu admin endpoints. AddMenu
 * creates a menu over HTTP and reads it back by its unique name. Node searches a returned tree at
 * any depth. Covered behaviour: ordering by ThuTu, children under linked menus left out,
 * reordering, editing, and deleting a parent with its children moved to the root.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class MenusTests
    {
        /// <summary>
        /// Reads the menu back by name, so names must be unique, hence the Unique values in every
        /// caller.
        /// </summary>
        private static Menu AddMenu(string ten, int? cha, int thuTu, string duongDan = null)
        {
            Post("api/v1/QuanLyMenu", new { Ten = ten, MenuChaId = cha, ThuTu = thuTu, DuongDan = duongDan });
            return NDContext.Menus.Single("Ten = @0", ten);
        }

        /// <summary>
        /// Finds the first node at any depth inside a DanhSachMenuCons array whose Ten matches, or
        /// null if none does. The tree's own root is never matched.
        /// </summary>
        private static JToken Node(JToken tree, string ten)
        {
            return tree.SelectTokens("$..DanhSachMenuCons[*]").FirstOrDefault(m => (string)m["Ten"] == ten);
        }

        [Fact]
        public void MenusReturnsTheTreeBelowRootForTheSignedInUser()
        {
            string a = Unique("Menu"), b = Unique("Menu");
            AddMenu(a, 60, 1);
            AddMenu(b, 60, 2);

            var tree = Get("api/v1/Menus");
            Assert.Equal(60, (int)tree["Id"]);
            var names = tree["DanhSachMenuCons"].Select(m => (string)m["Ten"]).ToList();
            // ThuTu 1 and 2 put a before b; IndexOf also fails the check when a is missing.
            Assert.True(names.IndexOf(a) >= 0 && names.IndexOf(a) < names.IndexOf(b));

            // Without a token there is no user, so no tree.
            Assert.Equal("null", Send("GET", "api/v1/Menus", null, null).Text);
        }

        [Fact]
        public void MenusLeavesOutItemsBelowAMenuThatHasALink()
        {
            // The folder has no link and the page has "/page". Only children of the folder should
            // appear in the user's tree.
            var folder = AddMenu(Unique("Folder"), 60, 90);
            var page = AddMenu(Unique("Page"), 60, 91, "/page");
            string inFolder = Unique("Item"), inPage = Unique("Item");
            AddMenu(inFolder, folder.Id, 1);
            AddMenu(inPage, page.Id, 1);

            Get("api/v1/QuanLyMenu");
            var tree = Get("api/v1/Menus");
            // The folder's child is present with its parent id, the page's child is missing, and
            // the page itself is still present.
            Assert.Equal(folder.Id, (int?)Node(tree, inFolder)?["MenuChaId"]);
            Assert.Null(Node(tree, inPage));
            Assert.NotNull(Node(tree, page.Ten));
        }

        [Fact]
        public void MenuAdminReordersAndDeleteMovesChildrenToRoot()
        {
            var parent = AddMenu(Unique("Parent"), 60, 50);
            // Create and delete both return Unauthorized without a token.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/v1/QuanLyMenu", new { Ten = parent.Ten, MenuChaId = 60 }, null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("DELETE", "api/v1/QuanLyMenu/" + parent.Id, null, null).Status);
            var a = AddMenu(Unique("A"), parent.Id, 1);
            var b = AddMenu(Unique("B"), parent.Id, 2);
            Assert.False(a.An);

            // Children of the parent come back in ThuTu order, a then b. The reversed list is then
            // posted so that list position becomes the new order: b gets 1 and a gets 2.
            var all = Get("api/v1/QuanLyMenu/GetAllMenus").Where(m => (int?)m["MenuChaId"] == parent.Id).ToList();
            Assert.Equal(new[] { a.Ten, b.Ten }, all.Select(m => (string)m["Ten"]));
            all.Reverse();
            Post("api/v1/QuanLyMenu/UpdatePositionObjects", all);
            Assert.Equal(1, NDContext.Menus.Single(b.Id).ThuTu);
            Assert.Equal(2, NDContext.Menus.Single(a.Id).ThuTu);

            // The admin tree reflects the new order under the parent.
            var tree = Get("api/v1/QuanLyMenu")["ApiMenu"];
            Assert.Equal(new[] { b.Ten, a.Ten }, Node(tree, parent.Ten)["DanhSachMenuCons"].Select(m => (string)m["Ten"]));

            var edited = Get("api/v1/QuanLyMenu/" + a.Id);
            edited["TenIcon"] = "fa-star";
            Put("api/v1/QuanLyMenu/" + a.Id, edited);
            Assert.Equal("fa-star", NDContext.Menus.Single(a.Id).TenIcon);

            // Deleting the parent removes its row and moves both children to root 60.
            Delete("api/v1/QuanLyMenu/" + parent.Id);
            Assert.Null(NDContext.Menus.Single(parent.Id));
            Assert.Equal(60, NDContext.Menus.Single(a.Id).MenuChaId);
            Assert.Equal(60, NDContext.Menus.Single(b.Id).MenuChaId);
        }
    }
}
