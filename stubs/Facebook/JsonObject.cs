// Stand-in for the Facebook C# SDK (not served by any registry): JsonObject/JsonArray, the Graph API answer as dynamic objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    /// <summary>A JSON object: members by name (dynamic or indexer) and by position, in the order they came.</summary>
    public class JsonObject : DynamicObject, IDictionary<string, object>
    {
        readonly List<KeyValuePair<string, object>> _members = new List<KeyValuePair<string, object>>();

        internal static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (var p in ((JObject)token).Properties())
                        obj[p.Name] = Convert(p.Value);
                    return obj;
                case JTokenType.Array:
                    var list = new JsonArray();
                    foreach (var item in (JArray)token)
                        list.Add(Convert(item));
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Strings shaped like ISO 8601 dates come back as DateTime here, because
                    // JToken.Parse reads dates by default. The SDK's own JSON reader keeps them as
                    // strings.
                    return ((JValue)token).Value;
            }
        }

        public object this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i < 0 ? null : _members[i].Value;
            }
            set
            {
                int i = IndexOf(key);
                if (i < 0) _members.Add(new KeyValuePair<string, object>(key, value));
                else _members[i] = new KeyValuePair<string, object>(key, value);
            }
        }

        public object this[int index] => _members[index].Value;

        int IndexOf(string key) => _members.FindIndex(m => m.Key == key);

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => Keys;

        public override string ToString() => ToJToken(this).ToString(Newtonsoft.Json.Formatting.None);

        internal static JToken ToJToken(object value)
        {
            if (value is JsonObject o)
                return new JObject(o._members.Select(m => new JProperty(m.Key, ToJToken(m.Value))));
            if (value is JsonArray a)
                return new JArray(a.Select(ToJToken));
            return new JValue(value);
        }

        public ICollection<string> Keys => _members.Select(m => m.Key).ToList();
        public ICollection<object> Values => _members.Select(m => m.Value).ToList();
        public int Count => _members.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => this[key] = value;
        public bool ContainsKey(string key) => IndexOf(key) >= 0;
        public bool Remove(string key) => _members.RemoveAll(m => m.Key == key) > 0;
        public bool TryGetValue(string key, out object value)
        {
            value = this[key];
            return ContainsKey(key);
        }
        public void Add(KeyValuePair<string, object> item) => this[item.Key] = item.Value;
        public void Clear() => _members.Clear();
        public bool Contains(KeyValuePair<string, object> item) => _members.Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => _members.CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => _members.Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _members.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _members.GetEnumerator();
    }

    public class JsonArray : List<object>
    {
        public override string ToString() => JsonObject.ToJToken(this).ToString(Newtonsoft.Json.Formatting.None);
    }
}
