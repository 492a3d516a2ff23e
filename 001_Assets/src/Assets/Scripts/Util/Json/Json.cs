using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BrisaTec.Util
{
    /// <summary>
    /// The game's JSON, on Newtonsoft.Json: Write an object, Parse it back (upgrading saved data of an older version
    /// through the versioner registered for its type with XVersion.RegisterVersioning), read plain trees
    /// (Dictionary&lt;string, object&gt; / List&lt;object&gt;). Which fields count: see JsonContractResolver.
    /// </summary>
    public static class Json
    {
        /// <summary>The key of the data version that WriteVersion puts first in the root object.</summary>
        public const string VersionKey = "XVersion";

        [Flags]
        public enum OptionFlags
        {
            None = 0,
            /// <summary>Parse: upgrade data of an older version to XVersion.Current.</summary>
            PerformVersioning = 1 << 0,
            /// <summary>Write: enums by name rather than by number.</summary>
            WriteEnumsAsStrings = 1 << 1,
            /// <summary>Write: put the data version (XVersion.Current) in the root object.</summary>
            WriteVersion = 1 << 2,
            /// <summary>Written to be kept (a file, the player prefs); passed on to IJsonSerializeReceiver.</summary>
            Persistence = 1 << 3,
            /// <summary>Written for the network: [DoNotTransmit] fields are left out.</summary>
            Transmit = 1 << 4,
            /// <summary>Written whole, nothing hidden; passed on to IJsonSerializeReceiver.</summary>
            DoNotMask = 1 << 5,
        }

        /// <summary>A non-public field that the game's JSON writes and reads.</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class Serialized : Attribute
        {
        }

        private static JsonSerializer createSerializer(OptionFlags flags, bool forChecksum = false)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = JsonContractResolver.Get(flags, forChecksum),
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Error,
                SerializationBinder = JsonContractResolver.TypeNames.Instance,
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            });
            if ((flags & OptionFlags.WriteEnumsAsStrings) != 0)
            {
                serializer.Converters.Add(new StringEnumConverter());
            }
            return serializer;
        }

        public static string Write<T>(T value, OptionFlags flags = OptionFlags.None)
        {
            JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value, createSerializer(flags));
            if ((flags & OptionFlags.WriteVersion) != 0 && token is JObject root)
            {
                root.AddFirst(new JProperty(VersionKey, XVersion.Current));
            }
            return token.ToString(Formatting.None);
        }

        /// <summary>The text that a checksum covers: the object's JSON less its [OmitFromChecksum] fields.</summary>
        public static string WriteForChecksum(object value)
        {
            return value == null ? "null" : JToken.FromObject(value, createSerializer(OptionFlags.None, forChecksum: true)).ToString(Formatting.None);
        }

        public static bool Parse<T>(string text, out T value, OptionFlags flags = OptionFlags.None)
        {
            bool ok = Parse(text, out value, out string error, flags);
            if (!ok)
            {
                XDebug.LogWarning("Json.Parse<{0}>: {1}", typeof(T).Name, error);
            }
            return ok;
        }

        public static bool Parse<T>(string text, out T value, out string error, OptionFlags flags = OptionFlags.None)
        {
            value = default(T);
            error = null;
            try
            {
                JToken token;
                using (var reader = new JsonTextReader(new StringReader(text ?? "")) { DateParseHandling = DateParseHandling.None })
                {
                    token = JToken.ReadFrom(reader);
                }
                if (token is JObject root && root.TryGetValue(VersionKey, out JToken versionToken))
                {
                    root.Remove(VersionKey);
                    int dataVersion = versionToken.Value<int>();
                    if ((flags & OptionFlags.PerformVersioning) != 0 && dataVersion < XVersion.Current)
                    {
                        var data = (Dictionary<string, object>)ToPlain(root);
                        if (!XVersion.Upgrade(typeof(T), dataVersion, data, out error))
                        {
                            return false;
                        }
                        token = JToken.FromObject(data, createSerializer(flags));
                    }
                }
                if (typeof(T) == typeof(object) || typeof(T) == typeof(Dictionary<string, object>) || typeof(T) == typeof(List<object>))
                {
                    value = (T)ToPlain(token);
                }
                else
                {
                    value = token.ToObject<T>(createSerializer(flags));
                }
                return true;
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException || e is NotSupportedException)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads the game data file Resources/GameData/&lt;filename&gt;.json into a T (null if it is missing or does not
        /// parse). With generateBackup, the text read is also kept under the persistent data path (Backup/), so that the
        /// data a run used can be looked at later. The one place that reads game data: it moves to Resources.Load with
        /// the Unity host.
        /// </summary>
        public static T FromJsonResouceFile<T>(string filename, bool generateBackup = false, OptionFlags optionFlags = OptionFlags.None) where T : class
        {
            string path = FileSystem.PathCombine(FileSystem.ResourcesPath ?? "", FileSystem.GameDataResourcePath, filename + ".json");
            if (!XDebug.Verify(FileSystem.FileExists(path), "Json.FromJsonResouceFile: {0} not found", path))
            {
                return null;
            }
            string text = FileSystem.ReadAllText(path);
            if (generateBackup)
            {
                FileSystem.WriteAllTextRobust(FileSystem.PathCombine(FileSystem.PersistentDataPath, "Backup", filename + ".json"), text);
            }
            if (!Parse(text, out T value, out string error, optionFlags))
            {
                XDebug.Verify(false, "Json.FromJsonResouceFile: {0}: {1}", path, error);
                return null;
            }
            return value;
        }

        /// <summary>Reads an entry of a plain tree as T (numbers are converted: a long read as int, ...).</summary>
        public static bool TryGetValue<T>(Dictionary<string, object> dict, string key, out T value, out string error)
        {
            value = default(T);
            error = null;
            if (dict == null || !dict.TryGetValue(key, out object entry))
            {
                error = string.Format("Missing key '{0}'", key);
                return false;
            }
            if (entry is T typed)
            {
                value = typed;
                return true;
            }
            if (entry is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    value = (T)Convert.ChangeType(entry, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                }
            }
            error = string.Format("Key '{0}' is a {1}, not a {2}", key, entry == null ? "null" : entry.GetType().Name, typeof(T).Name);
            return false;
        }

        /// <summary>A JSON token as plain objects: Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool, null.</summary>
        public static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in obj.Properties())
                    {
                        dict[property.Name] = ToPlain(property.Value);
                    }
                    return dict;
                case JArray array:
                    var list = new List<object>(array.Count);
                    foreach (var item in array)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JValue jvalue:
                    return jvalue.Value;
                default:
                    return null;
            }
        }
    }
}
