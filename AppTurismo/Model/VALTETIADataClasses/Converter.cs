/*
 * Provides the Newtonsoft.Json settings shared by the event, point-of-interest and town parsers,
 * plus a converter for gallery values that may arrive as a number, a boolean or a string. Reading
 * picks the GalleryImageField member that matches the JSON token and leaves the others null.
 * Writing checks Integer, then Bool, then Url, and emits the first one set. The reader keeps dates
 * as plain strings, and the ISO converter then turns them into DateTime values, treating text
 * without an offset as UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AppTurismo.Model.VALTETIADataClasses
{
    public struct GalleryImageField
    {
        /// <summary>
        /// True only for a default value; a field produced by ReadJson always has exactly one
        /// member set.
        /// </summary>
        public bool IsNull => Bool == null && Integer == null && Url == null;

        public bool? Bool;
        public long? Integer;
        public string Url;
    }

    internal static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                GalleryImageFieldConverter.Singleton,
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }

    internal class GalleryImageFieldConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(GalleryImageField) || t == typeof(GalleryImageField?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    var IntegerValue = serializer.Deserialize<long>(reader);
                    return new GalleryImageField { Integer = IntegerValue };
                case JsonToken.Boolean:
                    var boolValue = serializer.Deserialize<bool>(reader);
                    return new GalleryImageField { Bool = boolValue };
                case JsonToken.String:
                // Date tokens take the string path too, and their text is kept as the URL value.
                case JsonToken.Date:
                    var stringValue = serializer.Deserialize<string>(reader);
                    return new GalleryImageField { Url = stringValue };
            }
            // Any other token, such as a float, an array or an object, stops deserialization of
            // the whole document.
            throw new Exception("Cannot unmarshal type MythemeGallery");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            var value = (GalleryImageField)untypedValue;
            // Order matters only for hand-built values with several members set: Integer wins over
            // Bool, which wins over Url.
            if (value.Integer != null)
            {
                serializer.Serialize(writer, value.Integer.Value);
                return;
            }
            if (value.Bool != null)
            {
                serializer.Serialize(writer, value.Bool.Value);
                return;
            }
            if (value.Url != null)
            {
                serializer.Serialize(writer, value.Url);
                return;
            }
            // A default struct, with all three members null, cannot be written.
            throw new Exception("Cannot marshal type MythemeGallery");
        }

        /// <summary>
        /// Stateless, so one instance serves every serializer that uses Settings.
        /// </summary>
        public static readonly GalleryImageFieldConverter Singleton = new GalleryImageFieldConverter();
    }
}
