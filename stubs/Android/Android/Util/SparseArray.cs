// Stand-in of Android.Util.SparseArray: int-keyed values.
using System.Collections.Generic;

namespace Android.Util
{
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, object> values = new SortedDictionary<int, object>();
        public void Put(int key, Java.Lang.Object value) => values[key] = value;
        public Java.Lang.Object Get(int key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public int Size() => values.Count;
    }

    public class SparseArray<E> : SparseArray
    {
    }
}
