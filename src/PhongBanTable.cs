/*
 * Finds a user's departments with one SQL query, returning each department once, ordered by Id.
 */
using System.Collections.Generic;

namespace QUADARIO.Security
{
    public class PhongBanTable : NDTable<PhongBan>
    {
        /// <summary>
        /// The departments the user works in (through NhanVien.PhongBanId).
        /// </summary>
        public IEnumerable<PhongBan> LayDanhSachPhongBanTheoNguoiDung(int? nguoiDungId)
        {
            // A null id gives an empty list, with no query run.
            if (nguoiDungId == null)
                return new List<PhongBan>();
            return Query("SELECT pb.* FROM PhongBan pb WHERE pb.Id IN (SELECT nv.PhongBanId FROM NhanVien nv WHERE nv.NguoiDungId = @0) ORDER BY pb.Id", nguoiDungId);
        }
    }
}
