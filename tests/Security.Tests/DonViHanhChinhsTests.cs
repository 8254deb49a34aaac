/*
 * Tests the administrative-unit hierarchy. It makes a province with two districts, then checks the
 * filtered list, the nesting in GetTree and the two HTML tree endpoints. Editing, reordering
 * through UpdatePositionObjects, the per-level list, and deletion one at a time and as a list are
 * covered too. The district tokens returned by Post are sent back as request bodies, so their Id
 * and Ten fields are reused directly.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class DonViHanhChinhsTests
    {
        private const string Url = "api/v1/DonViHanhChinhs";

        [Fact]
        public void ProvinceWithDistrictsIsListedAsTreesAndManaged()
        {
            string p = Unique("Tỉnh");
            var tinh = Post(Url, new { Ten = p, Cap = "tinhthanhpho" });
            int id = (int)tinh["Id"];
            var h1 = Post(Url, new { Ten = Unique("Huyện"), Cap = "quanhuyen", ChaId = id, ThuTu = 1 });
            var h2 = Post(Url, new { Ten = Unique("Huyện"), Cap = "quanhuyen", ChaId = id, ThuTu = 2 });

            var list = Get(Url + "?filter=" + Uri.EscapeDataString("Ten = '" + p + "'"));
            Assert.Equal(1, (int)list["ToTalRow"]);
            Assert.Equal(p, (string)list["ApiDonViHanhChinhs"][0]["Ten"]);
            var node = Get(Url + "/GetTree")["DanhSachDonViHanhChinh"].Single(t => (int)t["Id"] == id);
            // The children appear in ThuTu order, 1 then 2.
            Assert.Equal(new[] { h1["Ten"], h2["Ten"] }, node["DanhSachDonViHanhChinh"].Select(t => t["Ten"]));
            // Both endpoints return markup that starts with "<ol" and holds both district names.
            // The HTML is passed as the failure message.
            foreach (string html in new[] { "/QuanLyDonViHanhChinhTree", "/DanhSachDonViTreeByParentHoSo" }.Select(a => Send("GET", Url + a + "?donviId=" + id).Text))
                Assert.True(html.Contains((string)h1["Ten"]) && html.Contains((string)h2["Ten"]) && html.StartsWith("<ol"), html);

            h1["Ten"] = Unique("Quận");
            Put(Url + "/" + h1["Id"], h1);
            Assert.Equal(h1["Ten"], Get(Url + "/" + h1["Id"])["Ten"]);
            // Posting [h2, h1] sets that order, so the per-level list for the province now gives
            // h2 first.
            Post(Url + "/UpdatePositionObjects", new[] { h2, h1 });
            Func<JToken> theoCap = () => Post(Url + "/GetDanhSachDonViHanhChinhTheoCap", new { Cap = "quanhuyen", ChaId = id });
            Assert.Equal(new[] { h2["Ten"], h1["Ten"] }, theoCap().Select(t => t["Ten"]));

            Delete(Url + "/" + h1["Id"]);
            // After h1 is deleted, only h2 is left under the province.
            Assert.Equal(new[] { h2["Id"] }, theoCap().Select(t => t["Id"]));
            Post(Url + "/XoaDanhSach", new[] { h2, tinh });
            // XoaDanhSach removed both the district and the province.
            Assert.Equal(0, NDContext.DonViHanhChinhs.Count("Id IN (@0, @1)", id, (int)h2["Id"]));
        }

        [Fact]
        public void UnitWithoutNameOrParentIsRefused()
        {
            // The first body has a blank name. The second is a phuongxa level sent without a
            // ChaId. Both are refused with 500 and a message starting "Vui lòng".
            foreach (var body in new object[] { new { Ten = " ", Cap = "tinhthanhpho" }, new { Ten = Unique("Xã"), Cap = "phuongxa" } })
            {
                var r = Send("POST", Url, body);
                Assert.Equal(500, (int)r.Status);
                Assert.StartsWith("Vui lòng", r.Text);
            }
        }
    }
}
