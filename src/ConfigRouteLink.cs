namespace QUADARIO.Security
{
    /// <summary>
    /// The links of an app.
    /// </summary>
    public partial class ConfigRouteLink : NDEntity
    {
        public int? Id { get; set; }
        public string AppName { get; set; }
        public string AppLink { get; set; }
        public string AppApiLink { get; set; }
        public bool IsSystem { get; set; }
    }
}
