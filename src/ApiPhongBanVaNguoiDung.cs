/*
 * Computes, on each read, the child units and member users of the unit identified by Id.
 * PhongBanTrucThuocs reads the cached PhongBans and marks each child with whether it has children
 * of its own; NguoiDungThuocPhongBans queries staff records for the unit, then loads the matching
 * users. A null Id makes both return empty lists.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiPhongBanVaNguoiDung : NDTool.ApiEntity
    {
        public ApiPhongBanVaNguoiDung() { }

        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        #endregion Getter/Setter

        #region level2

        #endregion level2
        /// <summary>
        /// Example: with cached units 1, 2 (parent 1) and 3 (parent 2), Id 1 returns only unit 2,
        /// with CoCon true because unit 3 names 2 as its parent. Each child costs one more scan of
        /// the cache.
        /// </summary>
        public List<ApiPhongBan> PhongBanTrucThuocs
        {
            get
            {
                if (Id != null)
                {
                    var allPhongBan = SecurityCache.PhongBans;
                    //Lấy những đơn vị trực thuộc
                    var phongbantructhuoc = allPhongBan.Where(t => t.PhongBanParentId == this.Id);
                    var apiPhongBan = Mapper.Map<IEnumerable<PhongBan>, IEnumerable<ApiPhongBan>>(phongbantructhuoc).ToList();

                    //Kiem tra đơn vị này có đơn vị nào trực thuộc nữa không
                    foreach (var item in apiPhongBan)
                    {
                        item.CoCon = allPhongBan.Where(t => t.PhongBanParentId == item.Id).Count() > 0;
                    }

                    return apiPhongBan;
                }
                return new List<ApiPhongBan>();
            }
        }
        public List<ApiNguoiDung> NguoiDungThuocPhongBans
        {
            get
            {
                if (Id != null)
                {
                    // Staff rows whose ThuocDonViId equals Id supply the NguoiDungId values used
                    // in the next query.
                    var listNhanVien = NDContext.NhanViens.All("ThuocDonViId = @0", null, 0, Id).ToList();
                    var userIds = listNhanVien.Select(x => x.NguoiDungId).ToArray();
                    // The guard keeps an empty id list from producing "Id in ()"; with ids 4 and 7
                    // the filter becomes "Id in (4,7)".
                    if (userIds.Count() > 0)
                    {
                        var nguoidungs = NDContext.NguoiDungs.All("Id in (" + string.Join(",", userIds) + ")");
                        var apiNguoiDung = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(nguoidungs);
                        return apiNguoiDung.ToList();
                    }
                }
                return new List<ApiNguoiDung>();
            }
        }


    }
}
