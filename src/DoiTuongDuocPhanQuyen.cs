namespace QUADARIO.Security
{
    /// <summary>
    /// A target of rights.
    /// </summary>
    public partial class DoiTuongDuocPhanQuyen : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string MoTa { get; set; }
        public string IdTuCap { get; set; }
    }
}
