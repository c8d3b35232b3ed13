// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): they hold their value, convert implicitly and serialise as the value.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	interface IObscured { object Plain { get; } }

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredInt : IObscured
	{
		readonly int value;
		public ObscuredInt(int value) { this.value = value; }
		object IObscured.Plain { get { return value; } }
		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt obscured) { return obscured.value; }
		public static ObscuredInt operator ++(ObscuredInt obscured) { return obscured.value + 1; }
		public static ObscuredInt operator --(ObscuredInt obscured) { return obscured.value - 1; }
		public void RandomizeCryptoKey() { } // the value is held plain: there is no key to change
		public override string ToString() { return value.ToString(); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredLong : IObscured
	{
		readonly long value;
		public ObscuredLong(long value) { this.value = value; }
		object IObscured.Plain { get { return value; } }
		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong obscured) { return obscured.value; }
		public void RandomizeCryptoKey() { }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredBool : IObscured
	{
		readonly bool value;
		public ObscuredBool(bool value) { this.value = value; }
		object IObscured.Plain { get { return value; } }
		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool obscured) { return obscured.value; }
		public void RandomizeCryptoKey() { }
		public override string ToString() { return value.ToString(); }
	}

	class ObscuredConverter : JsonConverter
	{
		public override bool CanConvert(Type type) { return typeof(IObscured).IsAssignableFrom(type); }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((IObscured)value).Plain);
		}

		public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
		{
			Type plain = type.GetConstructors()[0].GetParameters()[0].ParameterType;
			return Activator.CreateInstance(type, reader.Value == null ? Activator.CreateInstance(plain) : Convert.ChangeType(reader.Value, plain));
		}
	}
}
