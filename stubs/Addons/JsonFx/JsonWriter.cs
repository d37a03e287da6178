// Stand-in for JsonFx's JsonWriter (A* Pathfinding copy): public properties and fields by reflection, text by System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonWriter
	{
		private const int MaxDepth = 25;
		private readonly StringBuilder _output;
		private readonly JsonWriterSettings _settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			_output = output;
			_settings = settings;
		}

		public void Write(object value)
		{
			MemoryStream stream = new MemoryStream();
			JsonWriterOptions options = new JsonWriterOptions { Indented = _settings.PrettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
			{
				WriteValue(writer, value, 0);
			}
			_output.Append(Encoding.UTF8.GetString(stream.ToArray()));
		}

		private void WriteValue(Utf8JsonWriter w, object value, int depth)
		{
			if (depth > MaxDepth)
			{
				// Here the limit is fixed at 25 and the exception is a plain
				// InvalidOperationException, while JsonFx takes MaxDepth from its writer settings
				// and throws its JsonSerializationException.
				throw new InvalidOperationException("The maximum depth of " + MaxDepth + " was exceeded. Check for cycles in object graph.");
			}
			if (value == null || (value is float && !float.IsFinite((float)value)) || (value is double && !double.IsFinite((double)value)))
			{
				w.WriteNullValue();
				return;
			}
			Type type = value.GetType();
			JsonConverter converter = _settings.GetConverter(type);
			if (converter != null)
			{
				WriteValue(w, converter.WriteJson(type, value), depth + 1);
			}
			else if (value is string || value is char || value is Enum)
			{
				w.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				w.WriteBooleanValue((bool)value);
			}
			else if (type.IsPrimitive || value is decimal)
			{
				w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(w, entry.Value, depth + 1);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					WriteValue(w, item, depth + 1);
				}
				w.WriteEndArray();
			}
			else
			{
				w.WriteStartObject();
				foreach (PropertyInfo property in type.GetProperties())
				{
					if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					{
						w.WritePropertyName(property.Name);
						WriteValue(w, property.GetValue(value, null), depth + 1);
					}
				}
				foreach (FieldInfo field in type.GetFields())
				{
					if (!field.IsStatic)
					{
						w.WritePropertyName(field.Name);
						WriteValue(w, field.GetValue(value), depth + 1);
					}
				}
				w.WriteEndObject();
			}
		}
	}
}
