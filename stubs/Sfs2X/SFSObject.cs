// Stand-in for the Sfs2X game-server client: SFSObject/SFSArray, whose values travel as JSON tagged with their type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sfs2X.Util
{
    /// <summary>
    /// This stub only wraps the bytes, while Sfs2X's ByteArray also reads and writes typed values
    /// at a moving position.
    /// </summary>
    public class ByteArray
    {
        public byte[] Bytes { get; private set; }
        public ByteArray(byte[] buf) { Bytes = buf; }
    }
}

namespace Sfs2X.Entities.Data
{
    using Sfs2X.Util;

    public interface ISFSObject
    {
        bool ContainsKey(string key);
        bool GetBool(string key);
        byte GetByte(string key);
        int GetInt(string key);
        float GetFloat(string key);
        string GetUtfString(string key);
        ByteArray GetByteArray(string key);
        float[] GetFloatArray(string key);
        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutInt(string key, int val);
        void PutText(string key, string val);
        void PutByteArray(string key, ByteArray val);
        void PutFloatArray(string key, float[] val);
    }

    public interface ISFSArray
    {
        int Count { get; }
        int Size();
        ISFSObject GetSFSObject(int index);
        string GetUtfString(int index);
    }

    public class SFSObject : ISFSObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public static SFSObject NewInstance() { return new SFSObject(); }

        T Get<T>(string key) { return data.TryGetValue(key, out object v) && v is T t ? t : default(T); }

        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public bool GetBool(string key) { return Get<bool>(key); }
        public byte GetByte(string key) { return Get<byte>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public float GetFloat(string key) { return Get<float>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
        public float[] GetFloatArray(string key) { return Get<float[]>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
        public void PutBool(string key, bool val) { data[key] = val; }
        public void PutByte(string key, byte val) { data[key] = val; }
        public void PutInt(string key, int val) { data[key] = val; }
        public void PutFloat(string key, float val) { data[key] = val; }
        public void PutUtfString(string key, string val) { data[key] = val; }
        public void PutText(string key, string val) { data[key] = val; }
        public void PutByteArray(string key, ByteArray val) { data[key] = val; }
        public void PutFloatArray(string key, float[] val) { data[key] = val; }
    }

    public class SFSArray : ISFSArray
    {
        internal readonly List<object> data = new List<object>();

        public int Count => data.Count;
        public int Size() { return data.Count; }
        public ISFSObject GetSFSObject(int index) { return data[index] as ISFSObject; }
        public string GetUtfString(int index) { return data[index] as string; }
        public void AddSFSObject(ISFSObject val) { data.Add(val); }
    }

    // The wire form: every value is [type, value]; objects are {key: [type, value]}, arrays [[type, value], ...].
    internal static class SFSWire
    {
        public static JArray Encode(object v)
        {
            switch (v)
            {
                case null: return new JArray("null", null);
                case bool b: return new JArray("bool", b);
                case byte b: return new JArray("byte", b);
                case int i: return new JArray("int", i);
                case float f: return new JArray("float", f);
                case double d: return new JArray("double", d);
                case string s: return new JArray("utf", s);
                case ByteArray ba: return new JArray("bytes", Convert.ToBase64String(ba.Bytes));
                case float[] fa: return new JArray("floats", new JArray(fa));
                case SFSObject o: return new JArray("obj", ToJson(o));
                case SFSArray a: return new JArray("arr", new JArray(a.data.Select(Encode)));
            }
            throw new ArgumentException("SFSWire: tipo não suportado " + v.GetType());
        }

        public static object Decode(JToken t)
        {
            JToken v = t[1];
            switch ((string)t[0])
            {
                case "bool": return (bool)v;
                case "byte": return (byte)v;
                case "int": return (int)v;
                case "float": return (float)v;
                case "double": return (double)v;
                case "utf": return (string)v;
                case "bytes": return new ByteArray(Convert.FromBase64String((string)v));
                case "floats": return v.Select(x => (float)x).ToArray();
                case "obj": return FromJson((JObject)v);
                case "arr": var a = new SFSArray(); a.data.AddRange(v.Select(Decode)); return a;
            }
            return null;
        }

        // Strings stay strings (no date parsing).
        public static JObject Parse(string line)
        {
            using (var r = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(r);
        }

        public static JObject ToJson(ISFSObject o)
        {
            var j = new JObject();
            if (o != null)
                foreach (var kv in ((SFSObject)o).data) j[kv.Key] = Encode(kv.Value);
            return j;
        }

        public static SFSObject FromJson(JObject j)
        {
            var o = new SFSObject();
            if (j != null)
                foreach (var p in j.Properties()) o.data[p.Name] = Decode(p.Value);
            return o;
        }
    }
}
