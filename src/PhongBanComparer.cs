using System.Collections.Generic;

namespace QUADARIO.Security.Rest.v1
{
    /// <summary>
    /// Departments are equal when both Ten and TenCha match, and every other field is ignored. A
    /// null Ten or TenCha hashes as 0, and swapping the two values gives the same hash.
    /// </summary>
    public class PhongBanComparer : IEqualityComparer<ApiPhongBan>
    {
        public bool Equals(ApiPhongBan x, ApiPhongBan y)
        {
            // Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            // Check whether any of the compared objects is null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            // String == is an ordinal, case-sensitive comparison, and two nulls compare equal.
            return x.Ten == y.Ten && x.TenCha == y.TenCha;
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(ApiPhongBan obj)
        {
            //Check whether the object is null 
            if (ReferenceEquals(obj, null)) return 0;

            //Get hash code for the ApiPhongBan object name field if it is not null. 
            int hashObjTen = obj.Ten == null ? 0 : obj.Ten.GetHashCode();

            //Get hash code for the TenCha field. 
            int hashObjTenCha = obj.TenCha == null ? 0 : obj.TenCha.GetHashCode();

            //Calculate the hash code for the object.
            return hashObjTen ^ hashObjTenCha;
        }

    }
}
