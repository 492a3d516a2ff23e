using System;
using System.Runtime.CompilerServices;
using BrisaTec.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The base of every message between the client and the game server (the *_ClFe requests, the *_FeCl answers and
	/// notices, the *Message classes): which message it is (EMessage) and the token of the request it answers (Token,
	/// 0 for a message that answers no request). Derived classes add their data as public fields, which the game's
	/// JSON writes and reads. A message's JSON names its class ("$type"), so that it reads back as that class where a
	/// NetMessage is expected.
	/// </summary>
	[JsonConverter(typeof(NetMessage.TypedConverter))]
	public class NetMessage
	{
		[SerializeToJson]
		private EMessage eMessage;

		[SerializeToJson]
		private ulong token;

		public EMessage EMessage
		{
			get { return eMessage; }
			protected set { eMessage = value; }
		}

		public ulong Token
		{
			get { return token; }
			protected set { token = value; }
		}

		protected NetMessage()
		{
		}

		protected NetMessage(EMessage eMessage, ulong token = 0)
		{
			this.eMessage = eMessage;
			this.token = token;
		}

		public override string ToString()
		{
			return string.Format("{0}({1}, token {2})", GetType().Name, eMessage, token);
		}

		/// <summary>Writes a message's fields after its class name, and reads it back as that class.</summary>
		public class TypedConverter : JsonConverter
		{
			private const string TypeKey = "$type";

			public override bool CanConvert(Type objectType)
			{
				return typeof(NetMessage).IsAssignableFrom(objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
				foreach (var callback in contract.OnSerializingCallbacks)
				{
					callback(value, serializer.Context);
				}
				writer.WriteStartObject();
				writer.WritePropertyName(TypeKey);
				writer.WriteValue(value.GetType().FullName);
				foreach (JsonProperty property in contract.Properties)
				{
					if (property.Ignored || !property.Readable)
					{
						continue;
					}
					object member = property.ValueProvider.GetValue(value);
					if (property.DefaultValueHandling == DefaultValueHandling.Ignore && Equals(member, defaultOf(property.PropertyType)))
					{
						continue;
					}
					writer.WritePropertyName(property.PropertyName);
					if (property.Converter != null && member != null)
					{
						property.Converter.WriteJson(writer, member, serializer);
					}
					else if (property.TypeNameHandling == TypeNameHandling.Auto && member != null && member.GetType() != property.PropertyType)
					{
						// a field that may hold a subclass names it, as the game's JSON does for such a field elsewhere
						JObject fields = JObject.FromObject(member, serializer);
						fields.AddFirst(new JProperty(TypeKey, member.GetType().FullName));
						fields.WriteTo(writer);
					}
					else
					{
						serializer.Serialize(writer, member);
					}
				}
				writer.WriteEndObject();
				foreach (var callback in contract.OnSerializedCallbacks)
				{
					callback(value, serializer.Context);
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
				{
					return null;
				}
				JObject data = JObject.Load(reader);
				Type type = objectType;
				string typeName = (string)data[TypeKey];
				if (typeName != null)
				{
					type = findType(typeName);
					if (type == null || !objectType.IsAssignableFrom(type))
					{
						throw new JsonSerializationException(string.Format("NetMessage: {0} is not a {1}", typeName, objectType.Name));
					}
					data.Remove(TypeKey);
				}
				var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(type);
				object message = contract.DefaultCreator != null ? contract.DefaultCreator() : RuntimeHelpers.GetUninitializedObject(type);
				using (JsonReader fields = data.CreateReader())
				{
					serializer.Populate(fields, message);
				}
				return message;
			}

			// The game's own messages first, then those of the other loaded assemblies.
			private static Type findType(string typeName)
			{
				Type type = typeof(NetMessage).Assembly.GetType(typeName);
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (type != null)
					{
						break;
					}
					type = assembly.GetType(typeName);
				}
				return type;
			}

			private static object defaultOf(Type type)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
		}
	}
}
