// Stands in for HRM.Domain.HoSo of the HRM system's data library: a person's record (table HoSo);
// GCRecord is not null once the record is deleted.
using System;

namespace HRM.Domain
{
    public class HoSo
    {
        public Guid Oid { get; set; }
        public string Ho { get; set; }
        public string Ten { get; set; }
        public DateTime? NgaySinh { get; set; }
        public string Email { get; set; }
        public string DienThoaiDiDong { get; set; }
        public string CMND { get; set; }
        public DateTime? NgayCap { get; set; }
        public int? GCRecord { get; set; }
    }
}
