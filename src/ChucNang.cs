namespace QUADARIO.Security
{
    /// <summary>
    /// A function (controller action) of a target of rights.
    /// </summary>
    public partial class ChucNang : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string MoTa { get; set; }
        public string DoiTuongDuocPhanQuyenId { get; set; }

        /// <summary>
        /// A function can be saved only with a name.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrWhiteSpace(Ten); }
        }
    }
}
