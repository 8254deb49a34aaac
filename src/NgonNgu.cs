/*
 * Holds one NgonNgu table row, mapped by property name; Insert leaves out Id and then sets it to
 * the new key.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// A language.
    /// </summary>
    public partial class NgonNgu : NDEntity
    {
        public int? Id { get; set; }
        public string Ten { get; set; }
        public string KyHieu { get; set; }
        public bool KichHoat { get; set; }
        /// <summary>
        /// Insert stamps it with now only when null; Update leaves a null one out, so the stored
        /// value stays.
        /// </summary>
        public DateTime? CreatedOn { get; set; }
    }
}
