// Stands in for HRM.Domain.ThongTinNhanVien of the HRM system's data library: an employee's job data
// (table ThongTinNhanVien), ChucVu being the Oid of the position.
using System;

namespace HRM.Domain
{
    public class ThongTinNhanVien
    {
        public Guid Oid { get; set; }
        public Guid? ChucVu { get; set; }
    }
}
