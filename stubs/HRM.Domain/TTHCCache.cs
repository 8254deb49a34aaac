// Stands in for HRM.Domain.TTHCCache of the HRM system's data library: the department tree read from
// the BoPhan table by BoPhanCha. Read afresh on every call (no caching), so an import sees current data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HRM.Domain
{
    public static class TTHCCache
    {
        // The tree rooted at the department idDonVi. When idDonVi is null or names no department,
        // the root is an empty BoPhan (Oid = Guid.Empty) holding the departments that have no parent.
        public static TreeNode<BoPhan> PhanMemTree(Guid? idDonVi)
        {
            List<BoPhan> boPhans = HRMContext.BoPhans.All().ToList();
            ILookup<Guid?, BoPhan> theoCha = boPhans.ToLookup(t => t.BoPhanCha);
            BoPhan goc = idDonVi == null ? null : boPhans.FirstOrDefault(t => t.Oid == idDonVi.Value);
            TreeNode<BoPhan> root;
            HashSet<Guid> daThem = new HashSet<Guid>();
            if (goc != null)
            {
                root = new TreeNode<BoPhan>(goc);
                daThem.Add(goc.Oid);
                ThemCon(root, theoCha, daThem);
            }
            else
            {
                root = new TreeNode<BoPhan>(new BoPhan());
                foreach (BoPhan boPhan in theoCha[null])
                {
                    if (daThem.Add(boPhan.Oid))
                    {
                        ThemCon(root.AddChild(boPhan), theoCha, daThem);
                    }
                }
            }
            return root;
        }

        private static void ThemCon(TreeNode<BoPhan> node, ILookup<Guid?, BoPhan> theoCha, HashSet<Guid> daThem)
        {
            foreach (BoPhan con in theoCha[node.Data.Oid])
            {
                if (daThem.Add(con.Oid))
                {
                    ThemCon(node.AddChild(con), theoCha, daThem);
                }
            }
        }
    }
}
