/*
 * Web API controller that builds and saves a grid of permissions: which users and groups (the
 * "DoiTuongSuDung" side) get which ChucNang or PhanMem entries on one target object.
 * GetDoiTuongSuDung returns a blank grid with every cell's ChoPhep set to null. Get(id,
 * controllerName) rebuilds the saved grid from PhanQuyen rows and records the target on first
 * view. Post replaces every row for the target with the grid it receives. The grid's columns come
 * from ChucNangs, except for a PhanMem target whose Loai is not "module", where they come from
 * PhanMems with Loai 'function'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using HRM.Domain;
using QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class XemPhanQuyenController : BaseApiController
    {
        /// <summary>
        /// Lists raw PhanQuyen rows. NDFilter turns the filter text into a where clause plus
        /// positional args. With pageSize, page 2 and pageSize 20 ask Paged for the second block of
        /// 20, and its total count is discarded. Without pageSize, every matching row comes back in
        /// one list.
        /// </summary>
        [HttpGet]
        public IEnumerable<PhanQuyen> Get(
            string expand = "",
            string filter = null,
            string sort = "CreatedOn DESC",
            int page = 1,
            int? pageSize = null)
        {
            var where = NDFilter.Where(filter, out var args);
            var results = pageSize.HasValue ? NDContext.PhanQuyens.Paged(out _, where, NDFilter.OrderBy(sort), page, pageSize.Value, args) : NDContext.PhanQuyens.All(where: where, orderBy: NDFilter.OrderBy(sort), args: args);
            return results;
        }

        /// <summary>
        /// Returns the saved permission grid for target id. controllerName selects which rows
        /// become the grid's columns, and Post uses the same rule to store them.
        /// </summary>
        [HttpGet]
        public ApiPhanQuyen Get(string id, string controllerName)
        {
            var apiphanquyen = new ApiPhanQuyen();
            PhanMem phanMem = null;
            // int.Parse throws FormatException when a PhanMem target id is not numeric.
            if(controllerName == "PhanMem")
                phanMem = NDContext.PhanMems.Single(int.Parse(id));

            //Kiem tra doi tuong duoc phan quyen da ton tai chua
            var doiTuongDuocPhanQuyens = NDContext.DoiTuongDuocPhanQuyens.All();
            DoiTuongDuocPhanQuyen doiTuongDuocPhanQuyen = new DoiTuongDuocPhanQuyen();
            // When no DoiTuongDuocPhanQuyen has this IdTuCap, one is inserted with Ten =
            // controllerName. Post later reads that Ten back as TenDoiTuongPhanQuyen to pick its
            // branch. Single throws if two records share the IdTuCap.
            if (doiTuongDuocPhanQuyens.Select(t => t.IdTuCap).Contains(id))
                doiTuongDuocPhanQuyen = NDContext.DoiTuongDuocPhanQuyens.All("IdTuCap=@0", args: id).Single();
            else {
                doiTuongDuocPhanQuyen.IdTuCap = id;
                doiTuongDuocPhanQuyen.Ten = controllerName;
                doiTuongDuocPhanQuyen.Insert();
            }

            apiphanquyen.DoiTuongDuocPhanQuyenId = id;
            // Comes from the stored record, not from controllerName. A record created earlier
            // under another name keeps that name.
            apiphanquyen.TenDoiTuongPhanQuyen = doiTuongDuocPhanQuyen.Ten;

            // Both grid branches below read these rows again to find each cell's saved ChoPhep.
            var phanQuyens = NDContext.PhanQuyens.All("DoiTuongDuocPhanQuyenId=@0", args: id);

            //Lay danh sach doi tuong su dung
            foreach (var phanQuyen in phanQuyens)
            {
                // Post stores MaDoiTuongSuDung into TenDoiTuongSuDung, so copying the stored
                // TenDoiTuongSuDung into both fields keeps the key that the cell lookup below
                // compares.
                var apiDoiTuongSuDung = new ApiDoiTuongSuDung
                {
                    Id = phanQuyen.DoiTuongSuDungId,
                    LoaiDoiTuongSuDung = phanQuyen.LoaiDoiTuongSuDung,
                    TenDoiTuongSuDung = phanQuyen.TenDoiTuongSuDung,
                    MaDoiTuongSuDung = phanQuyen.TenDoiTuongSuDung
                };

                // One row per saved cell exists for each user or group, so rows are collapsed by
                // Id. A user and a group that share an Id keep only the first one seen.
                if (apiphanquyen.ApiDoiTuongSuDungs.Count(t => t.Id == apiDoiTuongSuDung.Id) == 0)
                    apiphanquyen.ApiDoiTuongSuDungs.Add(apiDoiTuongSuDung);
            }


            // The && only reads phanMem when controllerName is "PhanMem", which is the one case
            // where it was loaded above.
            if (controllerName != "PhanMem" || (controllerName == "PhanMem" && phanMem.Loai == "module")) //Lay danh sach chuc nang
            {
                // Rows with a null DoiTuongDuocPhanQuyenId apply to every target. Other rows apply
                // only to the target bound to @0.
                var sWhere = "(DoiTuongDuocPhanQuyenId is null OR DoiTuongDuocPhanQuyenId = @0)";
                // For "Menus" nothing more is added. Other non-PhanMem names exclude Ids 1 and
                // 3135. A PhanMem module keeps only Id 3135.
                if(controllerName != "Menus" && controllerName != "PhanMem")
                    sWhere += " AND Id !=1  AND Id != 3135";
                if (controllerName == "PhanMem")
                    sWhere += " AND Id = 3135";


                var chucNangs = NDContext.ChucNangs.All(sWhere, args: id);
                var apiChucNangs = Mapper.Map<IEnumerable<ChucNang>, IEnumerable<ApiChucNang>>(chucNangs);

                // Builds every group × column pair, so 3 groups and 5 columns give 15 cells,
                // whether or not a row was saved.
                foreach (var doiTuongSuDung in apiphanquyen.ApiDoiTuongSuDungs)
                {
                    foreach (var apiChucNang in apiChucNangs)
                    {
                        var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                        {
                            ApiChucNang = apiChucNang
                        };

                        // Matches on the stored name key and the column Id. SingleOrDefault throws
                        // if two saved rows match one cell.
                        var phanQuyen =
                            phanQuyens.Where(
                                t => t.TenDoiTuongSuDung == doiTuongSuDung.TenDoiTuongSuDung && t.ChucNangId == apiChucNang.Id).SingleOrDefault();

                        // null marks a cell with no saved decision, which is different from a
                        // stored false.
                        if (phanQuyen == null)
                            apiDoiTuongSuDungVaChucNang.ChoPhep = null;
                        else
                            apiDoiTuongSuDungVaChucNang.ChoPhep = phanQuyen.ChoPhep;

                        doiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);

                    }
                }

            }
            //chuc nang la phan mem
            else
            {
                // Each PhanMem whose Loai is 'function' becomes a column. For a "form" target only
                // its children (ParentId = id) are kept. Any other Loai keeps all of them.
                var sWhere = "(Loai = 'function')";
                if(phanMem.Loai == "form")
                   sWhere += " AND (ParentId = '" + id + "')";


                var phanMems = NDContext.PhanMems.All(sWhere);
                var apiPhanMems = Mapper.Map<IEnumerable<PhanMem>, IEnumerable<ApiPhanMem>>(phanMems);

                foreach (var doiTuongSuDung in apiphanquyen.ApiDoiTuongSuDungs)
                {
                    foreach (var apiPhanMem in apiPhanMems)
                    {
                        var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                        {
                            ApiPhanMem = apiPhanMem
                        };

                        // In this branch ChucNangId holds a PhanMem Id, which matches what Post
                        // writes for PhanMem grids.
                        var phanQuyen =
                            phanQuyens.Where(
                                t => t.TenDoiTuongSuDung == doiTuongSuDung.TenDoiTuongSuDung && t.ChucNangId == apiPhanMem.Id).SingleOrDefault();

                        if (phanQuyen == null)
                            apiDoiTuongSuDungVaChucNang.ChoPhep = null;
                        else
                            apiDoiTuongSuDungVaChucNang.ChoPhep = phanQuyen.ChoPhep;

                        doiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);
                    }
                }

            }

            return apiphanquyen;
        }

        /// <summary>
        /// Builds an empty grid for the editor. Rows are every NguoiDung plus each NhomQuyen that
        /// belongs to unit donViId or is a system group. Columns are chosen by the same rule as
        /// Get(id, controllerName). No permission rows are read, so every cell starts with ChoPhep
        /// null.
        /// </summary>
        [Route("api/v1/XemPhanQuyen/GetDoiTuongSuDung")]
        [HttpGet]
        public IEnumerable<ApiDoiTuongSuDung> GetDoiTuongSuDung(string doiTuongDuocPhanQuyenId = "", string controllerName = "", int? donViId = null)
        {
            var apiDoiTuongSuDungs = new List<ApiDoiTuongSuDung>();

            // Both lists are loaded in full and filtered in memory further down.
            var nhomQuyens = NDContext.NhomQuyens.All();
            var nguoiDungs = NDContext.NguoiDungs.All();
                     
            PhanMem phanMem = null;
            if (controllerName == "PhanMem")
                phanMem = NDContext.PhanMems.Single(int.Parse(doiTuongDuocPhanQuyenId));

            // The same column rule as Get, so a grid built here lines up with what Post saves for
            // the target.
            if (controllerName != "PhanMem" || (controllerName == "PhanMem" && phanMem.Loai == "module"))
            {
                var sWhere = "(DoiTuongDuocPhanQuyenId is null OR DoiTuongDuocPhanQuyenId = @0)";
                if (controllerName != "Menus" && controllerName != "PhanMem")
                    sWhere += " AND Id !=1  AND Id != 3135";
                if (controllerName == "PhanMem")
                    sWhere += " AND Id = 3135";


                var chucNangs = NDContext.ChucNangs.All(sWhere, args: doiTuongDuocPhanQuyenId);

                var apiChucNangs = Mapper.Map<IEnumerable<ChucNang>, IEnumerable<ApiChucNang>>(chucNangs);

                foreach (var nguoiDung in nguoiDungs)
                {
                    var apiDoiTuongSuDung = new ApiDoiTuongSuDung
                    {
                        Id = nguoiDung.Id,
                        LoaiDoiTuongSuDung = "NguoiDung",
                        TenDoiTuongSuDung = nguoiDung.HoVaTenDem + " " + nguoiDung.Ten,
                        Email = nguoiDung.Email,
                        MaDoiTuongSuDung = nguoiDung.TenDangNhap
                    };

                    foreach (var apiChucNang in apiChucNangs)
                    {
                        var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                        {
                            ApiChucNang = apiChucNang,
                            ChoPhep = null
                        };

                        apiDoiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);
                    }

                    apiDoiTuongSuDungs.Add(apiDoiTuongSuDung);

                }


                // Group rows follow user rows. Groups are filtered by unit or by IsSystem; users
                // are not filtered.
                foreach (var nhomQuyen in nhomQuyens)
                {
                    if(nhomQuyen.ThuocDonViId == donViId || nhomQuyen.IsSystem)
                    {
                        var apiDoiTuongSuDung = new ApiDoiTuongSuDung
                        {
                            Id = nhomQuyen.Id,
                            LoaiDoiTuongSuDung = "NhomQuyen",
                            TenDoiTuongSuDung = nhomQuyen.Ten,
                            Email = "chuaco",
                            MaDoiTuongSuDung = nhomQuyen.Ten
                        };

                        foreach (var apiChucNang in apiChucNangs)
                        {
                            var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                            {
                                ApiChucNang = apiChucNang,
                                ChoPhep = null
                            };

                            apiDoiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);
                        }

                        apiDoiTuongSuDungs.Add(apiDoiTuongSuDung);

                    }
                   

                }

            }
            else
            {
                // Same PhanMem column selection as in Get for non-module targets.
                var sWhere = "(Loai = 'function')";
                if (phanMem.Loai == "form")
                    sWhere += " AND (ParentId = '" + doiTuongDuocPhanQuyenId + "')";
                var phanMems = NDContext.PhanMems.All(sWhere);

                var apiPhanMems = Mapper.Map<IEnumerable<PhanMem>, IEnumerable<ApiPhanMem>>(phanMems);

                foreach (var nguoiDung in nguoiDungs)
                {
                    var apiDoiTuongSuDung = new ApiDoiTuongSuDung
                    {
                        Id = nguoiDung.Id,
                        LoaiDoiTuongSuDung = "NguoiDung",
                        TenDoiTuongSuDung = nguoiDung.HoVaTenDem + " " + nguoiDung.Ten,
                        Email = nguoiDung.Email,
                        MaDoiTuongSuDung = nguoiDung.TenDangNhap
                    };

                    foreach (var apiPhanMem in apiPhanMems)
                    {
                        var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                        {
                            ApiPhanMem = apiPhanMem,
                            ChoPhep = null
                        };

                        apiDoiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);
                    }

                    apiDoiTuongSuDungs.Add(apiDoiTuongSuDung);
                }

                // Same group filter as the module branch, written as a Where clause.
                foreach (var nhomQuyen in nhomQuyens.Where(t => t.ThuocDonViId == donViId || t.IsSystem))
                {
                    var apiDoiTuongSuDung = new ApiDoiTuongSuDung
                    {
                        Id = nhomQuyen.Id,
                        LoaiDoiTuongSuDung = "NhomQuyen",
                        TenDoiTuongSuDung = nhomQuyen.Ten,
                        Email = "chuaco",
                        MaDoiTuongSuDung = nhomQuyen.Ten
                    };

                    foreach (var apiPhanMem in apiPhanMems)
                    {
                        var apiDoiTuongSuDungVaChucNang = new ApiDoiTuongSuDungVaChucNang
                        {
                            ApiPhanMem = apiPhanMem,
                            ChoPhep = null
                        };

                        apiDoiTuongSuDung.ApiDoiTuongSuDungVaChucNangs.Add(apiDoiTuongSuDungVaChucNang);
                    }

                    apiDoiTuongSuDungs.Add(apiDoiTuongSuDung);
                }
            }

            return apiDoiTuongSuDungs;
        }

        /// <summary>
        /// Returns a new, empty ApiPhanQuyen whatever id and expand are.
        /// </summary>
        [HttpGet]
        public ApiPhanQuyen Get(int? id, string expand = "")
        {
            var phanQuyen = new ApiPhanQuyen { };
            return phanQuyen;
        }

        [HttpPost]
        public ApiPhanQuyen Post([FromBody] ApiPhanQuyen apiphanquyen)
        {
            //xóa quyền cũ và ghi quyền mới trong cùng một giao dịch: lỗi giữa chừng thì quyền cũ vẫn còn
            using (var unitOfWork = new NDUnitOfWork())
            {
                // These rows are read through NDContext, but their deletes go to the unit of work,
                // so they happen together with the inserts below.
                var phanQuyens = NDContext.PhanQuyens.All("DoiTuongDuocPhanQuyenId = @0", args: apiphanquyen.DoiTuongDuocPhanQuyenId);
                foreach (var phanQuyen in phanQuyens)
                {
                    unitOfWork.Delete(phanQuyen);
                }

                PhanMem phanMem = null;
                // TenDoiTuongPhanQuyen carries the name Get copied from the target record. That
                // name picks the same branch here as controllerName did when the grid was built.
                if(apiphanquyen.TenDoiTuongPhanQuyen == "PhanMem")
                    phanMem = NDContext.PhanMems.Single(int.Parse(apiphanquyen.DoiTuongDuocPhanQuyenId));

                if(apiphanquyen.TenDoiTuongPhanQuyen != "PhanMem" || (apiphanquyen.TenDoiTuongPhanQuyen == "PhanMem" && phanMem.Loai == "module"))
                {
                    // Writes one PhanQuyen per submitted cell, including null ChoPhep, so a grid
                    // of 15 cells stores 15 rows.
                    foreach (var doiTuongSuDung in apiphanquyen.ApiDoiTuongSuDungs)
                    {

                        foreach (var doiTuongSuDungVaChucNang in doiTuongSuDung.ApiDoiTuongSuDungVaChucNangs)
                        {

                            var phanQuyen = new PhanQuyen
                            {
                                DoiTuongSuDungId = doiTuongSuDung.Id,
                                TenDoiTuongSuDung = doiTuongSuDung.MaDoiTuongSuDung,
                                LoaiDoiTuongSuDung = doiTuongSuDung.LoaiDoiTuongSuDung,
                                DoiTuongDuocPhanQuyenId = apiphanquyen.DoiTuongDuocPhanQuyenId,
                                ChucNangId = doiTuongSuDungVaChucNang.ApiChucNang.Id,
                                TenChucNang = doiTuongSuDungVaChucNang.ApiChucNang.Ten,
                                ControllerName = doiTuongSuDungVaChucNang.ApiChucNang.ControllerName,
                                ActionName = doiTuongSuDungVaChucNang.ApiChucNang.ActionName,          
                                ChoPhep = doiTuongSuDungVaChucNang.ChoPhep
                            };
                            unitOfWork.Insert(phanQuyen);

                        }
                    }
                } else
                {
                    foreach (var doiTuongSuDung in apiphanquyen.ApiDoiTuongSuDungs)
                    {

                        foreach (var doiTuongSuDungVaChucNang in doiTuongSuDung.ApiDoiTuongSuDungVaChucNangs)
                        {
                            // Looks for a ChucNang on this target whose Ten equals the PhanMem's
                            // Ten, to borrow its ControllerName and ActionName.
                            var chucNang = NDContext.ChucNangs.Single("Ten = @0 AND DoiTuongDuocPhanQuyenId = @1 ", args: new object[]{ doiTuongSuDungVaChucNang.ApiPhanMem.Ten, apiphanquyen.DoiTuongDuocPhanQuyenId });
                            var phanQuyen = new PhanQuyen
                            {
                                DoiTuongSuDungId = doiTuongSuDung.Id,
                                TenDoiTuongSuDung = doiTuongSuDung.MaDoiTuongSuDung,
                                LoaiDoiTuongSuDung = doiTuongSuDung.LoaiDoiTuongSuDung,
                                DoiTuongDuocPhanQuyenId = apiphanquyen.DoiTuongDuocPhanQuyenId,
                                ChucNangId = doiTuongSuDungVaChucNang.ApiPhanMem.Id,
                                TenChucNang = doiTuongSuDungVaChucNang.ApiPhanMem.Ten,
                            
                                ChoPhep = doiTuongSuDungVaChucNang.ChoPhep                          
                            };

                            // When the lookup yields null, the row is tagged with controller
                            // "PhanMem" and an empty action.
                            if(chucNang!=null)
                            {
                                phanQuyen.ControllerName = chucNang.ControllerName;
                                phanQuyen.ActionName = chucNang.ActionName;
                            } else
                            {
                                phanQuyen.ControllerName = "PhanMem";
                                phanQuyen.ActionName = "";
                            }


                            unitOfWork.Insert(phanQuyen);

                        }
                    }
                }
                // Reached only after every delete and insert is queued. An exception before this
                // line skips it.
                unitOfWork.Complete();
            }

            // Echoes the submitted grid unchanged. No ids or defaults are filled in.
            return apiphanquyen;
        }

        [HttpPut]
        public ApiPhanQuyen Put(int? id, [FromBody] ApiPhanQuyen apiphanquyen)
        {
            // Returns the body as given. Nothing is read or stored.
            return apiphanquyen;
        }

        [HttpDelete]
        public void Delete(int id, int DoiTuongDuocPhanQuyenId)
        {
            // Removes every saved cell of one user or group (id) on one target. Each row is
            // deleted on its own, outside a unit of work. With no match, nothing happens.
            var phanQuyens = NDContext.PhanQuyens.All("DoiTuongSuDungId=@0 AND DoiTuongDuocPhanQuyenId=@1", args: new object[] { id, DoiTuongDuocPhanQuyenId });
            foreach (var phanQuyen in phanQuyens)
            {
                phanQuyen.Delete();
            }
        }

        [HttpPost]
        [Route("api/v1/XemPhanQuyen/ThemChucNangChoDoiTuong")]
        public void ThemChucNangChoDoiTuong([FromBody] ApiChucNang ApiChucNang)
        {
            // Maps the posted ChucNang and inserts it only when IsValid is true. An invalid one is
            // dropped with no error returned to the caller.
            var chucNang = Mapper.Map<ApiChucNang, ChucNang>(ApiChucNang);

            if(chucNang.IsValid)
                chucNang.Insert();
            
        }
    }
}
