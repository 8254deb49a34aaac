/*
 * Nests permission data in three levels: an ApiPhanQuyen names the object being assigned and lists
 * ApiDoiTuongSuDung entries, each of which lists pairs of an ApiChucNang and an ApiPhanMem with a
 * ChoPhep flag.
 */
using QUADARIO.Security;
using System;
using System.Collections.Generic;
using System.Web;
using QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiPhanQuyen : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiPhanQuyen()
        {
            ApiDoiTuongSuDungs = new List<ApiDoiTuongSuDung>();
        }
        public List<ApiDoiTuongSuDung> ApiDoiTuongSuDungs { get; set; }
        public string DoiTuongDuocPhanQuyenId { get; set; }
        public string TenDoiTuongPhanQuyen { get; set; }
    }
    public class ApiDoiTuongSuDung : QUADARIO.Base.Rest.v1.ApiEntity
    {
        public ApiDoiTuongSuDung()
        {
            // Both list-owning constructors start their lists empty, so entries can be appended
            // level by level without null checks.
            ApiDoiTuongSuDungVaChucNangs = new List<ApiDoiTuongSuDungVaChucNang>();
        }
        public Int32? Id { get; set; }
        public string LoaiDoiTuongSuDung { get; set; }
        public string TenDoiTuongSuDung { get; set; }
        public string Email { get; set; }

        public string MaDoiTuongSuDung { get; set; }
        public List<ApiDoiTuongSuDungVaChucNang> ApiDoiTuongSuDungVaChucNangs { get; set; }
    }
    public class ApiDoiTuongSuDungVaChucNang
    {
        public ApiChucNang ApiChucNang { get; set; }
        public ApiPhanMem ApiPhanMem { get; set; }
        /// <summary>
        /// Nullable, so a pair can be left undecided as well as set to true or false.
        /// </summary>
        public bool? ChoPhep { get; set; }
    }
}
