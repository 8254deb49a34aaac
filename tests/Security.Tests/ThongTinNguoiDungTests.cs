/*
 * Exercises the profile endpoints through the TestHost helpers. Each test inserts a NguoiDung with
 * a fresh address from NguoiDungsListTests.Mail, reads its profile with that user's token, edits
 * the returned JObject and posts it back, then checks the stored row through NDContext. The number
 * at the end of the update route decides whether MatKhau is replaced, and the second test also
 * checks calls made without a token or with another user's token.
 */
using Newtonsoft.Json.Linq;
using PSC.UseFul;
using QUADARIO.Security;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ThongTinNguoiDungTests
    {
        [Fact]
        public void ProfileIsReadAndUpdatedWithANewPassword()
        {
            string email = NguoiDungsListTests.Mail();
            // The password is stored in its AsEncodeMD5 form, so later checks compare against the
            // same encoding.
            int id = new NguoiDung { Ten = "Hồ sơ", Email = email, DonViId = 1, MatKhau = "cu".AsEncodeMD5() }.Insert();
            var me = (JObject)Get("api/v1/profile/info", Token(email));
            Assert.Equal(id, (int)me["Id"]);

            me["Ten"] = "Hồ sơ mới";
            me["MatKhau"] = "moi";
            // With route value 1, the plain "moi" sent in MatKhau is expected to be stored
            // encoded, as the assertions below check.
            Post("api/v1/profile/update/1", me, Token(email));
            var nd = NDContext.NguoiDungs.Single(id);
            Assert.Equal("Hồ sơ mới", nd.Ten);
            Assert.Equal("moi".AsEncodeMD5(), nd.MatKhau);

            // Under route 1, a null password must be rejected with status 500 and leave the
            // earlier hash unchanged.
            me["MatKhau"] = null;
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/profile/update/1", me, Token(email)).Status);
            Assert.Equal("moi".AsEncodeMD5(), NDContext.NguoiDungs.Single(id).MatKhau);
        }

        [Fact]
        public void OtherUpdatesKeepThePasswordAsSentAndNoTokenGivesAnEmptyProfile()
        {
            string email = NguoiDungsListTests.Mail();
            int id = new NguoiDung { Ten = "Hồ sơ", Email = email, DonViId = 1, MatKhau = "cu".AsEncodeMD5() }.Insert();
            var me = (JObject)Get("api/v1/profile/info", Token(email));
            me["SoDT"] = "0900";
            // With route value 0, the MatKhau sent back from the profile is kept as it was, so the
            // old hash stays.
            Post("api/v1/profile/update/0", me, Token(email));
            var nd = NDContext.NguoiDungs.Single(id);
            Assert.Equal("0900", nd.SoDT);
            Assert.Equal("cu".AsEncodeMD5(), nd.MatKhau);

            Assert.Null((string)Get("api/v1/profile/info", null)["Email"]);
            me["Ten"] = "Người khác";
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/v1/profile/update/0", me, null).Status);
            string other = NguoiDungsListTests.Mail();
            new NguoiDung { Email = other, DonViId = 1 }.Insert();
            Assert.Equal(HttpStatusCode.Forbidden, Send("POST", "api/v1/profile/update/0", me, Token(other)).Status);
            Assert.Equal("Hồ sơ", NDContext.NguoiDungs.Single(id).Ten);
        }
    }
}
