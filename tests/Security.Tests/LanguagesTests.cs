/*
 * Tests languages and translations. A new language gets a copy of each template key with an empty
 * translation. The active language's strings are served through Localization. Language CRUD and
 * DeleteList are exercised, and a translation key must be unique within a language, with a rename
 * applied in every language.
 */
using QUADARIO.Security;
using System;
using System.Linq;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class LanguagesTests
    {
        [Fact]
        public void NewLanguageGetsTheTemplateKeysAndTheActiveOneServesItsStrings()
        {
            string key = Unique("k"), ten = Unique("Tiếng");
            // The key is inserted under language 5. After the new language is created, a row with
            // the same key but empty text appears for the new id.
            new BanDich { TuKhoa = key, Dich = "Xin chào", NgonNguId = 5 }.Insert();
            // Every language is deactivated first, so the one created with KichHoat true is the
            // only active language and Localization serves its strings.
            NDContext.Execute("UPDATE NgonNgu SET KichHoat = 0");
            int id = (int)Post("api/v1/NgonNgus", new { Ten = ten, KyHieu = "en", KichHoat = true })["Id"];
            var copy = NDContext.BanDichs.All("TuKhoa = @0 AND NgonNguId = @1", null, 0, key, id).Single();
            Assert.Equal("", copy.Dich);
            Put("api/v1/BanDichs/" + copy.Id, new { copy.Id, TuKhoa = key, Dich = "Hello", NgonNguId = id });
            Get("api/v1/Localization"); // the cache hands back the previous build once
            Assert.Equal("Hello", (string)Get("api/v1/Localization")[key]);

            var list = Get("api/v1/NgonNgus?filter=" + Uri.EscapeDataString("Ten = '" + ten + "'"));
            Assert.Equal(1, (int)list["TotalRow"]);
            Assert.True((bool)list["apiNgonNgus"][0]["KichHoat"]);
            Put("api/v1/NgonNgus/" + id, new { Id = id, Ten = ten + "!", KyHieu = "en" });
            Assert.Equal(ten + "!", (string)Get("api/v1/NgonNgus/" + id)["Ten"]);
            Delete("api/v1/NgonNgus/" + id);
            // Once deleted, fetching the language returns 500.
            Assert.Equal(500, (int)Send("GET", "api/v1/NgonNgus/" + id).Status);
            // A second language with the same name is removed through DeleteList. The count by
            // name then shows that both are gone.
            var other = Post("api/v1/NgonNgus", new { Ten = ten, KyHieu = "fr" });
            Post("api/v1/NgonNgus/DeleteList", new[] { other });
            Assert.Equal(0, NDContext.NgonNgus.Count("Ten = @0", ten));
        }

        [Fact]
        public void TranslationKeyIsUniquePerLanguageAndRenamedInEveryLanguage()
        {
            string key = Unique("k"), key2 = Unique("k");
            // Language ids 900 and 901 are used as given; no NgonNgu rows are created for them
            // here.
            var vi = Post("api/v1/BanDichs", new { TuKhoa = key, Dich = "Một", NgonNguId = 900 });
            var en = Post("api/v1/BanDichs", new { TuKhoa = key, Dich = "One", NgonNguId = 901 });
            var dup = Send("POST", "api/v1/BanDichs", new { TuKhoa = key, Dich = "x", NgonNguId = 900 });
            // A second row with the same key in language 900 is refused with this status and
            // message.
            Assert.Equal("500 Trùng từ khóa", (int)dup.Status + " " + dup.Text);

            vi["TuKhoa"] = key2;
            Put("api/v1/BanDichs/" + vi["Id"], vi);
            Assert.Equal(2, (int)Get("api/v1/BanDichs?filter=" + Uri.EscapeDataString("TuKhoa = '" + key2 + "'"))["TotalRow"]);
            Assert.Equal(key2, (string)Get("api/v1/BanDichs/" + en["Id"])["TuKhoa"]);
            Delete("api/v1/BanDichs/" + vi["Id"]);
            Post("api/v1/BanDichs/DeleteList", new[] { en });
            Assert.Equal(0, NDContext.BanDichs.Count("TuKhoa = @0", key2));
        }
    }
}
