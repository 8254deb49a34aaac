/*
 * Plain data row; unlike the other fields, IssuedUtc and ExpiresUtc are not nullable, so an unset
 * value reads as DateTime.MinValue.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A refresh token issued to a client.
    /// </summary>
    public partial class RefreshToken : NDEntity
    {
        public int? Id { get; set; }
        public string KeyId { get; set; }
        public string Subject { get; set; }
        public string ClientId { get; set; }
        public DateTime IssuedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
        public string ProtectedTicket { get; set; }
        public string SessionId { get; set; }
    }
}
