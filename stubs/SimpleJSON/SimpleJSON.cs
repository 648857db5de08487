// Stand-in for SimpleJSON, written from the scripts' calls; it hands the parsing on to Newtonsoft.Json.
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JToken token;
        JSONNode(JToken token) { this.token = token; }

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                return new JSONNode(JToken.ReadFrom(reader));
        }

        // A missing key or index gives an empty node: null as text, 0 as a number, "" as JSON.
        public JSONNode this[int aIndex]
        {
            get
            {
                if (token is JArray a) return new JSONNode(aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);
                if (token is JObject o) return new JSONNode(o.Properties().ElementAtOrDefault(aIndex)?.Value);
                return new JSONNode(null);
            }
        }

        public JSONNode this[string aKey]
        {
            get { return new JSONNode(token is JObject o && o.TryGetValue(aKey, out var v) ? v : null); }
        }

        public int Count { get { return token is JArray || token is JObject ? ((JContainer)token).Count : 0; } }

        public int AsInt { get { return int.TryParse((string)this, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0; } }

        public static implicit operator string(JSONNode d)
        {
            if (d == null || d.token == null) return null;
            if (d.token.Type == JTokenType.String) return (string)d.token;
            return d.token is JContainer ? "" : d.token.ToString(Formatting.None);
        }

        public override string ToString() { return token == null ? "" : token.ToString(Formatting.None); }
    }
}
