/*
 * Defines exception types carrying a numeric ErrorCode and an ErrorDescription;
 * ExceptionHandlingAttribute maps a BusinessLayerException's code to the HTTP status it returns.
 */
using System;

namespace QUADARIO.Security.Rest.v1
{
    public class CustomException : Exception
    {
        public virtual int ErrorCode { get; set; }
        public virtual string ErrorDescription { get; set; }
        public Exception ex { get; set; }
    }
    public class BusinessLayerException : CustomException
    {
        /// <summary>
        /// With no arguments the code is 500, which the exception filter answers with Internal
        /// Server Error; of all codes, only 204 changes the status.
        /// </summary>
        public BusinessLayerException(int errorCode = 500, string errorDescription = "", Exception exception = null)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            ex = exception;
        }
    }
    public class DataLayerException : CustomException
    {
        /// <summary>
        /// Unlike BusinessLayerException it takes no inner exception, so ex stays null.
        /// </summary>
        public DataLayerException(int errorCode = 500, string errorDescription = "")
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }
    }
}
