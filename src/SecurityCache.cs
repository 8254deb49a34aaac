/*
 * Serves lookup data read through NDContext (PhongBan, NguoiDung, PhanMem, Menu, PhanQuyen,
 * DonViHanhChinh, BanDich and others). Some of it is queried anew on each access, and some is held
 * for 24 hours in one named MemoryCache. Tree data is built into TreeNode graphs in one of two
 * ways. The first repeatedly moves each node under a parent found in the remaining forest. The
 * second is the recursive TaoCay/ThemNode, and either result can be rendered as nested HTML list
 * markup. KiemTraQuyen answers permission checks from PhanQuyens, and MenuTreePermission uses it
 * to build and cache a separate menu tree per signed-in email. The Clear methods drop entries by
 * key so the next cached read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.Caching;
using QUADARIO.Security;

namespace QUADARIO.Security.Rest.v1
{
    public class SecurityCache
    {
        /// <summary>
        /// A single cache instance is shared by all static members; every entry written through Add
        /// expires 24 hours after insertion.
        /// </summary>
        private static ObjectCache cache = new MemoryCache("EO.Security");
        /// <summary>
        /// Serializes the rebuilds in PhanQuyens, MenuTree, MenuTreePermission and PhanMemTree; the
        /// translation dictionary uses its own lock below.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Keys into the shared cache. MenusKey also serves as the prefix of the per-user menu
        /// keys, which ClearMenus removes by that prefix.
        /// </summary>
        public static readonly String PhongBanKey = "PhongBanKey";
        public static readonly String PhanMemKey = "PhanMemKey";
        public static readonly String NhomLamViecKey = "NhomLamViecKey";
        public static readonly String NguoiDungsKey = "NguoiDungKey";
        public static readonly String MenusKey = "Menu";
        public static readonly String PhanQuyenKey = "PhanQuyenKey";
        public static readonly String PhongBanTheoNguoiDungKey = "PhongBanTheoNguoiDungKey";
        public static readonly String NhanVienKey = "NhanVienKey"; 

        public static void Clear()
        {
            foreach (var item in cache)
                cache.Remove(item.Key);
        }
        public static void Clear(string key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// ObjectCache.Add leaves an existing live entry under the same key in place and returns
        /// false, so a rebuilt value is stored only when no entry exists. The caller still returns
        /// its freshly built value.
        /// </summary>
        private static void Add(string key, object value, DateTimeOffset expiration, CacheItemPriority priority = CacheItemPriority.Default)
        {
            var policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = expiration;
            policy.Priority = priority;
            var item = new CacheItem(key, value);
            cache.Add(item, policy);

        }

        /// <summary>
        /// This property and the plain list properties after it query NDContext on every read and
        /// bypass the cache, so repeated reads repeat the query.
        /// </summary>
        public static List<PhongBan> PhongBans
        {
            get
            {
                var result = NDContext.PhongBans.All(orderBy: "Ten").ToList();
                return result;
            }
        }
        public static IEnumerable<NhanVien> NhanViens
        {
            get
            {
                var result = NDContext.NhanViens.All();
                return result;
            }
        }

        public static Dictionary<int?, PhanMem> PhanMems
        {
            get
            {
                // Keyed by Id, so two rows with the same Id make ToDictionary throw.
                var result = NDContext.PhanMems.All(orderBy: "Ten").ToDictionary(a => a.Id);
                return result;
            }
        }

        public static List<NhomLamViec> NhomLamViecs
        {
            get
            {
                var result = NDContext.NhomLamViecs.All(orderBy: "Ten").ToList();
                return result;
            }
        }

        /// <summary>
        /// Runs one LayDanhSachPhongBanTheoNguoiDung query per NguoiDung, so the cost grows with
        /// the number of users. Entries are keyed by Email, and a later user with the same email
        /// overwrites the earlier one.
        /// </summary>
        public static Dictionary<string, IEnumerable<PhongBan>> LayDanhSachPhongBanTheoNguoiDung
        {
            get
            {
                var result = new Dictionary<string, IEnumerable<PhongBan>>();
                var dsNguoiDungs = NDContext.NguoiDungs.All();
                foreach (var nguoiDung in dsNguoiDungs)
                {
                    result[nguoiDung.Email] = NDContext.PhongBans.LayDanhSachPhongBanTheoNguoiDung(nguoiDung.Id);
                }
                return result;
            }
        }

        public static Dictionary<int?, NguoiDung> NguoiDungs
        {
            get
            {
                var result = NDContext.NguoiDungs.All(orderBy: "CreatedOn DESC").ToDictionary(a => a.Id);
                return result;
            }
        }

        public static IEnumerable<ChucVu> ChucVus
        {
            get
            {
                var result = NDContext.ChucVus.All(orderBy: "Ten");
                return result;
            }
        }

        public static IEnumerable<NhomQuyen> NhomQuyens
        {
            get
            {
                var result = NDContext.NhomQuyens.All(orderBy: "Ten");
                return result;
            }
        }

        public static IEnumerable<DonViHanhChinh> DonViHanhChinhs
        {
            get
            {
                // Ordered by ChaId, then ThuTu, so TaoCay adds siblings in ThuTu order.
                var result = NDContext.DonViHanhChinhs.All(orderBy: "[ChaId], [ThuTu]");
                return result;
            }
        }

        /// <summary>
        /// On a cache miss, loads every PhanQuyen under the shared lock and stores the list for 24
        /// hours.
        /// </summary>
        public static IEnumerable<PhanQuyen> PhanQuyens
        {
            get
            {
                var list = cache[PhanQuyenKey] as IEnumerable<PhanQuyen>;

                if (list == null)
                {
                    lock (locker)
                    {
                        list = NDContext.PhanQuyens.All();
                        Add(PhongBanKey, list, DateTime.Now.AddHours(24));
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Grants access when any PhanQuyen for this DoiTuongDuocPhanQuyenId and ChucNangId has
        /// ChoPhep true. The match is either direct, with LoaiDoiTuongSuDung "NguoiDung" and the
        /// name equal to the email, or through one of the caller's NhomQuyen, matched by Ten. A
        /// false entry never overrides a true one. For example, a user row with ChoPhep false plus
        /// a group row with ChoPhep true returns true. No matching row returns false.
        /// </summary>
        public static bool KiemTraQuyen(string doiTuongDuocPhanQuyen, int? chucNangId, string emailNguoiDangNhap, List<NhomQuyen> NhomQuyenCuaNguoiDangNhap)
        {
            var phanQuyensOfDoiTuong = PhanQuyens.Where(t => t.DoiTuongDuocPhanQuyenId == doiTuongDuocPhanQuyen && t.ChucNangId == chucNangId);
            //kiểm tra với người dùng
            var count = phanQuyensOfDoiTuong.Where(x => x.LoaiDoiTuongSuDung == "NguoiDung" && x.TenDoiTuongSuDung == emailNguoiDangNhap && x.ChoPhep.Value).Count();
            if (count != 0) return true;

            //kiểm tra với nhóm quyền
            var danhSachTenNhomQuyen = NhomQuyenCuaNguoiDangNhap.Select(t => t.Ten);
            var count2 = phanQuyensOfDoiTuong.Where(x => x.LoaiDoiTuongSuDung == "NhomQuyen" && danhSachTenNhomQuyen.Contains(x.TenDoiTuongSuDung) && x.ChoPhep.Value).Count();
            if (count2 != 0) return true;

            return false;
        }

        /// <summary>
        /// Each Menu starts as its own one-node tree. The loop moves a node under whichever tree
        /// already contains its MenuChaId and removes it from the forest; stepping i back keeps the
        /// item shifted into slot i from being skipped. Nodes whose parent is never found stay in
        /// the forest. For example, with A (Id 60, no parent) and B (Id 61, MenuChaId 60), A stays
        /// put, B moves under A, and the forest keeps only A. The result is the remaining node with
        /// Id 60, or null if none has it.
        /// </summary>
        public static TreeNode<Menu> MenuTree
        {
            get
            {
                var tree = cache[MenusKey] as TreeNode<Menu>;

                lock (locker)
                {
                    tree = new TreeNode<Menu>(new Menu() { Id = 60, Ten = "Root" });
                    var menus = NDContext.Menus.All(orderBy: "[MenuChaId], [ThuTu]").ToList();
                    var nodes = menus.Select(x => new TreeNode<Menu>(x)).ToList();
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        var node = nodes[i];
                        var index = nodes.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.MenuChaId) != null);
                        if (index == -1) continue;
                        var parent = nodes[index].FindNode(n => n.Data.Id == node.Data.MenuChaId);
                        parent.AddChild(node.Data);
                        nodes.RemoveAt(i);
                        i--;
                    }

                    tree = nodes.Find(x => x.Data.Id == 60);

                    Add(MenusKey, tree, DateTime.Now.AddHours(24));
                }

                return tree;
            }
        }

        /// <summary>
        /// Builds with the same loop as MenuTree. A node is moved only when its parent has a null
        /// or empty DuongDan; children of a parent with a DuongDan stay loose in the forest and are
        /// not reachable from the returned root. Each result is cached under "Menu_" plus the
        /// email, so ClearMenus is needed after permissions change.
        /// </summary>
        public static TreeNode<Menu> MenuTreePermission(string emailNguoiDangNhap, List<NhomQuyen> nhomQuyenCuaNguoiDangNhap)
        {
            //cây đã lọc theo quyền của một người dùng: mỗi người một khóa, không dùng chung cây của MenuTree
            var menusKeyNguoiDung = MenusKey + "_" + emailNguoiDangNhap;
            var tree = cache[menusKeyNguoiDung] as TreeNode<Menu>;
            if (tree == null)
            {
                lock (locker)
                {
                    tree = new TreeNode<Menu>(new Menu() { Id = 60, Ten = "Root" });
                    var menus = NDContext.Menus.All(orderBy: "[MenuChaId], [ThuTu]").ToList();
                    var nodes = menus.Select(x => new TreeNode<Menu>(x)).ToList();
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        var node = nodes[i];
                        var index = nodes.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.MenuChaId) != null);
                        var choPhep = KiemTraQuyen("Menu_" + node.Data.Id, 1, emailNguoiDangNhap, nhomQuyenCuaNguoiDangNhap);
                        if (index == -1) continue;
                        var parent = nodes[index].FindNode(n => n.Data.Id == node.Data.MenuChaId);

                        if (parent.Data.DuongDan == "" || parent.Data.DuongDan == null)
                        {
                            // An becomes true when KiemTraQuyen allows "Menu_" plus the node's Id
                            // for ChucNangId 1, and otherwise keeps its stored value. An.Value is
                            // read only when choPhep is false.
                            node.Data.An = choPhep || node.Data.An.Value;
                            // FindNode searches the parent's whole subtree, so a menu already
                            // attached there is not added twice; the node still leaves the forest.
                            if (parent.FindNode(n => n.Data.Id == node.Data.Id) == null)
                            {
                                parent.AddChild(node.Data);
                            }
                            nodes.RemoveAt(i);
                            i--;
                        }
                    }

                    tree = nodes.Find(x => x.Data.Id == 60);

                    Add(menusKeyNguoiDung, tree, DateTime.Now.AddHours(24));
                }
            }
            return tree;

        }

        /// <summary>
        /// Merges the PhanMem nodes by ParentId in the same way as MenuTree, under an empty PhanMem
        /// root.
        /// </summary>
        public static TreeNode<PhanMem> PhanMemTree
        {
            get
            {
                var tree = cache[PhanMemKey] as TreeNode<PhanMem>;

                lock (locker)
                {
                    tree = new TreeNode<PhanMem>(new PhanMem());
                    var modules = NDContext.PhanMems.All();
                    var nodes = modules.Select(x => new TreeNode<PhanMem>(x)).ToList();

                    for (var i = 0; i < nodes.Count; i++)
                    {
                        var node = nodes[i];
                        var index = nodes.FindIndex(n => n.FindNode(x => x.Data.Id == node.Data.ParentId) != null);
                        if (index == -1) continue;
                        var parent = nodes[index].FindNode(n => n.Data.Id == node.Data.ParentId);
                        parent.AddChild(node.Data);
                        nodes.RemoveAt(i);
                        i--;
                    }

                    // Leftover top-level nodes are assigned directly rather than through AddChild.
                    // Their Parent therefore stays null, and the root's Elements holds only the
                    // root itself, so FindNode on the root does not see them.
                    tree.Children = nodes;

                    Add(PhanMemKey, tree, DateTime.Now.AddHours(24));
                }

                return tree;
            }
        }

        public static TreeNode<DonViHanhChinh> DonViHanhChinhTree
        {
            get
            {
                var donViHanhChinhs = DonViHanhChinhs.ToList();
                //gốc là dòng "Root" (ChaId rỗng); nếu chưa có thì tạo gốc tạm
                var root = donViHanhChinhs.FirstOrDefault(x => !x.ChaId.HasValue && x.Ten == "Root") ?? new DonViHanhChinh() { Ten = "Root" };
                // The root row is removed from the items, so rows whose ChaId is the root's Id
                // point outside the list, and TaoCay hangs them directly under the root.
                return TaoCay(root, donViHanhChinhs.Where(x => x != root).ToList(), x => x.Id, x => x.ChaId);
            }
        }

        public static string DonViHanhChinhTreeRendered(int? donviId)
        {
            // Searches the whole tree each call; an Id that no node has returns "".
            var node = DonViHanhChinhTree.FindNode(t => t.Data.Id == donviId);
            if (node == null) return "";
            var html = node.Render(t => t.Id, t => t.Ten);
            //gốc "Root" tự trả về <ol>; đơn vị khác là một <li> nên bọc trong <ol>
            if (node.Data.Ten != "Root") html = "<ol class='dd-list'>" + html + "</ol>";
            return html;
        }

        /// <summary>
        /// Renders only the direct children of donviId, sorted by ThuTu, as one &lt;ol&gt;; deeper
        /// levels are not included. With no matching rows the root is a leaf and the result is "".
        /// </summary>
        public static string DanhSachDonViHanhChinhTreeRenderByParent(int? donviId)
        {
            var tree = new TreeNode<DonViHanhChinh>(new DonViHanhChinh() { Ten = "Root" });
            foreach (var donViHanhChinh in DonViHanhChinhs.Where(t => t.ChaId == donviId).OrderBy(t => t.ThuTu))
                tree.AddChild(donViHanhChinh);
            return tree.Render(t => t.Id, t => t.Ten);
        }

        public static TreeNode<PhongBan> PhongBanTree_V1
        {
            get
            {
                return TaoCay(new PhongBan() { Ten = "Root" }, PhongBans, x => x.Id, x => x.PhongBanParentId);
            }
        }

        //Tạo cây từ danh sách: các dòng không có cha (hoặc cha không nằm trong danh sách) là con của gốc
        private static TreeNode<T> TaoCay<T>(T root, List<T> items, Func<T, int?> getId, Func<T, int?> getChaId)
        {
            // Ids are collected first so that a row whose ChaId is missing from the list counts as
            // top-level. For example, items 1 (ChaId 9) and 2 (ChaId 1), with no row 9, give root
            // → 1 → 2.
            var tree = new TreeNode<T>(root);
            var ids = items.Select(getId).ToList();
            foreach (var item in items.Where(x => !getChaId(x).HasValue || !ids.Contains(getChaId(x))))
                ThemNode(tree, item, items, getId, getChaId);
            return tree;
        }

        /// <summary>
        /// Adds the item under parent, then recurses into every row whose ChaId equals the item's
        /// Id, skipping a row that names itself as parent. Rows in a longer cycle, such as 1 with
        /// ChaId 2 and 2 with ChaId 1, are never top-level and so never enter the tree. Each call
        /// scans all items.
        /// </summary>
        private static void ThemNode<T>(TreeNode<T> parent, T item, List<T> items, Func<T, int?> getId, Func<T, int?> getChaId)
        {
            var node = parent.AddChild(item);
            foreach (var child in items.Where(x => getChaId(x) == getId(item) && getId(x) != getId(item)))
                ThemNode(node, child, items, getId, getChaId);
        }

        private static readonly string InternationalizationKey = "InternationalizationKey";
        private static object lockerInternationalization = new object();
        /// <summary>
        /// Maps TuKhoa to Dich for the NgonNgu row with KichHoat=1. Dictionary.Add throws if that
        /// language has two rows with the same TuKhoa, which the duplicate checks in
        /// BanDichsController keep from being saved.
        /// </summary>
        public static Dictionary<string, string> Internationalization
        {
            get
            {
                var dictionary = cache[InternationalizationKey] as Dictionary<string, string>;
                if (dictionary != null)
                    cache.Remove(InternationalizationKey);
                if (dictionary == null)
                {
                    lock (lockerInternationalization)
                    {
                        dictionary = new Dictionary<string, string>();
                        var ngonNgu = NDContext.NgonNgus.Single("KichHoat=1");
                        var banDichInDBs = NDContext.BanDichs.All(where: "NgonNguId=@0", args: ngonNgu.Id);
                        foreach (var banDichInDB in banDichInDBs)
                        {
                            dictionary.Add(banDichInDB.TuKhoa.ToString(), banDichInDB.Dich.ToString());
                        }
                        Add(InternationalizationKey, dictionary, DateTime.Now.AddHours(24));
                    }
                }
                return dictionary;
            }
        }


        public static void ClearPhongBans()
        {
            Clear(PhongBanKey);
        }

        public static void ClearNhomLamViecs()
        {
            Clear(NhomLamViecKey);
        }

        public static void ClearNguoiDungs()
        {
            Clear(NguoiDungsKey);
        }

        /// <summary>
        /// Removes the shared menu tree and every per-user tree keyed with the "Menu_" prefix.
        /// ToList takes a snapshot of the matching entries before any of them is removed.
        /// </summary>
        public static void ClearMenus()
        {
            Clear(MenusKey);
            foreach (var item in cache.Where(t => t.Key.StartsWith(MenusKey + "_")).ToList())
                cache.Remove(item.Key);
        }
        public static void ClearPhongBanTheoNguoiDung()
        {
            Clear(PhongBanTheoNguoiDungKey);
        }
    }
}
