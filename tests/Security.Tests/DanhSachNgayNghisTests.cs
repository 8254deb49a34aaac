/*
 * Tests holidays kept per unit, with a shared list for units that have none. One holiday is tied
 * to a unit and another has no DonViId. GetDSNgayNghiTheoDonVi returns the unit's own holidays, or
 * the shared ones when the unit has none. After deletion, the first unit falls back to the shared
 * list as well. A second test shows that blank names are refused on both POST and PUT.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class DanhSachNgayNghisTests
    {
        [Fact]
        public void HolidaysAreKeptPerUnitWithTheSharedListAsFallback()
        {
            // Two units are made: donVi gets its own holiday, while khac gets none, so its lookup
            // shows the fallback.
            int donVi = new PhongBan { Ten = Unique("Đơn vị"), Loai = "donvi" }.Insert();
            int khac = new PhongBan { Ten = Unique("Đơn vị"), Loai = "donvi" }.Insert();
            string ten = Unique("Quốc khánh"), chung = Unique("Tết");
            Post("api/v1/DanhSachNgayNghis", new { TenKyNghi = ten, ThoiGianBatDau = "2024-09-02", ThoiGianKetThuc = "2024-09-03", DonViId = donVi });
            // With no DonViId the holiday is shared. This one is given only a start date.
            Post("api/v1/DanhSachNgayNghis", new { TenKyNghi = chung, ThoiGianBatDau = "2025-01-28" });

            var list = Get("api/v1/DanhSachNgayNghis?pageSize=10&filter=" + Uri.EscapeDataString("DonViId = " + donVi));
            Assert.Equal(1, (int)list["ToTalRow"]);
            int id = (int)list["ApiDanhSachNgayNghis"].Single()["Id"];
            Assert.Contains(Get("api/v1/DanhSachNgayNghis")["ApiDanhSachNgayNghis"], t => (int)t["Id"] == id);
            var row = (JObject)Get("api/v1/DanhSachNgayNghis/" + id);
            // The date-only end "2024-09-03" reads back as midnight of that day.
            Assert.Equal(new DateTime(2024, 9, 3), (DateTime)row["ThoiGianKetThuc"]);
            row["TenKyNghi"] = ten + " mới";
            Put("api/v1/DanhSachNgayNghis/" + id, row);

            string perUnit = "api/v1/danhsachngaynghis/GetDSNgayNghiTheoDonVi?donviid=";
            Assert.Equal(ten + " mới", (string)Get(perUnit + donVi, null).Single()["TenKyNghi"]);
            var shared = Get(perUnit + khac, null);
            Assert.Contains(shared, t => (string)t["TenKyNghi"] == chung);
            // Every row returned for khac has a null DonViId, so only shared holidays reach a unit
            // without its own.
            Assert.All(shared, t => Assert.Equal(JTokenType.Null, t["DonViId"].Type));

            Delete("api/v1/DanhSachNgayNghis/" + id);
            Assert.Null(NDContext.DanhSachNgayNghis.Single(id));
            // After the delete, donVi has no holidays of its own, so its list is textually
            // identical to khac's.
            Assert.Equal(shared.ToString(), Get(perUnit + donVi, null).ToString());
        }

        [Fact]
        public void HolidayWithoutNameIsRefused()
        {
            string start = "2024-05-01";
            var post = Send("POST", "api/v1/DanhSachNgayNghis", new { TenKyNghi = " ", ThoiGianBatDau = start });
            Assert.Equal(HttpStatusCode.InternalServerError, post.Status);
            Assert.Equal("Vui lòng nhập tên kỳ nghỉ", post.Text);
            // The row is inserted directly so there is one to send the refused PUT against.
            int id = new DanhSachNgayNghi { TenKyNghi = Unique("Lễ") }.Insert();
            var put = Send("PUT", "api/v1/DanhSachNgayNghis/" + id, new { Id = id, TenKyNghi = "" });
            Assert.Equal(HttpStatusCode.InternalServerError, put.Status);
            Assert.Equal("Vui lòng nhập tên kỳ nghỉ", put.Text);
            // TenKyNghi is still set, so the refused PUT did not blank it.
            Assert.NotNull(NDContext.DanhSachNgayNghis.Single(id).TenKyNghi);
        }
    }
}
