// Stands in for HRM.Domain.NhanVien of the HRM system's data library: an employee (table NhanVien);
// its Oid is the Oid of its HoSo and ThongTinNhanVien rows, TinhTrang the Oid of a TinhTrang row.
using System;

namespace HRM.Domain
{
    public class NhanVien
    {
        public Guid Oid { get; set; }
        public Guid? BoPhan { get; set; }
        public Guid? TinhTrang { get; set; }
    }
}
