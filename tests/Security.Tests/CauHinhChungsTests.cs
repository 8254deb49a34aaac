/*
 * Checks the common-settings API over HTTP. Posting a setting of the same Loai again leaves one
 * row per unit, or one row with no unit. A unit's row is listed, read and edited. The per-unit and
 * default lookups fall back to the unit-less row once the unit's own row is deleted. The steps
 * must run in this order, because each assertion reads rows that earlier calls created.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class CauHinhChungsTests
    {
        [Fact]
        public void UnitSettingReplacesTheOldOneAndFallsBackToTheDefault()
        {
            string tenDonVi = Unique("Đơn vị");
            Post("api/v1/CauHinhChungs", new { Loai = "ThoiGianLamViec", GiaTri = "mặc định" });
            Post("api/v1/CauHinhChungs", new { Loai = "ThoiGianLamViec", GiaTri = "mặc định mới" });
            // The second unit-less post replaced the first, so exactly one row has DonViId NULL.
            // Its Id is kept as the fallback expected at the end.
            Assert.Equal(1, NDContext.CauHinhChungs.Count("DonViId IS NULL"));
            int macDinh = NDContext.CauHinhChungs.Single("DonViId IS NULL").Id.Value;
            int donVi = new PhongBan { Ten = tenDonVi, Loai = "donvi" }.Insert();
            Post("api/v1/CauHinhChungs", new { Loai = "ThoiGianLamViec", DonViId = donVi, GiaTri = "a" });
            Post("api/v1/CauHinhChungs", new { Loai = "ThoiGianLamViec", DonViId = donVi, GiaTri = "b" });

            // The filter is a raw condition escaped into the query string. A ToTalRow of 1 shows
            // that posting "b" replaced "a" for the unit instead of adding a row.
            var list = Get("api/v1/CauHinhChungs?pageSize=10&filter=" + Uri.EscapeDataString("DonViId = " + donVi));
            Assert.Equal(1, (int)list["ToTalRow"]);
            var item = list["ApiCauHinhChungs"].Single();
            Assert.Equal("b", (string)item["GiaTri"]);
            Assert.Equal(tenDonVi, (string)item["DonVi"]["Ten"]);
            int id = (int)item["Id"];
            Assert.Contains(Get("api/v1/CauHinhChungs")["ApiCauHinhChungs"], t => (int)t["Id"] == id);
            var row = (JObject)Get("api/v1/CauHinhChungs/" + id);
            row["GiaTri"] = "c";
            Put("api/v1/CauHinhChungs/" + id, row);

            string theoDonVi = "api/v1/cauhinhchungs/GetCauHinhTheoDonVi?donviid=", macDinhCua = "api/v1/CauHinhChungs/GetCauHinhDefault?donviId=";
            Assert.Equal("c", (string)Get(theoDonVi + donVi, null)["GiaTri"]);
            // With a unit, GetCauHinhDefault returns that unit's own row. Without one, it returns
            // the latest unit-less value posted.
            Assert.Equal(id, (int)Get(macDinhCua + donVi)["Id"]);
            Assert.Equal("mặc định mới", (string)Get(macDinhCua)["GiaTri"]);

            Delete("api/v1/CauHinhChungs/" + id);
            Assert.Null(NDContext.CauHinhChungs.Single(id));
            // Once the unit's row is gone, both lookups for the unit return the unit-less row
            // saved in macDinh.
            Assert.Equal(macDinh, (int)Get(theoDonVi + donVi, null)["Id"]);
            Assert.Equal(macDinh, (int)Get(macDinhCua + donVi)["Id"]);
        }
    }
}
