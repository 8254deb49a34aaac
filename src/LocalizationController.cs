namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Lớp Controller của hệ thống
    /// </summary>
    public class LocalizationController : BaseApiController
    {        
        /// <summary>
        /// Lấy tên dùng chung trong bản ghi file resource
        /// </summary>
        /// <returns></returns>

        [System.Web.Http.HttpGet()]
        public System.Web.Http.IHttpActionResult GetResourceStringsFromResources()
        {
            // Returns the cached resource strings exactly as SecurityCache holds them, with no
            // filtering or paging.
            return Ok(SecurityCache.Internationalization);
        }


    }


}
