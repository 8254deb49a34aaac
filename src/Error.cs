using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A logged unhandled exception (ExceptionHandlingAttribute).
    /// </summary>
    public partial class Error : NDEntity
    {
        public int? Id { get; set; }
        public string UserId { get; set; }
        public string Exception { get; set; }
        public string Message { get; set; }
        public string Everything { get; set; }
        public string IpAddress { get; set; }
        public string UserAgent { get; set; }
        public string PathAndQuery { get; set; }
        public string HttpReferer { get; set; }
        public DateTime? CreatedOn { get; set; }

        public Error()
        {
        }

        /// <summary>
        /// isNew marks a row about to be logged: it is stamped with the current time.
        /// </summary>
        public Error(bool isNew)
        {
            if (isNew)
                CreatedOn = DateTime.Now;
        }
    }
}
