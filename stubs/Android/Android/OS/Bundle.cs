// Stand-in of Android.OS.Bundle: a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : BaseBundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) foreach (var kv in b.values) values[kv.Key] = kv.Value; }
        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        T Get<T>(string key, T d) => values.TryGetValue(key, out var v) && v is T t ? t : d;
        public void PutAll(Bundle b) { foreach (var kv in b.values) values[kv.Key] = kv.Value; }
        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutIntArray(string key, int[] value) => values[key] = value;
        public void PutByteArray(string key, byte[] value) => values[key] = value;
        public void PutStringArrayList(string key, IList<string> value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        internal void PutList(string key, object value) => values[key] = value;
        public void PutSparseParcelableArray(string key, Android.Util.SparseArray value) => values[key] = value;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public override int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public float GetFloat(string key) => Get(key, 0f);
        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public int[] GetIntArray(string key) => Get<int[]>(key, null);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        public Android.Util.SparseArray GetSparseParcelableArray(string key) => Get<Android.Util.SparseArray>(key, null);
        public override string ToString() => "Bundle[" + string.Join(", ", System.Linq.Enumerable.Select(values, kv => kv.Key + "=" + kv.Value)) + "]";
    }
}
