using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A translation of a key word into a language.
    /// </summary>
    public partial class BanDich : NDEntity
    {
        public int? Id { get; set; }
        public string TuKhoa { get; set; }
        public string Dich { get; set; }
        public string MoTa { get; set; }
        public int? NgonNguId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
