using System;
using System.Collections.Generic;
using System.Reflection;
using BrisaTec.Ccg;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace BrisaTec.Util
{
    /// <summary>
    /// Which members the game's JSON writes, as Newtonsoft.Json contracts: fields only (public ones unless [NonSerialized],
    /// others with [SerializeToJson] or [Json.Serialized]), less [OmitIfDefault] ones at their default, [DoNotTransmit] ones
    /// for the network, [OmitFromChecksum] ones for a checksum. IJsonSerializeReceiver objects hear of each write and read.
    /// </summary>
    public class JsonContractResolver : DefaultContractResolver
    {
        private static readonly Dictionary<(Json.OptionFlags, bool), JsonContractResolver> resolvers = new Dictionary<(Json.OptionFlags, bool), JsonContractResolver>();
        private static readonly StringEnumConverter enumNames = new StringEnumConverter();

        private readonly Json.OptionFlags flags;
        private readonly bool forChecksum;

        private JsonContractResolver(Json.OptionFlags flags, bool forChecksum)
        {
            this.flags = flags;
            this.forChecksum = forChecksum;
        }

        /// <summary>One resolver per set of flags, so that Newtonsoft.Json's contract cache is kept.</summary>
        public static JsonContractResolver Get(Json.OptionFlags flags, bool forChecksum = false)
        {
            lock (resolvers)
            {
                if (!resolvers.TryGetValue((flags, forChecksum), out var resolver))
                {
                    resolver = new JsonContractResolver(flags, forChecksum);
                    resolvers.Add((flags, forChecksum), resolver);
                }
                return resolver;
            }
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = field.IsDefined(typeof(SerializeToJsonAttribute), true) || field.IsDefined(typeof(Json.Serialized), true);
                    bool serialized = marked || (field.IsPublic && !field.IsNotSerialized);
                    if (serialized && !field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false) && names.Add(field.Name))
                    {
                        members.Add(field);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            if (member.IsDefined(typeof(OmitIfDefaultAttribute), true))
            {
                property.DefaultValueHandling = DefaultValueHandling.Ignore;
            }
            if ((forChecksum && member.IsDefined(typeof(OmitFromChecksumAttribute), true))
                || ((flags & Json.OptionFlags.Transmit) != 0 && member.IsDefined(typeof(DoNotTransmitAttribute), true)))
            {
                property.Ignored = true;
            }
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (isPolymorphic(type))
            {
                property.TypeNameHandling = TypeNameHandling.Auto;
            }
            Type itemType = type.IsArray ? type.GetElementType() : type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type) ? type.GetGenericArguments()[type.GetGenericArguments().Length - 1] : null;
            if (itemType != null && isPolymorphic(itemType))
            {
                property.ItemTypeNameHandling = TypeNameHandling.Auto;
            }
            if (type.IsEnum && member.DeclaringType.IsDefined(typeof(ReadableAttribute), true))
            {
                property.Converter = enumNames;
            }
            return property;
        }

        private static readonly Dictionary<Type, bool> polymorphic = new Dictionary<Type, bool>();

        /// <summary>
        /// A field of this type may hold one of its game subclasses (a PhaseState subclass, an ISubSEntity): its JSON names
        /// the class ("$type": the full name, as the versioners read it) when it is not the field's own type.
        /// </summary>
        private static bool isPolymorphic(Type type)
        {
            var assembly = typeof(JsonContractResolver).Assembly;
            if (type.IsValueType || type.Assembly != assembly || typeof(NetMessage).IsAssignableFrom(type))
            {
                return false;
            }
            lock (polymorphic)
            {
                if (!polymorphic.TryGetValue(type, out bool result))
                {
                    result = type.IsInterface || type.IsAbstract || Array.Exists(assembly.GetTypes(), t => t != type && type.IsAssignableFrom(t));
                    polymorphic.Add(type, result);
                }
                return result;
            }
        }

        /// <summary>Names a class by its full name alone, and finds it again in the game's assembly (else where .NET finds it).</summary>
        public class TypeNames : ISerializationBinder
        {
            public static readonly TypeNames Instance = new TypeNames();

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly == typeof(JsonContractResolver).Assembly ? null : serializedType.Assembly.GetName().Name;
                typeName = serializedType.FullName;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                return typeof(JsonContractResolver).Assembly.GetType(typeName) ?? Type.GetType(assemblyName == null ? typeName : typeName + ", " + assemblyName, true);
            }
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);
            if ((contract is JsonArrayContract || contract is JsonDictionaryContract) && objectType.Assembly == typeof(JsonContractResolver).Assembly && !objectType.IsArray)
            {
                // The game's own classes are written by their fields, even where they can also be enumerated (Deck, CardList, ...).
                contract = CreateObjectContract(objectType);
            }
            if (typeof(IJsonSerializeReceiver).IsAssignableFrom(objectType))
            {
                contract.OnSerializingCallbacks.Add((o, context) => ((IJsonSerializeReceiver)o).OnBeforeJsonSerialize(flags));
                contract.OnDeserializedCallbacks.Add((o, context) => ((IJsonSerializeReceiver)o).OnAfterJsonDeserialize(flags));
            }
            return contract;
        }
    }
}
