/*
 * Carries one link row as three nullable ids, with the NguoiDung and NhomLamViec objects typed
 * only as the base ApiEntity, so any subtype can be attached.
 */
using QUADARIO.Base.Rest.v1;
using QUADARIO.Security;
using System.Web;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiNguoiDungThamGiaNhom : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public int? Id { get; set; }
        public int? NguoiDungId { get; set; }
        public int? NhomLamViecId { get; set; }

        public QUADARIO.Base.Rest.v1.ApiEntity NguoiDung { get; set; }
        public QUADARIO.Base.Rest.v1.ApiEntity NhomLamViec { get; set; }
    }
}
