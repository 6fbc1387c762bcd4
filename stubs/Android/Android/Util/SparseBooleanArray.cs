// Stand-in of Android.Util.SparseBooleanArray.
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, bool> values = new SortedDictionary<int, bool>();
        public void Put(int key, bool value) => values[key] = value;
        public bool Get(int key) => values.TryGetValue(key, out var v) && v;
        public int Size() => values.Count;
        public int KeyAt(int index) => values.Keys.ElementAt(index);
        public bool ValueAt(int index) => values.Values.ElementAt(index);
    }
}
