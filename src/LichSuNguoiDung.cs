using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A row of a user's history (sign-out and the like).
    /// </summary>
    public partial class LichSuNguoiDung : NDEntity
    {
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public string ThucHien { get; set; }
        public DateTime? ThoiGian { get; set; }

        public LichSuNguoiDung()
        {
        }

        /// <summary>
        /// A history row of this user at this moment; the caller sets ThucHien.
        /// </summary>
        public LichSuNguoiDung(NguoiDung nguoiDung)
        {
            NguoiDungId = nguoiDung == null ? null : nguoiDung.Id;
            ThoiGian = DateTime.Now;
        }

        /// <summary>
        /// Inserts the row and returns the number of rows written (1); Id is set.
        /// </summary>
        public override int Insert()
        {
            base.Insert();
            return 1;
        }
    }
}
