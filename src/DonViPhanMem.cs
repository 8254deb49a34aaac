namespace QUADARIO.Security
{
    /// <summary>
    /// An app enabled for a unit (no table: only mapped).
    /// </summary>
    public partial class DonViPhanMem : NDEntity
    {
        public int? Id { get; set; }
        public int? DonViId { get; set; }
        public int? AppId { get; set; }
    }
}
