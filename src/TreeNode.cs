/*
 * A generic tree node in which each node keeps, besides its Children, a flat Elements list of
 * itself and every descendant added through AddChild, so FindNode is one linear scan without
 * recursion. Enumeration walks the same subtree depth-first, pre-order, through Children. The
 * Render, RenderList, RenderListPhanMem, GetList and RenderDonViHanhChinhList methods recurse
 * through Children to produce nested HTML list markup, ApiMenu or ApiPhanMem graphs, a flat list,
 * or linked DonViHanhChinh objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QUADARIO.Security.Rest.v1
{
    public class TreeNode<T> : IEnumerable<TreeNode<T>>
    {
        public T Data { get; set; }
        public TreeNode<T> Parent { get; set; }
        public List<TreeNode<T>> Children { get; set; }

        public bool IsLeaf
        {
            get { return Children.Count == 0; }
        }

        public TreeNode(T data)
        {
            Data = data;
            Children = new List<TreeNode<T>>();
            Elements = new List<TreeNode<T>>();
            Elements.Add(this);
        }

        /// <summary>
        /// Takes a value, not a node, so children already hanging under some other node holding the
        /// same value are not carried over. RegisterChildForSearch adds the new node to the
        /// Elements of this node and of each ancestor; adding C under B under A puts C into the
        /// lists of A, B and C.
        /// </summary>
        public TreeNode<T> AddChild(T child)
        {
            TreeNode<T> childNode = new TreeNode<T>(child) { Parent = this };
            this.Children.Add(childNode);
            this.RegisterChildForSearch(childNode);
            return childNode;
        }

        /// <summary>
        /// Assigning Elements or Children directly bypasses this bookkeeping, and FindNode then no
        /// longer matches the tree's shape.
        /// </summary>
        public List<TreeNode<T>> Elements { get; set; }

        private void RegisterChildForSearch(TreeNode<T> node)
        {
            Elements.Add(node);
            if (Parent != null)
                Parent.RegisterChildForSearch(node);
        }
        /// <summary>
        /// Returns the first match in registration order: the node itself, then descendants in the
        /// order they were added.
        /// </summary>
        public TreeNode<T> FindNode(Func<TreeNode<T>, bool> predicate)
        {
            return Elements.FirstOrDefault(predicate);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Yields this node, then each child's full subtree; a node at depth d passes through d
        /// nested iterators.
        /// </summary>
        public IEnumerator<TreeNode<T>> GetEnumerator()
        {
            yield return this;
            foreach (var directChild in this.Children)
            {
                foreach (var anyChild in directChild)
                    yield return anyChild;
            }
        }
        /// <summary>
        /// A node whose name is "Root" emits no &lt;li&gt; of its own, only its children inside an
        /// &lt;ol&gt;. For example, Root with children 1 "A" and 2 "B" gives &lt;ol
        /// class='dd-list'&gt; holding an &lt;li&gt; with data-id='1' and one with data-id='2'. A
        /// null id renders as data-id=''.
        /// </summary>
        public string Render(Func<T, int?> getId, Func<T, string> getName)
        {
            string html = "";
            if (getName(Data) != "Root")
                html += "<li class='dd-item' data-id='" + getId(Data) + "'><div class='dd-handle'>" + getName(Data) + "</div>";
            if (!IsLeaf)
            {
                html += "<ol class='dd-list'>";
                foreach (var child in Children)
                    html += child.Render(getId, getName);
                html += "</ol>";
            }
            if (getName(Data) != "Root")
                html += "</li>";
            return html;
        }

        /// <summary>
        /// getId(Data).Value throws for a node whose Id is null, including a root built with no Id.
        /// </summary>
        public ApiMenu RenderList(Func<T, int?> getId, Func<T, string> getName, Func<T, string> getDuongDan, Func<T, bool?> getAnHien, Func<T, int?> getMenuCha, Func<T, int?> getThuTu, Func<T, string> getTenIcon)
        {
            var apiMenu = new ApiMenu();
            apiMenu.Id = getId(Data).Value;
            apiMenu.Ten = getName(Data);
            apiMenu.DuongDan = getDuongDan(Data);
            apiMenu.An = getAnHien(Data);
            apiMenu.MenuChaId = getMenuCha(Data);
            apiMenu.ThuTu = getThuTu(Data);
            apiMenu.TenIcon = getTenIcon(Data);
            if (!IsLeaf)
            {
                foreach (var child in Children)
                    apiMenu.DanhSachMenuCons.Add(child.RenderList(getId, getName, getDuongDan, getAnHien, getMenuCha, getThuTu, getTenIcon));
            }
            return apiMenu;
        }

        public ApiPhanMem RenderListPhanMem(Func<T, int?> getId, Func<T, string> getName, Func<T, string> getMoTa, Func<T, int?> getParent, Func<T, int?> getApp, Func<T, string> getLoai)
        {
            var apiPhanMem = new ApiPhanMem();
            apiPhanMem.Id = getId(Data).Value;
            apiPhanMem.Ten = getName(Data);
            apiPhanMem.MoTa = getMoTa(Data);
            apiPhanMem.ParentId = getParent(Data);
            apiPhanMem.AppId = getApp(Data);
            apiPhanMem.Loai = getLoai(Data);
            if (!IsLeaf)
            {
                foreach (var child in Children)
                    apiPhanMem.children.Add(child.RenderListPhanMem(getId, getName, getMoTa, getParent, getApp, getLoai));
            }
            return apiPhanMem;
        }

        /// <summary>
        /// Flattens the tree in pre-order, leaving out nodes with a null Id or the name "Root".
        /// </summary>
        public List<T> GetList(Func<T, int?> getId, Func<T, string> getName)
        {
            var list = new List<T>();
            if (getId(Data).HasValue && getName(Data) != "Root")
                list.Add(Data);
            if (!IsLeaf)
            {
                foreach (var child in Children)
                    list.AddRange(child.GetList(getId, getName));
            }
            return list;
        }

        public DonViHanhChinh RenderDonViHanhChinhList(Func<T, DonViHanhChinh> map)
        {
            var donViHanhChinh = map(Data);
            // Replaces the mapped object's child list on every call, so an object that map returns
            // more than once keeps only the children from its last visit.
            donViHanhChinh.DanhSachDonViHanhChinh = new List<DonViHanhChinh>();
            if (!IsLeaf)
            {
                foreach (var child in Children)
                    donViHanhChinh.DanhSachDonViHanhChinh.Add(child.RenderDonViHanhChinhList(map));
            }
            return donViHanhChinh;
        }
    }
}
