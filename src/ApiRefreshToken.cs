using QUADARIO.Base.Rest.v1;
using System;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiRefreshToken : ApiEntity
    {
        /// <summary>
        /// Only Id is nullable. IssuedUtc and ExpiresUtc are plain DateTime, so an unset one holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public Nullable<int> Id { get; set; }
        /// <summary>
        /// The key to identify the token
        /// </summary>
        public string KeyId { get; set; }
        /// <summary>
        /// the user associated with this token
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// The client allowed to use this token
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// The time the token was created
        /// </summary>
        public DateTime IssuedUtc { get; set; }
        /// <summary>
        /// The time the token expires
        /// </summary>
        public DateTime ExpiresUtc { get; set; }
        /// <summary>
        /// The protected ticket used to create an access token
        /// </summary>
        public string ProtectedTicket { get; set; }
    }
   
}
