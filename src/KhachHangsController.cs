/*
 * Manages customer accounts stored as NguoiDung rows whose Loai is 'khachhang'. The list,
 * duplicate checks, delete and KiemTraKhachHang all add that condition, so other user types stay
 * out of reach. Post and Put check required fields for each kind of customer: IsToChuc true needs
 * Ten and NDD_Ten with optional MaSoThue, and otherwise Ten and SoCMND are needed. Both reject
 * duplicates with count queries before writing. Deleting only sets DaXoa and updates the row.
 * CheckPassword compares the encoded old password with the stored MatKhau.
 */
using QUADARIO.Base.Rest.v1;
using PSC.UseFul;
using System;
using System.Linq;
using System.Collections.Generic;
using AutoMapper;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Each action needs an authenticated caller except Post, which is marked AllowAnonymous.
    /// </summary>
    [Authorize]
    public class KhachHangsController : BaseApiController
    {

        [HttpGet]
        public Dictionary<string, object> Get(string expand = "", string filter = null, string search = null, string sort = "CreatedOn DESC", int page = 1, int pageSize = 10)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            try
            {
                var totalRow = 0;
                // The ?? "" turns a null clause into empty text, so the concatenation below never
                // starts from null.
                filter = NDFilter.Where(filter, out var args) ?? "";
                // ' and' is added only when a clause exists. For example, "Ten=@0" becomes "Ten=@0
                // and loai='khachhang'", while no filter gives " loai='khachhang'".
                filter += (string.IsNullOrWhiteSpace(filter) ? "" : " and") + " loai='khachhang'";

                // args still matches the placeholders because the appended condition is a literal,
                // not a new @n parameter.
                var data = NDContext.NguoiDungs.Paged(out totalRow, filter, NDFilter.OrderBy(sort), page, pageSize, args);
                IEnumerable<ApiNguoiDung> apingkhachhang = Mapper.Map<IEnumerable<NguoiDung>, IEnumerable<ApiNguoiDung>>(data);
                result["ApiKhachHangs"] = apingkhachhang;
                result["ToTalRow"] = totalRow;
                return result;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// With an id it maps the row fetched by key, and this lookup has no Loai check. Without an
        /// id it returns a new ApiNguoiDung with GioiTinh and QuocTich preset.
        /// </summary>
        [HttpGet]
        public ApiNguoiDung Get(int? id, string expand = "")
        {
            try
            {
                if (id.HasValue)
                {
                    NguoiDung data = NDContext.NguoiDungs.Single(id);
                    return Mapper.Map<NguoiDung, ApiNguoiDung>(data);
                }
                else return new ApiNguoiDung() { GioiTinh = true, QuocTich = "Viá»‡t Nam" };
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Passes keywork and type unchanged to NguoiDung.LayDanhSachKhachHang and returns its
        /// result as untyped objects.
        /// </summary>
        [HttpGet]
        [Route("api/v1/KhachHangs/GetThongTinKhachHang")]
        public IEnumerable<Object> Get(string keywork, string type)
        {
            try
            {
                var data = NguoiDung.LayDanhSachKhachHang(keywork, type);

                return data;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Runs without a signed-in user. Checks run in a fixed order, and the first failure throws
        /// BusinessLayerException 500, so the caller sees one error at a time. The order is:
        /// kind-specific required fields and duplicates, then DiaChi, SoDT and TenDangNhap, then
        /// TenDangNhap and Email uniqueness, and MatKhau last. Uniqueness is judged only among
        /// Loai='khachhang' rows.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public NguoiDung Post([FromBody] ApiNguoiDung apikhachhang)
        {
            try
            {
                var data = new NguoiDung();

                if (apikhachhang.IsToChuc == true)
                {

                    if (string.IsNullOrEmpty(apikhachhang.Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn tá»• chá»©c", null);
                    if (string.IsNullOrEmpty(apikhachhang.NDD_Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn ngÆ°á»i Ä‘áº¡i diá»‡n", null);


                    // MaSoThue is optional here and is checked only when given. The next query
                    // matches Ten OR MaSoThue, so a second record with an existing Ten is rejected
                    // as well, but only when a MaSoThue is supplied.
                    if (apikhachhang.MaSoThue != null)
                    {
                        var checkExitMST = NDContext.NguoiDungs.All("MaSoThue=@0 and Loai='khachhang'", null, 0, apikhachhang.MaSoThue);
                        if (checkExitMST.Count() != 0)
                        {
                            throw new BusinessLayerException(500, "MÃ£ sá»‘ thuáº¿ Ä‘Ã£ tá»“n táº¡i", null);
                        }
                    }
                    if (apikhachhang.Ten != null && apikhachhang.MaSoThue != null)
                    {
                        var checkto_chuc = NDContext.NguoiDungs.All("(Ten=@0 OR MaSoThue=@1) and Loai='khachhang'", null, 0, apikhachhang.Ten, apikhachhang.MaSoThue);
                        if (checkto_chuc.Count() != 0)
                        {
                            throw new BusinessLayerException(500, "Tá»• chá»©c nÃ y Ä‘Ã£ tá»“n táº¡i", null);
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(apikhachhang.Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p há» vÃ  tÃªn", null);
                    if (string.IsNullOrEmpty(apikhachhang.SoCMND)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p sá»‘ Ä‘á»‹nh danh", null);


                    // SoCMND was required just above, so this uniqueness check runs for every
                    // customer without IsToChuc.
                    var checkExitCMND = NDContext.NguoiDungs.All("SoCMND=@0 and Loai='khachhang'", null, 0, apikhachhang.SoCMND);
                    if (checkExitCMND.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Sá»‘ Ä‘á»‹nh danh nÃ y Ä‘Ã£ tá»“n táº¡i", null);
                    }
                    if (apikhachhang.Ten != null && apikhachhang.SoCMND != null)
                    {
                        var checkkhachhang = NDContext.NguoiDungs.All("Ten=@0 AND SoCMND=@1 and Loai='khachhang'", null, 0, apikhachhang.Ten, apikhachhang.SoCMND);
                        if (checkkhachhang.Count() != 0)
                        {
                            throw new BusinessLayerException(500, "KhÃ¡ch hÃ ng nÃ y Ä‘Ã£ tá»“n táº¡i", null);
                        }
                    }
                }

                if (string.IsNullOrEmpty(apikhachhang.DiaChi)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p Ä‘á»‹a chá»‰", null);
                if (string.IsNullOrEmpty(apikhachhang.SoDT)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p sá»‘ Ä‘iá»‡n thoáº¡i", null);

                if (string.IsNullOrEmpty(apikhachhang.TenDangNhap)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn Ä‘Äƒng nháº­p", null);


                if (apikhachhang.TenDangNhap != null)
                {
                    var checkUserName = NDContext.NguoiDungs.All("TenDangNhap=@0 and Loai='khachhang'", null, 0, apikhachhang.TenDangNhap);
                    if (checkUserName.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "TÃªn Ä‘Äƒng nháº­p Ä‘Ã£ Ä‘Æ°á»£c sá»­ dá»¥ng, vui lÃ²ng nháº­p tÃªn Ä‘Äƒng nháº­p khÃ¡c", null);
                    }
                }

                // Email is optional. An empty string is not null, so it is still compared against
                // existing rows.
                if (apikhachhang.Email != null)
                {
                    var checkEmail = NDContext.NguoiDungs.All("Email=@0 and Loai='khachhang'", null, 0, apikhachhang.Email);
                    if (checkEmail.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Email Ä‘Ã£ Ä‘Æ°á»£c sá»­ dá»¥ng, vui lÃ²ng nháº­p email khÃ¡c", null);
                    }
                }

                if (string.IsNullOrEmpty(apikhachhang.MatKhau)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p máº­t kháº©u", null);

                // Loai is forced to 'khachhang' before mapping, whatever the client sent, so the
                // new row falls under this controller's Loai-filtered queries.
                apikhachhang.Loai = "khachhang";
                data = Mapper.Map<ApiNguoiDung, NguoiDung>(apikhachhang);
                // The value Insert returns is stored as data.Id, so the returned entity carries
                // it.
                data.Id = data.Insert();
                return data;

            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        [HttpPut]
        public ApiNguoiDung Put(int? id, [FromBody] ApiNguoiDung apikhachhang)
        {
            try
            {
                apikhachhang.Id = id;
                KiemTraKhachHang(id);
                if (apikhachhang.IsToChuc == true)
                {
                    if (string.IsNullOrEmpty(apikhachhang.Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn tá»• chá»©c", null);
                    if (string.IsNullOrEmpty(apikhachhang.NDD_Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn ngÆ°á»i Ä‘áº¡i diá»‡n", null);

                    if (apikhachhang.MaSoThue != null)
                    {
                        var checkMSTupdate = NDContext.NguoiDungs.All("MaSoThue=@0 AND Id!=@1 and Loai='khachhang'", null, 0, apikhachhang.MaSoThue, apikhachhang.Id);
                        if (checkMSTupdate.Count() != 0)
                        {
                            throw new BusinessLayerException(500, "MÃ£ sá»‘ thuáº¿ Ä‘Ã£ tá»“n táº¡i", null);
                        }
                    }
                    if (apikhachhang.Ten != null && apikhachhang.MaSoThue != null)
                    {
                        var checkTo_chuc_update = NDContext.NguoiDungs.All("(Ten=@0 OR MaSoThue=@1) AND Id!=@2 and Loai='khachhang'", null, 0, apikhachhang.Ten, apikhachhang.MaSoThue, apikhachhang.Id);
                        if (checkTo_chuc_update.Count() != 0)
                        {
                            // Count() was non-zero, so FirstOrDefault returns a row, and its
                            // TenDangNhap is added to say which account already holds the Ten or
                            // MaSoThue.
                            throw new BusinessLayerException(500, "Tá»• chá»©c nÃ y Ä‘Ã£ tá»“n táº¡i vá»›i tÃªn Ä‘Äƒng nháº­p lÃ : " + checkTo_chuc_update.FirstOrDefault().TenDangNhap, null);
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(apikhachhang.Ten)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p há» vÃ  tÃªn", null);
                    if (string.IsNullOrEmpty(apikhachhang.SoCMND)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p sá»‘ Ä‘á»‹nh danh", null);

                    var checkCMNDupdate = NDContext.NguoiDungs.All("SoCMND=@0 AND Id!=@1 and Loai='khachhang'", null, 0, apikhachhang.SoCMND, apikhachhang.Id);
                    if (checkCMNDupdate.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Sá»‘ Ä‘á»‹nh danh nÃ y Ä‘Ã£ tá»“n táº¡i", null);
                    }
                    if (apikhachhang.Ten != null && apikhachhang.SoCMND != null)
                    {

                        var checkKhachHang_update = NDContext.NguoiDungs.All("Ten=@0 AND SoCMND=@1 AND Id!=@2 and Loai='khachhang'", null, 0, apikhachhang.Ten, apikhachhang.SoCMND, apikhachhang.Id);
                        if (checkKhachHang_update.Count() != 0)
                        {
                            throw new BusinessLayerException(500, "KhÃ¡ch hÃ ng nÃ y Ä‘Ã£ tá»“n táº¡i vá»›i tÃªn Ä‘Äƒng nháº­p lÃ : " + checkKhachHang_update.FirstOrDefault().TenDangNhap, null);
                        }

                    }
                }
                if (string.IsNullOrEmpty(apikhachhang.DiaChi)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p Ä‘á»‹a chá»‰", null);
                if (string.IsNullOrEmpty(apikhachhang.SoDT)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p sá»‘ Ä‘iá»‡n thoáº¡i", null);
                if (string.IsNullOrEmpty(apikhachhang.TenDangNhap)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p tÃªn Ä‘Äƒng nháº­p", null);

                // Unlike in Post, this check has no null guard, because the empty check just above
                // already guarantees a value.
                var checkUserName_update = NDContext.NguoiDungs.All("TenDangNhap=@0 and Id!=@1 and Loai='khachhang'", null, 0, apikhachhang.TenDangNhap, apikhachhang.Id);
                if (checkUserName_update.Count() != 0)
                {
                    throw new BusinessLayerException(500, "TÃªn Ä‘Äƒng nháº­p Ä‘Ã£ Ä‘Æ°á»£c sá»­ dá»¥ng, vui lÃ²ng nháº­p tÃªn Ä‘Äƒng nháº­p khÃ¡c", null);
                }
                if (apikhachhang.Email != null)
                {
                    var checkEmail_update = NDContext.NguoiDungs.All("Email=@0 and Id!=@1 and Loai='khachhang'", null, 0, apikhachhang.Email, apikhachhang.Id);
                    if (checkEmail_update.Count() != 0)
                    {
                        throw new BusinessLayerException(500, "Email Ä‘Ã£ Ä‘Æ°á»£c sá»­ dá»¥ng, vui lÃ²ng nháº­p email khÃ¡c", null);
                    }
                }
                // MatKhau is required on every update as well, so a client changing other fields
                // must send it again.
                if (string.IsNullOrEmpty(apikhachhang.MatKhau)) throw new BusinessLayerException(500, "Vui lÃ²ng nháº­p máº­t kháº©u", null);

                apikhachhang.Loai = "khachhang";
                var data = Mapper.Map<ApiNguoiDung, NguoiDung>(apikhachhang);
                // Sets the route id on the entity again after mapping.
                data.Id = id;
                data.Update();
                // Returns the request body, now with Id and Loai set, instead of reading the row
                // back.
                return apikhachhang;
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The lookup includes Loai='khachhang', so ids of other user types get the same not-found
        /// error as missing ids. The row is kept with DaXoa set to true and returned mapped.
        /// </summary>
        [HttpDelete]
        public ApiNguoiDung Delete(int? id)
        {
            try
            {
                var entity = NDContext.NguoiDungs.Single("Id=@0 and Loai='khachhang'", id);
                if (entity == null)
                    throw new BusinessLayerException(500, "Không tìm được khách hàng", null);
                entity.DaXoa = true;
                entity.Update();
                return Mapper.Map<NguoiDung, ApiNguoiDung>(entity);
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// A first pass checks every id with KiemTraKhachHang before the second pass flags any row,
        /// so one bad id stops the call before any Update. An empty list passes both loops and
        /// changes nothing.
        /// </summary>
        [HttpPost]
        [Route("api/v1/KhachHangs/DeleteList")]
        public void XoaDanhSach([FromBody] IEnumerable<ApiNguoiDung> apikhachhangs)
        {
            try
            {
                var data = Mapper.Map<IEnumerable<ApiNguoiDung>, IEnumerable<NguoiDung>>(apikhachhangs);
                foreach (var item in data)
                    KiemTraKhachHang(item.Id);
                foreach (var item in data)
                {
                    item.DaXoa = true;
                    item.Update();
                }
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Encodes MatKhauCu with TransformExtentions.AsEncodeMD5 and compares it as a string with
        /// the stored MatKhau of the row at apikhachhang.Id. It returns false on a mismatch and
        /// throws BusinessLayerException 500 when no row has that Id. This lookup does not filter
        /// on Loai.
        /// </summary>
        [HttpPost]
        [Route("api/v1/KhachHangs/CheckPassword")]
        public bool CheckPassword([FromBody] ApiNguoiDung apikhachhang)
        {
            try
            {
                string matkhaumacdinh_canhan = TransformExtentions.AsEncodeMD5(apikhachhang.MatKhauCu);
                var data = NDContext.NguoiDungs.Single(apikhachhang.Id);
                if (data != null)
                {
                    if (matkhaumacdinh_canhan == data.MatKhau) return true;

                    else
                    {
                        return false;
                    }
                }
                else throw new BusinessLayerException(500, "KhÃ´ng tÃ¬m Ä‘Æ°á»£c ngÆ°á»i dÃ¹ng", null);
            }
            catch (BusinessLayerException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //chỉ sửa, xóa người dùng là khách hàng qua các hàm của khách hàng
        private static void KiemTraKhachHang(int? id)
        {
            // A count of zero means either that no row has this Id or that the row belongs to
            // another user type, and both cases throw the same BusinessLayerException 500.
            if (NDContext.NguoiDungs.Count("Id=@0 and Loai='khachhang'", id) == 0)
                throw new BusinessLayerException(500, "Không tìm được khách hàng", null);
        }
    }
}
