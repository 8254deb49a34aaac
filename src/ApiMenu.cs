/*
 * Three shapes for a menu tree and the screen that manages it: ApiMenu is a node with an optional
 * MenuChaId and a list of child menus, DataTreeView pairs one menu with its children, and
 * DataQuanLyMenu bundles a set of menus, a single selected menu and a row count.
 */
using System;
using System.Collections.Generic;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiMenu : NDTool.ApiEntity
    {
        public ApiMenu()
        {
            // Created empty so a leaf menu has no null child list.
            this.DanhSachMenuCons = new List<ApiMenu>();
        }
        public Nullable<int> Id { get; set; }
        public string Ten { get; set; }
        public string DuongDan { get; set; }
        public Nullable<bool> An { get; set; }
        public Nullable<int> MenuChaId { get; set; }
        public Nullable<int> ThuTu { get; set; }

        public string TenIcon { get; set; }
        public string TenMenuCha { get; set; }
        public List<ApiMenu> DanhSachMenuCons { get; set; }

    }
    public class DataTreeView
    {
        public DataTreeView()
        {
            this.children = new List<ApiMenu>();
        }
        public ApiMenu item { get; set; }
        public List<ApiMenu> children { get; set; }

    }
    public class DataQuanLyMenu
    {
        public DataQuanLyMenu()
        {
            this.ApiMenus = new List<ApiMenu>();
        }
        /// <summary>
        /// Declared as IEnumerable but initialised with a List, so any sequence can be assigned,
        /// including a query that has not yet been run.
        /// </summary>
        public IEnumerable<ApiMenu> ApiMenus { get; set; }
        public ApiMenu ApiMenu { get; set; }
        public int TotalRows { get; set; }

    }
}
