// Stands in for HRM.Domain.BoPhan of the HRM system's data library: a unit or department (table BoPhan),
// BoPhanCha being the Oid of its parent.
using System;

namespace HRM.Domain
{
    public class BoPhan
    {
        public Guid Oid { get; set; }
        public string TenBoPhan { get; set; }
        public string MaQuanLy { get; set; }
        public Guid? BoPhanCha { get; set; }
    }
}
