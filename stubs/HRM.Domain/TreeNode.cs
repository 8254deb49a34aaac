// Stands in for HRM.Domain.TreeNode<T> of the HRM system's data library: a tree node whose enumeration
// yields the node itself and then all its descendants, depth first.
using System;
using System.Collections;
using System.Collections.Generic;

namespace HRM.Domain
{
    public class TreeNode<T> : IEnumerable<TreeNode<T>>
    {
        public TreeNode(T data)
        {
            Data = data;
            Children = new List<TreeNode<T>>();
        }

        public T Data { get; set; }
        public TreeNode<T> Parent { get; private set; }
        public List<TreeNode<T>> Children { get; private set; }

        public TreeNode<T> AddChild(T child)
        {
            TreeNode<T> node = new TreeNode<T>(child) { Parent = this };
            Children.Add(node);
            return node;
        }

        public TreeNode<T> FindNode(Func<TreeNode<T>, bool> predicate)
        {
            foreach (TreeNode<T> node in this)
            {
                if (predicate(node))
                {
                    return node;
                }
            }
            return null;
        }

        public IEnumerator<TreeNode<T>> GetEnumerator()
        {
            yield return this;
            foreach (TreeNode<T> child in Children)
            {
                foreach (TreeNode<T> node in child)
                {
                    yield return node;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
