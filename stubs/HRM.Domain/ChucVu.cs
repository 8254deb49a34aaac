// Stands in for HRM.Domain.ChucVu of the HRM system's data library: a position (table ChucVu).
using System;

namespace HRM.Domain
{
    public class ChucVu
    {
        public Guid Oid { get; set; }
        public string TenChucVu { get; set; }
    }
}
