using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A software module, form, function or app (Loai), in a tree by ParentId.
    /// </summary>
    public partial class PhanMem : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string Loai { get; set; }
        public string MoTa { get; set; }
        public int? ParentId { get; set; }
        public int? AppId { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
