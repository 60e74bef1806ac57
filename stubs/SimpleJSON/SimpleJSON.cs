// Stand-in of SimpleJSON, which no registry serves: only the members the project calls.
// Parsing and writing are handed on to Newtonsoft.Json; dates stay the server's text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>Un cuerpo vacío da null.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrEmpty(aJSON)) return null;
            var lector = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            return JSONNode.Crear(JToken.ReadFrom(lector));
        }
    }

    /// <summary>Una clave que falta o un null de JSON es igual a null y se lee como null, 0 o false.</summary>
    public class JSONNode
    {
        internal readonly JToken token;

        internal JSONNode(JToken token) => this.token = token;

        internal static JSONNode Crear(JToken token) => token switch
        {
            JObject o => new JSONObject(o),
            JArray a => new JSONArray(a),
            _ => new JSONNode(token)
        };

        bool EsNulo => token == null || token.Type == JTokenType.Null;

        public JSONNode this[string aKey] => Crear((token as JObject)?[aKey]);

        /// <summary>
        /// Only the text true or false counts: a value such as 1 or "yes" gives false here, while
        /// SimpleJSON gives true for any non-empty value that is not a boolean.
        /// </summary>
        public bool AsBool => bool.TryParse(this, out bool b) && b;
        /// <summary>
        /// A number with a fraction, such as 3.7, gives 0 here; SimpleJSON truncates it to 3.
        /// </summary>
        public int AsInt => int.TryParse(this, NumberStyles.Any, CultureInfo.InvariantCulture, out int i) ? i : 0;
        public JSONArray AsArray => this as JSONArray;

        public override string ToString() => token?.ToString(Formatting.None) ?? "null";

        public static implicit operator string(JSONNode d) =>
            d == null ? null : d.token is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : d.ToString();
        public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
        public static implicit operator DateTime(JSONNode d) => ((DateTime?)d).GetValueOrDefault();
        public static implicit operator DateTime?(JSONNode d) =>
            string.IsNullOrEmpty(d) ? null : DateTime.Parse(d, CultureInfo.InvariantCulture);
        public static implicit operator JSONNode(int n) => new JSONNode(new JValue(n));
        public static implicit operator JSONNode(bool b) => new JSONNode(new JValue(b));

        public static bool operator ==(JSONNode a, object b) =>
            b == null ? a is null || a.EsNulo : ReferenceEquals(a, b);
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => token?.GetHashCode() ?? 0;
    }

    public class JSONObject : JSONNode
    {
        public JSONObject() : base(new JObject()) { }
        internal JSONObject(JObject o) : base(o) { }

        public void Add(string aKey, JSONNode aItem) => ((JObject)token).Add(aKey, aItem.token);
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JArray a) : base(a) { }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            foreach (JToken t in (JArray)token) yield return Crear(t);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
