/*
 * Maps event records from a JSON feed onto VALTETIAEvent, with nested EventProgramming entries for
 * dates and towns, and maps category records onto EventCategory. Event parsing uses
 * Converter.Settings, so gallery values and dates get their custom handling, while category
 * parsing uses Newtonsoft defaults. The event list parser keeps only records whose status is
 * exactly "publish". GalleryImages flattens the nested gallery arrays into their string values and
 * drops numbers and booleans.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppTurismo.Model.VALTETIADataClasses
{
    public class VALTETIAEvent
    {
        public static VALTETIAEvent FromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<VALTETIAEvent>(json, Converter.Settings);
        /// <summary>
        /// Filtering runs after the whole array is parsed, and the comparison is case-sensitive, so
        /// "draft" or "Publish" records are dropped.
        /// </summary>
        public static List<VALTETIAEvent> ListFromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<List<VALTETIAEvent>>(json, Converter.Settings).Where((valtetiaEvent) => valtetiaEvent.Status == "publish").ToList();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public Content Title { get; set; }

        [JsonProperty("content")]
        public Content Content { get; set; }

        [JsonProperty("featured_media")]
        public int FeaturedMedia { get; set; }

        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("categoria_eventi_road")]
        public int[] CategoriaEventiRoad { get; set; }

        [JsonProperty("dataevento_fields")]
        public EventProgramming[] EventDescriptors { get; set; }

        [JsonProperty("titolo2")]
        public string Subtitle { get; set; }

        /// <summary>
        /// Each inner array is one gallery entry whose values may be a URL, a number or a flag.
        /// </summary>
        [JsonProperty("mytheme_gallery")]
        public GalleryImageField[][] GalleryImageFields { get; set; }

        [JsonIgnore]
        public List<string> GalleryImages
        {
            get
            {
                var galleryImages = new List<string>();
                // Rebuilds the list on every read and keeps the order. For example, [[12,
                // "a.jpg"], [false, "b.jpg"]] yields ["a.jpg", "b.jpg"]. A record without the
                // gallery key leaves GalleryImageFields null, and this loop then throws.
                foreach(GalleryImageField[] fieldsList in GalleryImageFields)
                {
                    foreach(GalleryImageField imgField in fieldsList.Where((imgField) =>imgField.Url != null))
                    {
                        galleryImages.Add(imgField.Url);
                    }
                }
                return galleryImages;
            }
        }

        [JsonProperty("previewtext")]
        public string Previewtext { get; set; }

        [JsonProperty("cover_page")]
        public string CoverPage { get; set; }

        [JsonProperty("main_featured_image")]
        public string MainFeaturedImage { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }
    }

    public class EventProgramming
    {
        public EventProgramming()
        {
            // -1 stays when the JSON omits select_comune, the same value as Towns.Altro.
            Comune = -1;
        }

        [JsonProperty("singlefromdata")]
        public DateTime StartingDate { get; set; }

        [JsonProperty("rangeto")]
        public DateTime EndingDate { get; set; }

        [JsonProperty("customlabel")]
        public string  Customlabel { get; set; }

        [JsonProperty("select_comune")]
        public int Comune { get; set; }
    }

    public class EventCategory
    {
        /// <summary>
        /// Uses default serializer settings and keeps every record, unlike the event list parser.
        /// </summary>
        public static List<EventCategory> ListFromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<List<EventCategory>>(json);

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

}
