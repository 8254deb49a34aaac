/*
 * Shows how errors reach the client and the Error table. A BusinessLayerException returns its own
 * message as the body, while another exception is replaced by a fixed text. Both requests carry
 * the same query marker, so their logged rows can be found by PathAndQuery. The rows are checked
 * for user, exception type, message and path.
 */
using QUADARIO.Security;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class ErrorsTests
    {
        [Fact]
        public void BusinessErrorsShowTheirDescriptionOthersAFixedMessageAndBothAreLogged()
        {
            // The marker tags both requests so their Error rows can be selected apart from all
            // others.
            string query = "?t=" + Unique("e").Replace(" ", "");
            var business = Send("POST", "api/v1/ChucVus" + query, new { Ten = "" });
            Assert.Equal(HttpStatusCode.InternalServerError, business.Status);
            Assert.Equal("Vui lòng nhập tên", business.Text);

            // "#" is not valid base64, so decoding throws FormatException. With a null token the
            // row is logged under the not-logged-in user text.
            var other = Send("POST", "api/v1/users/uploadimagesbase64" + query, new { photo = "data:image/png;base64,#", thumuc = "img" }, null);
            Assert.Equal(HttpStatusCode.InternalServerError, other.Status);
            Assert.Equal("Không kết nối được máy chủ", other.Text);

            // The rows are ordered by Id, so errors[0] is the ChucVus request, which was sent
            // first.
            var errors = new NDTable<Error>().All("PathAndQuery LIKE @0", "Id", 0, "%" + query).ToList();
            Assert.Equal(2, errors.Count);
            Assert.Equal(Admin, errors[0].UserId);
            Assert.Equal("QUADARIO.Security.Rest.v1.BusinessLayerException", errors[0].Exception);
            Assert.EndsWith("Vui lòng nhập tên", errors[0].Message);
            Assert.Equal("/api/v1/ChucVus" + query, errors[0].PathAndQuery);
            Assert.Equal("Chưa đăng nhập", errors[1].UserId);
            Assert.Equal("System.FormatException", errors[1].Exception);
        }
    }
}
