// Stand-in for MiniJSON (MiniJSON.Json) built on System.Text.Json. Deserialize gives
// Dictionary<string, object>, List<object>, string, long, double, bool or null; it reads the first
// JSON value only and ignores what follows; malformed input gives null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json), new JsonReaderOptions { AllowMultipleValues = true });
				using (var document = JsonDocument.ParseValue(ref reader))
					return ToObject(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject())
						dict[property.Name] = ToObject(property.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray())
						list.Add(ToObject(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long l;
					return element.TryGetInt64(out l) ? l : (object)element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			var builder = new StringBuilder();
			Write(builder, obj);
			return builder.ToString();
		}

		/// <summary>
		/// Values other than null, string, bool, lists, dictionaries, double and long are written
		/// as quoted ToString text, so an int 5 gives "5" and floats are quoted too; MiniJSON
		/// writes those as bare numbers.
		/// </summary>
		static void Write(StringBuilder builder, object value)
		{
			if (value == null)
				builder.Append("null");
			else if (value is string)
				WriteString(builder, value.ToString());
			else if (value is bool)
				builder.Append((bool)value ? "true" : "false");
			else if (value is IList)
			{
				builder.Append('[');
				bool first = true;
				foreach (var item in (IList)value)
				{
					if (!first) builder.Append(',');
					Write(builder, item);
					first = false;
				}
				builder.Append(']');
			}
			else if (value is IDictionary)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					if (!first) builder.Append(',');
					WriteString(builder, entry.Key.ToString());
					builder.Append(':');
					Write(builder, entry.Value);
					first = false;
				}
				builder.Append('}');
			}
			else if (value is double)
				builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is long)
				builder.Append(((long)value).ToString(CultureInfo.InvariantCulture));
			else
				WriteString(builder, value.ToString());
		}

		static void WriteString(StringBuilder builder, string s)
		{
			builder.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < 32 || c > 126)
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
			builder.Append('"');
		}
	}
}
