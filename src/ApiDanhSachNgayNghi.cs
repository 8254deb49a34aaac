/*
 * ApiEntity data shape with an Id, TenKyNghi, an optional ThoiGianBatDau and ThoiGianKetThuc pair
 * and an optional DonViId; no rule here relates the two dates.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiDanhSachNgayNghi : NDTool.ApiEntity
    {
        #region Getter/Setter
        public int Id { get; set; }
        public string TenKyNghi { get; set; }
        public DateTime? ThoiGianBatDau { get; set; }
        public DateTime? ThoiGianKetThuc { get; set; }
        public int? DonViId { get; set; }
        #endregion Getter/Setter
    }
}
