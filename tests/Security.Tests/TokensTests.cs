/*
 * Walks the token endpoints. An access code is issued and kept as a RefreshTokens row, and
 * Validate answers 401 without a token or with a malformed one. Logout given a SessionId removes
 * that session's rows and no others.
 */
using QUADARIO.Security;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class TokensTests
    {
        [Fact]
        public void AccessCodeIsStoredTokenIsCheckedAndLogoutEndsTheSession()
        {
            string code = Get("api/v1/Tokens/GetAccessCode", null).ToString();
            Assert.Matches("^[0-9a-f]{32}$", code);
            Assert.NotNull(NDContext.RefreshTokens.Single("KeyId = @0", code));
            Assert.True((bool)Get("api/Tokens/Logout", null));
            // Logout without a session leaves the issued code in place.
            Assert.NotNull(NDContext.RefreshTokens.Single("KeyId = @0", code));

            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/Tokens/Validate", null, null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/v1/Tokens/Validate", null, "not-a-token").Status);
            var valid = Get("api/v1/Tokens/Validate");
            Assert.Equal(Admin, (string)valid["userLogin"]);
            Assert.Equal("1", (string)valid["userId"]);

            string session = Unique("s"), other = Unique("s");
            // Two rows share one session and a third belongs to another, so the counts show Logout
            // deletes by session only.
            foreach (var s in new[] { session, session, other })
                NDContext.RefreshTokens.Insert(new RefreshToken { KeyId = Unique("k"), SessionId = s });
            Assert.True((bool)Send("GET", "api/Tokens/Logout", null, null, null, "SessionId=" + session).Json());
            Assert.Equal(0, NDContext.RefreshTokens.Count("SessionId = @0", session));
            Assert.Equal(1, NDContext.RefreshTokens.Count("SessionId = @0", other));
        }
    }
}
