// Stand-in for JsonFx (A* Pathfinding copy): JsonConverter and the reader/writer settings holding converters.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pathfinding.Serialization.JsonFx
{
	public abstract class JsonConverter
	{
		public abstract bool CanConvert(Type type);

		public abstract object ReadJson(Type type, Dictionary<string, object> value);

		public abstract Dictionary<string, object> WriteJson(Type type, object value);

		protected float CastFloat(object o)
		{
			return o == null ? 0f : Convert.ToSingle(o, CultureInfo.InvariantCulture);
		}
	}

	public abstract class JsonSettingsBase
	{
		private readonly List<JsonConverter> _converters = new List<JsonConverter>();

		public void AddTypeConverter(JsonConverter converter)
		{
			_converters.Add(converter);
		}

		internal JsonConverter GetConverter(Type type)
		{
			return type == null ? null : _converters.Find(c => c.CanConvert(type));
		}
	}

	public class JsonReaderSettings : JsonSettingsBase
	{
	}

	public class JsonWriterSettings : JsonSettingsBase
	{
		public bool PrettyPrint;
	}
}
