namespace QUADARIO.Security
{
    /// <summary>
    /// A menu entry, in a tree by MenuChaId (root Id 60).
    /// </summary>
    public partial class Menu : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string DuongDan { get; set; }
        public bool? An { get; set; }
        public int? MenuChaId { get; set; }
        public int? ThuTu { get; set; }
        public string TenIcon { get; set; }
        public string TenMenuCha { get; set; }
    }
}
