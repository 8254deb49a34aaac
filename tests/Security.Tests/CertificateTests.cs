/*
 * Tests the certificate-creation endpoint and how it changes a user's registration flags. User
 * inserts a fresh user and Create posts to api/CreateCertificate, as admin by default. Each test
 * then reads the NguoiDung row back to check IsRegisSinged, IsRegisSignRep and NgayDangKyNoiBo.
 * The last test shows that updating a user with a changed SoCCCD sets IsRegisSinged, while other
 * edits leave it false.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// Every user starts with IsRegisSinged false, so a test can see whether a call flipped it.
        /// Each caller passes its own SoCCCD string.
        /// </summary>
        private static int User(string soCCCD, bool signedPublic = false)
        {
            return new NguoiDung { Ten = "Ký", HoVaTenDem = "Nguyễn", Email = NguoiDungsListTests.Mail(), DonViId = 1, SoCCCD = soCCCD, IsSignedPublic = signedPublic, IsRegisSinged = false }.Insert();
        }

        private static JToken Create(int id, string commonName, string token = "admin")
        {
            // certName is "CC" followed by the user Id. The default token makes the call as admin,
            // unless a test passes another user's token.
            return Post("api/CreateCertificate", new { ndId = id, certName = "CC" + id, subjectCommonName = commonName }, token);
        }

        [Fact]
        public void CreateCertificateRegistersTheUser()
        {
            int id = User("0791");
            var r = Create(id, "Nguyễn Ký");
            Assert.Equal(200, (int)r["error_code"]);
            // message holds JSON text, so it is parsed a second time. The name comes back
            // lower-cased: for Id 42, "CC42" is returned as "cc42".
            Assert.Equal("cc" + id, (string)JToken.Parse((string)r["message"])["certName"]);
            var nd = NDContext.NguoiDungs.Single(id);
            Assert.True(nd.IsRegisSinged);
            Assert.NotNull(nd.NgayDangKyNoiBo);
        }

        [Fact]
        public void CreateCertificateRefusals()
        {
            // the e-sign server refuses: 400 and the flags are reset
            int id = User("0792");
            // Both flags are set directly first, so the 400 reply to an empty common name can be
            // seen to clear them.
            NDContext.Execute("update NguoiDung set IsRegisSinged = 1, IsRegisSignRep = 1 where Id = @0", id);
            Assert.Equal(400, (int)Create(id, "")["error_code"]);
            var nd = NDContext.NguoiDungs.Single(id);
            Assert.False(nd.IsRegisSinged);
            Assert.False(nd.IsRegisSignRep);

            // A user who already has IsSignedPublic set is refused with error_code 500.
            var r = Create(User("0793", true), "Nguyễn Ký");
            Assert.Equal(500, (int)r["error_code"]);
            Assert.Contains("chứng thư public", (string)r["message"]);
            // Id -1 matches no user.
            Assert.Contains("không đúng", (string)Create(-1, "Nguyễn Ký")["message"]);
            id = User("0796");
            // Sent with the user's own token instead of admin's, the request is refused and the
            // flag stays false.
            Assert.Contains("không được phép", (string)Create(id, "Nguyễn Ký", Token(NDContext.NguoiDungs.Single(id).Email))["message"]);
            Assert.False(NDContext.NguoiDungs.Single(id).IsRegisSinged);
        }

        [Fact]
        public void UpdateWithANewSoCCCDRegistersAgain()
        {
            int id = User("0794");
            var nd = (JObject)Get("api/v1/NguoiDungs/" + id);
            nd["Ten"] = "Ký lại";
            // Changing only Ten does not register the user.
            Put("api/v1/NguoiDungs/" + id, nd);
            Assert.False(NDContext.NguoiDungs.Single(id).IsRegisSinged);

            nd["SoCCCD"] = "0795";
            // The same record with a new SoCCCD does set IsRegisSinged.
            Put("api/v1/NguoiDungs/" + id, nd);
            Assert.True(NDContext.NguoiDungs.Single(id).IsRegisSinged);
        }
    }
}
