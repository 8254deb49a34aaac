/*
 * Runs one SQL query that returns a user's work groups sorted by Id.
 */
using System.Collections.Generic;

namespace QUADARIO.Security
{
    public class NhomLamViecTable : NDTable<NhomLamViec>
    {
        /// <summary>
        /// The work groups of the user (through NguoiDungThamGiaNhom).
        /// </summary>
        public IEnumerable<NhomLamViec> LayDanhSachNhomLamViecTheoNguoiDung(int? nguoiDungId)
        {
            // A null id returns an empty list without querying.
            if (nguoiDungId == null)
                return new List<NhomLamViec>();
            // IN yields each group once, even when the user has duplicate membership rows for it.
            return Query("SELECT nlv.* FROM NhomLamViec nlv WHERE nlv.Id IN (SELECT t.NhomLamViecId FROM NguoiDungThamGiaNhom t WHERE t.NguoiDungId = @0) ORDER BY nlv.Id", nguoiDungId);
        }
    }
}
