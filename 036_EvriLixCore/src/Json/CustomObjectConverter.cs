/*
 * A write-only JSON converter that shapes the output from a JSON template string. Each template
 * token is copied to the writer. A property whose template value is a string is written with the
 * value found by following that string as a dotted member path on the object. For example, the
 * template {"Id":"Owner.Id","Kind":5} writes value.Owner.Id under Id and the literal 5 under Kind.
 * Reading always throws NotSupportedException.
 */
using System;
using System.IO;
using System.Reflection;

using Newtonsoft.Json;

namespace EvriLix.Core.Json
{
    public class CustomObjectConverter<T> : JsonConverter<T>
    {
        private readonly string JsonMapping;

        public CustomObjectConverter(string jsonMapping)
        {
            JsonMapping = jsonMapping;
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("Reading is not supported.");
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            if (string.IsNullOrEmpty(JsonMapping))
            {
                return;
            }

            if (value == null)
            {
                return;
            }

            using (JsonTextReader mappingReader = new JsonTextReader(new StringReader(JsonMapping)))
            {
                while (mappingReader.Read())
                {
                    // Passing false copies only the current token, so a nested object or array in
                    // the template is reproduced token by token as this loop reaches it.
                    writer.WriteToken(mappingReader, false);

                    if (mappingReader.TokenType == JsonToken.PropertyName)
                    {
                        if (mappingReader.Read())
                        {
                            // A string here is a member path resolved against the object being
                            // written and serialized in its place. Any other value, such as a
                            // number or the start of a nested object, is copied literally.
                            if (mappingReader.TokenType == JsonToken.String)
                            {
                                string propName = mappingReader.Value.ToString();
                                object propValue = GetPropValue(value, propName);
                                serializer.Serialize(writer, propValue);
                            }
                            else
                            {
                                writer.WriteToken(mappingReader, false);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a dotted path one segment at a time. The first segment is looked up as a public
        /// instance property, then as a public field, and the rest of the path is resolved
        /// recursively on that result. A missing member or a null anywhere along the path yields
        /// null; for example, "A.B" with A null returns null instead of throwing.
        /// </summary>
        private static object GetPropValue(object src, string propName)
        {
            if (src == null || string.IsNullOrEmpty(propName))
            {
                return null;
            }

            string currentObj = propName;
            string tailNode = string.Empty;

            var headToTailIndex = propName.IndexOf('.');
            if (headToTailIndex == 0) //remove the lead dot
            {
                return GetPropValue(src, propName.Substring(1));
            }
            if (headToTailIndex > 0)
            {
                currentObj = propName.Substring(0, headToTailIndex);
                tailNode = propName.Substring(headToTailIndex + 1);
            }

            Type type = src.GetType();

            PropertyInfo propInfo = type.GetProperty(currentObj);

            object returnObject;

            if (propInfo != null)
            {
                returnObject = propInfo.GetValue(src, null);
            }
            else
            {
                //try field else return null
                returnObject = type.GetField(currentObj)?.GetValue(src);
            }

            if (!string.IsNullOrEmpty(tailNode))
            {
                return GetPropValue(returnObject, tailNode);
            }

            return returnObject;
        }
    }
}
