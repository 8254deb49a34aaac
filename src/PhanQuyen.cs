using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A right: a user or permission group (LoaiDoiTuongSuDung) allowed or not a function on a target.
    /// </summary>
    public partial class PhanQuyen : NDEntity
    {
        public int? Id { get; set; }
        public int? DoiTuongSuDungId { get; set; }
        public string TenDoiTuongSuDung { get; set; }
        public string LoaiDoiTuongSuDung { get; set; }
        public string DoiTuongDuocPhanQuyenId { get; set; }
        public int? ChucNangId { get; set; }
        public string TenChucNang { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public bool? ChoPhep { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
