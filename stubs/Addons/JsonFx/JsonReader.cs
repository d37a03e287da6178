// Stand-in for JsonFx's JsonReader (A* Pathfinding copy): text parsed by System.Text.Json, mapped by reflection as JsonFx did.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonReader
	{
		private readonly string _input;
		private readonly JsonReaderSettings _settings;

		public JsonReader(string input, JsonReaderSettings settings)
		{
			_input = input;
			_settings = settings;
		}

		public object Deserialize(Type type)
		{
			if (string.IsNullOrWhiteSpace(_input))
			{
				return null;
			}
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			// Malformed text throws System.Text.Json's JsonException here, not JsonFx's
			// JsonDeserializationException.
			using (JsonDocument document = JsonDocument.Parse(_input, options))
			{
				return Read(document.RootElement, type);
			}
		}

		#region Values
		private object Read(JsonElement e, Type type)
		{
			if (type == typeof(object))
			{
				type = null;
			}
			else if (type != null && Nullable.GetUnderlyingType(type) != null)
			{
				type = Nullable.GetUnderlyingType(type);
			}
			object value;
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					return ReadObject(e, type);
				case JsonValueKind.Array:
					return ReadArray(e, type);
				case JsonValueKind.String:
					value = e.GetString();
					break;
				case JsonValueKind.Number:
					value = ReadNumber(e.GetRawText());
					break;
				case JsonValueKind.True:
				case JsonValueKind.False:
					value = e.GetBoolean();
					break;
				default:
					return null;
			}
			return type == null ? value : Coerce(type, value);
		}

		// Whole numbers are int when they fit, else long; a fraction or an exponent makes a double.
		private static object ReadNumber(string text)
		{
			long number;
			if (text.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
			}
			return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static object Coerce(Type type, object value)
		{
			if (type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type.IsEnum)
			{
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
		#endregion

		#region Objects and arrays
		private object ReadObject(JsonElement e, Type type)
		{
			JsonConverter converter = _settings.GetConverter(type);
			if (type == null || converter != null)
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					values[p.Name] = Read(p.Value, null);
				}
				return converter == null ? values : converter.ReadJson(type, values);
			}
			object result = Activator.CreateInstance(type);
			if (result is IDictionary)
			{
				Type[] args = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(string), null };
				foreach (JsonProperty p in e.EnumerateObject())
				{
					((IDictionary)result)[Coerce(args[0], p.Name)] = Read(p.Value, args[1]);
				}
				return result;
			}
			// public read/write properties and public fields, by their exact names; unknown names are skipped
			Dictionary<string, MemberInfo> members = new Dictionary<string, MemberInfo>();
			foreach (PropertyInfo property in type.GetProperties())
			{
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
				{
					members[property.Name] = property;
				}
			}
			foreach (FieldInfo field in type.GetFields())
			{
				if (!field.IsStatic)
				{
					members[field.Name] = field;
				}
			}
			foreach (JsonProperty p in e.EnumerateObject())
			{
				MemberInfo member;
				if (!members.TryGetValue(p.Name, out member))
				{
					continue;
				}
				PropertyInfo asProperty = member as PropertyInfo;
				if (asProperty != null)
				{
					asProperty.SetValue(result, Read(p.Value, asProperty.PropertyType), null);
				}
				else
				{
					FieldInfo field = (FieldInfo)member;
					field.SetValue(result, Read(p.Value, field.FieldType));
				}
			}
			return result;
		}

		// Typed targets (T[], List<T> ...) take their element type; untyped arrays get JsonFx's common element type.
		private object ReadArray(JsonElement e, Type type)
		{
			Type itemType = type == null ? null : type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
			bool typed = itemType != null;
			bool itemTypeSet = typed;
			List<object> items = new List<object>();
			foreach (JsonElement x in e.EnumerateArray())
			{
				object value = Read(x, typed ? itemType : null);
				items.Add(value);
				if (typed)
				{
					continue;
				}
				if (value == null)
				{
					if (itemType != null && itemType.IsValueType)
					{
						itemType = null;
					}
					itemTypeSet = true;
				}
				else if (itemType != null && !itemType.IsInstanceOfType(value))
				{
					itemType = value.GetType().IsAssignableFrom(itemType) ? value.GetType() : null;
					itemTypeSet = true;
				}
				else if (!itemTypeSet)
				{
					itemType = value.GetType();
					itemTypeSet = true;
				}
			}
			if (type == null || type.IsArray)
			{
				Array array = Array.CreateInstance(itemType ?? typeof(object), items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(items[i], i);
				}
				return array;
			}
			IList list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType ?? typeof(object)) : type);
			foreach (object item in items)
			{
				list.Add(item);
			}
			return list;
		}
		#endregion
	}
}
