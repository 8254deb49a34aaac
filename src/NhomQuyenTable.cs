using System.Collections.Generic;

namespace QUADARIO.Security
{
    public class NhomQuyenTable : NDTable<NhomQuyen>
    {
        /// <summary>
        /// The permission groups of the user (through NguoiDungThuocNhomQuyen).
        /// </summary>
        public IEnumerable<NhomQuyen> LayDanhSachNhomQuyenTheoNguoiDung(int? nguoiDungId)
        {
            if (nguoiDungId == null)
                return new List<NhomQuyen>();
            return Query("SELECT nq.* FROM NhomQuyen nq WHERE nq.Id IN (SELECT t.NhomQuyenId FROM NguoiDungThuocNhomQuyen t WHERE t.NguoiDungId = @0) ORDER BY nq.Id", nguoiDungId);
        }

        /// <summary>
        /// The permission groups of the user with this e-mail (compared without case).
        /// </summary>
        public IEnumerable<NhomQuyen> LayDanhSachNhomQuyenTheoNguoiDung(string email)
        {
            if (string.IsNullOrEmpty(email))
                return new List<NhomQuyen>();
            return Query(@"SELECT nq.* FROM NhomQuyen nq WHERE nq.Id IN (SELECT t.NhomQuyenId FROM NguoiDungThuocNhomQuyen t
                JOIN NguoiDung nd ON nd.Id = t.NguoiDungId WHERE LOWER(nd.Email) = LOWER(@0)) ORDER BY nq.Id", email);
        }
    }
}
