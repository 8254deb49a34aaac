/*
 * Covers the XemPhanQuyen endpoints that list, save and delete the rights of one object for users
 * and groups. GetDoiTuongSuDung returns subjects, each with ApiDoiTuongSuDungVaChucNangs entries.
 * The tests set ChoPhep on those entries, post them back through Save, and check the result in the
 * matrix route and in the PhanQuyens rows. An object is a random id with functions added through
 * ThemChucNangChoDoiTuong, a PhanMem form whose child rows of Loai function act as its functions,
 * or a Menu_ id whose rights set the An flags of the menu tree.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Linq;
using System.Net;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class XemPhanQuyenTests
    {
        /// <summary>
        /// Posts the full subject list for one object; ten is sent as TenDoiTuongPhanQuyen, where
        /// the tests pass the controller name.
        /// </summary>
        private static void Save(string obj, string ten, params object[] subjects)
        {
            Post("api/v1/XemPhanQuyen", new { DoiTuongDuocPhanQuyenId = obj, TenDoiTuongPhanQuyen = ten, ApiDoiTuongSuDungs = subjects });
        }

        /// <summary>
        /// Builds a subject in the shape Save posts, with a single entry for function Id 1 and the
        /// given ChoPhep.
        /// </summary>
        private static object Subject(int? id, string loai, string ma, bool choPhep)
        {
            return new { Id = id, LoaiDoiTuongSuDung = loai, MaDoiTuongSuDung = ma, ApiDoiTuongSuDungVaChucNangs = new[] { new { ApiChucNang = new { Id = 1 }, ChoPhep = choPhep } } };
        }

        [Fact]
        public void RightsOfAnObjectAreListedSavedAndDeleted()
        {
            // A random id of 100000 or more makes a clash with objects from earlier runs unlikely.
            string obj = new Random().Next(100000, int.MaxValue).ToString(), ten = Unique("cn");
            Post("api/v1/XemPhanQuyen/ThemChucNangChoDoiTuong", new { Ten = ten, DoiTuongDuocPhanQuyenId = obj });
            // A blank name must add no function, so the query below finds exactly one.
            Post("api/v1/XemPhanQuyen/ThemChucNangChoDoiTuong", new { Ten = " ", DoiTuongDuocPhanQuyenId = obj });
            var chucNang = NDContext.ChucNangs.All("DoiTuongDuocPhanQuyenId = @0", null, 0, obj).Single();
            Assert.Equal(ten, chucNang.Ten);

            var nhom = new NhomQuyen { Ten = Unique("nq"), ThuocDonViId = 1 };
            var other = new NhomQuyen { Ten = Unique("nq"), ThuocDonViId = 999 };
            nhom.Insert();
            other.Insert();
            // donViId=1 limits groups to unit 1, so other, with ThuocDonViId 999, must be absent
            // while group 1 and the new group appear.
            var subjects = Get("api/v1/XemPhanQuyen/GetDoiTuongSuDung?controllerName=Quyen&donViId=1&doiTuongDuocPhanQuyenId=" + obj);
            Func<string, int?, JToken> find = (loai, id) => subjects.SingleOrDefault(s => (string)s["LoaiDoiTuongSuDung"] == loai && (int?)s["Id"] == id);
            JToken admin = find("NguoiDung", 1), group = find("NhomQuyen", nhom.Id);
            Assert.Equal("admin", (string)admin["MaDoiTuongSuDung"]);
            Assert.NotNull(find("NhomQuyen", 1));
            Assert.Null(find("NhomQuyen", other.Id));
            // A group's entries come from the object's own functions, so the one added above is
            // present and Id 1 is not.
            var functions = group["ApiDoiTuongSuDungVaChucNangs"].Select(f => (int)f["ApiChucNang"]["Id"]).ToList();
            Assert.Contains(chucNang.Id.Value, functions);
            Assert.DoesNotContain(1, functions);

            foreach (var f in admin["ApiDoiTuongSuDungVaChucNangs"]) f["ChoPhep"] = true;
            foreach (var f in group["ApiDoiTuongSuDungVaChucNangs"]) f["ChoPhep"] = false;
            // Admin is saved as allowed and the group as denied; the matrix below maps each
            // subject type to its ChoPhep on the new function.
            Save(obj, "Quyen", admin, group);

            Func<JToken, bool?> choPhep = s => (bool?)s["ApiDoiTuongSuDungVaChucNangs"].Single(f => (int)f["ApiChucNang"]["Id"] == chucNang.Id)["ChoPhep"];
            var matrix = Get("api/v1/XemPhanQuyen/" + obj + "?controllerName=Quyen");
            Assert.Equal("Quyen", (string)matrix["TenDoiTuongPhanQuyen"]);
            var saved = matrix["ApiDoiTuongSuDungs"].ToDictionary(s => (string)s["LoaiDoiTuongSuDung"], choPhep);
            Assert.Equal(true, saved["NguoiDung"]);
            Assert.Equal(false, saved["NhomQuyen"]);
            // an entry without its function fails the save, and the rights saved before stay
            var broken = new { nhom.Id, LoaiDoiTuongSuDung = "NhomQuyen", MaDoiTuongSuDung = nhom.Ten, ApiDoiTuongSuDungVaChucNangs = new[] { new { ChoPhep = true } } };
            var failed = Send("POST", "api/v1/XemPhanQuyen", new { DoiTuongDuocPhanQuyenId = obj, TenDoiTuongPhanQuyen = "Quyen", ApiDoiTuongSuDungs = new object[] { admin, broken } });
            Assert.Equal(HttpStatusCode.InternalServerError, failed.Status);
            // The two rows are the admin and group rights from the earlier save.
            Assert.Equal(2, NDContext.PhanQuyens.Count("DoiTuongDuocPhanQuyenId = @0", obj));

            // Deleting the group's rights for obj leaves only user 1 in the matrix.
            Delete("api/v1/XemPhanQuyen/" + nhom.Id + "?DoiTuongDuocPhanQuyenId=" + obj);
            matrix = Get("api/v1/XemPhanQuyen/" + obj + "?controllerName=Quyen");
            Assert.Equal(1, (int)matrix["ApiDoiTuongSuDungs"].Single()["Id"]);
            // A single DoiTuongDuocPhanQuyens row with IdTuCap equal to obj is expected to remain.
            Assert.Equal(1, NDContext.DoiTuongDuocPhanQuyens.Count("IdTuCap = @0", obj));
        }

        [Fact]
        public void RightsOfASoftwareFormAreGivenOnItsFunctions()
        {
            var form = new PhanMem { Ten = Unique("form"), Loai = "form" };
            form.Insert();
            var function = new PhanMem { Ten = Unique("fn"), Loai = "function", ParentId = form.Id };
            function.Insert();
            string obj = form.Id.ToString();
            NhomQuyen nhom = new NhomQuyen { Ten = Unique("nq"), ThuocDonViId = 1 }, other = new NhomQuyen { Ten = Unique("nq"), ThuocDonViId = 999 };
            nhom.Insert();
            other.Insert();
            // For a form, groups are again limited to unit 1.
            var groups = Get("api/v1/XemPhanQuyen/GetDoiTuongSuDung?controllerName=PhanMem&donViId=1&doiTuongDuocPhanQuyenId=" + obj)
                .Where(s => (string)s["LoaiDoiTuongSuDung"] == "NhomQuyen").Select(s => (int)s["Id"]).ToList();
            Assert.Contains(nhom.Id.Value, groups);
            Assert.DoesNotContain(other.Id.Value, groups);
            // Without donViId, the admin user is still listed, and its only entry is the child
            // function, exposed through ApiPhanMem.
            var admin = Get("api/v1/XemPhanQuyen/GetDoiTuongSuDung?controllerName=PhanMem&doiTuongDuocPhanQuyenId=" + obj)
                .Single(s => (string)s["LoaiDoiTuongSuDung"] == "NguoiDung" && (int)s["Id"] == 1);
            var entry = admin["ApiDoiTuongSuDungVaChucNangs"].Single();
            Assert.Equal(function.Ten, (string)entry["ApiPhanMem"]["Ten"]);
            entry["ChoPhep"] = true;
            Save(obj, "PhanMem", admin);

            // The saved row points ChucNangId at the child function rather than the form, and
            // records PhanMem as ControllerName.
            var saved = NDContext.PhanQuyens.All("DoiTuongDuocPhanQuyenId = @0", null, 0, obj).Single();
            Assert.Equal(function.Id, saved.ChucNangId);
            Assert.Equal("PhanMem", saved.ControllerName);
            entry = Get("api/v1/XemPhanQuyen/" + obj + "?controllerName=PhanMem")["ApiDoiTuongSuDungs"].Single()["ApiDoiTuongSuDungVaChucNangs"].Single();
            Assert.Equal(function.Id, (int)entry["ApiPhanMem"]["Id"]);
            Assert.True((bool)entry["ChoPhep"]);
        }

        [Fact]
        public void MenuFlagsFollowTheRightsOfTheUserAndOfItsGroups()
        {
            string email = Guid.NewGuid().ToString("n") + "@test.local";
            var nguoiDung = new NguoiDung { Email = email, TenDangNhap = email, Ten = "Menu", DonViId = 1 };
            var nhom = new NhomQuyen { Ten = Unique("nq") };
            nguoiDung.Insert();
            nhom.Insert();
            new NguoiDungThuocNhomQuyen { NguoiDungId = nguoiDung.Id, NhomQuyenId = nhom.Id }.Insert();
            // Three child menus of menu 60 start with An false; ThuTu fixes their order.
            var menus = Enumerable.Range(0, 3).Select(i => new Menu { Ten = Unique("m"), MenuChaId = 60, An = false, ThuTu = i }).ToList();
            menus.ForEach(m => m.Insert());
            // The new user's token reaches the menu tree, whose root is menu 60.
            Assert.Equal(60, (int)Get("api/v1/Menus", Token(email))["Id"]);
            object user = Subject(nguoiDung.Id, "NguoiDung", email, true), group = Subject(nhom.Id, "NhomQuyen", nhom.Ten, true);
            Save("Menu_" + menus[0].Id, "Menus", user);
            Save("Menu_" + menus[1].Id, "Menus", group);
            // Menu 0 is allowed for the user alone, menu 1 for the group alone, and menu 2 is
            // denied to both, so the expected flags are true, true, false.
            Save("Menu_" + menus[2].Id, "Menus", Subject(nguoiDung.Id, "NguoiDung", email, false), Subject(nhom.Id, "NhomQuyen", nhom.Ten, false));

            // SecurityCache.MenuTreePermission: An = the right || An, read after the rights are saved.
            var root = Get("api/v1/Menus", Token(email));
            var flags = menus.Select(m => (bool)root["DanhSachMenuCons"].Single(c => (int)c["Id"] == m.Id)["An"]);
            Assert.Equal(new[] { true, true, false }, flags);
        }
    }
}
