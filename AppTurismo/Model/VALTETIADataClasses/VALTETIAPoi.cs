/*
 * Maps point-of-interest records from the JSON feed, using the shared Converter.Settings for
 * gallery values and dates. Unlike the event and town lists, ListFromJson keeps every record
 * whatever its status. Besides text, images and a town reference, each record carries three beacon
 * strings read from the beacon_app_road keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppTurismo.Model.VALTETIADataClasses
{
    public class VALTETIAPoi
    {
        public VALTETIAPoi()
        {
            // The town is a string here and defaults to "-1" when select_comune is missing,
            // whereas EventProgramming stores it as an int.
            Comune = "-1";
        }

        public static VALTETIAPoi FromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<VALTETIAPoi>(json, Converter.Settings);
        public static List<VALTETIAPoi> ListFromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<List<VALTETIAPoi>>(json, Converter.Settings);

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("title")]
        public Content Title { get; set; }

        [JsonProperty("content")]
        public Content Content { get; set; }

        [JsonProperty("featured_media")]
        public int FeaturedMedia { get; set; }

        /// <summary>
        /// This value is compared as text, so the town id 43 appears as "43", not as a number.
        /// </summary>
        [JsonProperty("select_comune")]
        public string Comune { get; set; }
        
        [JsonProperty("titolo2")]
        public string Subtitle { get; set; }

        [JsonProperty("mytheme_gallery")]
        public GalleryImageField[][] GalleryImageFields { get; set; }

        [JsonIgnore]
        public List<string> GalleryImages
        {
            get
            {
                var galleryImages = new List<string>();
                // Flattens the gallery the same way as for events: only string values are kept, in
                // order, and a missing gallery key makes this loop throw.
                foreach (GalleryImageField[] fieldsList in GalleryImageFields)
                {
                    foreach (GalleryImageField imgField in fieldsList.Where((imgField) => imgField.Url != null))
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
        
        // iBeacon Connections
        [JsonProperty("beacon_app_road_1")]
        public string Beacon_UUID { get; set; }

        [JsonProperty("beacon_app_road_2")]
        public string Beacon_Major { get; set; }

        [JsonProperty("beacon_app_road_3")]
        public string Beacon_Minor { get; set; }

    }

}
