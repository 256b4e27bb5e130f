/*
 * XML and JSON string conversion as extension methods, plus a deep copy by JSON round trip. Models
 * deriving from PropertyChangedNotification are locked for the duration of a serialisation and
 * unlocked in a final callback even when serialisation fails. Each JSON direction and cloning has
 * its own static lock.
 */
using ElreRo.Common.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Xml.Serialization;

namespace ElreRo.Common.Extensions
{
    public static class Serializer
    {
        /// <summary>
        /// Clone holds _cloneLock while taking the serialise lock and then the deserialise lock,
        /// one after the other, so the locks are always acquired in that order.
        /// </summary>
        private static object _jsonSerializeLock = new object();
        private static object _jsonDeserializeLock = new object();
        private static object _cloneLock= new object();

        public static T XmlDeserialize<T>(this string toDeserialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader textReader = new StringReader(toDeserialize))
            {
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }

        public static string XmlSerialize<T>(this T toSerialize)
        {
            // Uses the runtime type so a derived instance is written with its own members; only a
            // null value falls back to T.
            XmlSerializer xmlSerializer = new XmlSerializer((toSerialize == null) ? typeof(T) : toSerialize.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                PropertyChangedNotification model = null;
                // The error callback rethrows, so failures still reach the caller, while the final
                // callback unlocks the model either way.
                TryCatch.Exec(
                    () => 
                    {
                        if (toSerialize is PropertyChangedNotification pModel)
                        {
                            model = pModel;
                            model.LockModel();
                        }
                        xmlSerializer.Serialize(textWriter, toSerialize); 
                    }, ex => throw ex, () => 
                    {
                        model?.UnlockModel();
                    });

                return textWriter.ToString();
            }
        }

        public static T Clone<T>(this T source)
        {
            lock (_cloneLock)
            {
                // Only what JSON carries survives: JsonIgnore members and null-valued properties
                // are left out, so the copy holds whatever its constructor assigns for them.
                return source.JsonSerialize().JsonDeserialize<T>();
            }
        }

        public static T JsonDeserialize<T>(this string toDeserialize)
        {
            lock (_jsonDeserializeLock)
            {
                return JsonConvert.DeserializeObject<T>(toDeserialize);
            }
        }

        /// <summary>
        /// Null-valued members are omitted from the output rather than written as null.
        /// </summary>
        private static JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings 
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        private static JsonSerializerSettings jsonSerializerSettingsIndented = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Newtonsoft.Json.Formatting.Indented
        };

        /// <summary>
        /// indent selects the indented settings; both settings omit null-valued members.
        /// </summary>
        public static string JsonSerialize<T>(this T toSerialize, bool indent = false)
        {
            lock (_jsonSerializeLock)
            {
                PropertyChangedNotification model = null;
                return TryCatch.Exec(
                    () =>
                    {
                        if (toSerialize is PropertyChangedNotification pModel)
                        {
                            model = pModel;
                            model.LockModel();
                        }
                        if (indent)
                        {
                            return JsonConvert.SerializeObject(toSerialize, jsonSerializerSettingsIndented);
                        }
                        return JsonConvert.SerializeObject(toSerialize, jsonSerializerSettings);
                    }, 
                    ex => throw ex,
                    () =>
                    {
                        model?.UnlockModel();
                    });
            }
        }
    }
}
