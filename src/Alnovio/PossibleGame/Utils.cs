using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Alnovio.PossibleGame
{
	public class Utils {

		/// <summary>
		/// A top-level value of a JSON object as text: a string as it is, anything else as its JSON
		/// text ("true", "150"). A missing key, a null or a body that is not a JSON object gives "".
		/// </summary>
		public static string parseJson(string json, string key) {
			try {
				JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				JToken token = JObject.Load(reader)[key];
				if (token == null || token.Type == JTokenType.Null)
					return string.Empty;
				return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
			} catch (JsonException) {
				return string.Empty;
			}
		}

		/// <summary>
		/// A stored birthday such as "1990-3-7" shown as "March 07, 1990"; text that is not a date is
		/// shown as it is.
		/// </summary>
		public static string formatDateTime(string birthday) {
			DateTime date;
			if (DateTime.TryParse(birthday, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date.ToString("MMMM dd, yyyy", CultureInfo.InvariantCulture);
			return birthday;
		}
	}
}
