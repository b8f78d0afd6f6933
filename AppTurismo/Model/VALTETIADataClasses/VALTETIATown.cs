/*
 * Maps town records from the JSON feed, and the list parser keeps only published ones. Besides the
 * text, gallery and contact fields also found on events and points of interest, each town carries
 * map coordinates as strings. Latitude and Longitude parse those strings on every read and return
 * null when the value is missing or unreadable. Id is an integer here, unlike the string ids of
 * events and points of interest.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AppTurismo.Model.VALTETIADataClasses
{
    public class VALTETIATown
    {
        public static VALTETIATown FromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<VALTETIATown>(json, Converter.Settings);

        /// <summary>
        /// The same exact, case-sensitive "publish" filter as for events.
        /// </summary>
        public static List<VALTETIATown> ListFromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<List<VALTETIATown>>(json, Converter.Settings).Where((town) => town.Status == "publish").ToList();

        [JsonProperty("id")]
        public int Id { get; set; }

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
                // Collects only the string gallery values, in order, and throws if the gallery key
                // was absent.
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

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
        
        [JsonProperty("website")]
        public string Website { get; set; }

        /// <summary>
        /// Raw coordinate text from the feed; callers read the position through Latitude.
        /// </summary>
        [JsonProperty("_wpgmp_metabox_latitude")]
        public string WpgmpMetaboxLatitude { get; set; }

        public double? Latitude
        {
            get
            {
                try
                {
                    // The invariant culture makes the dot the decimal separator whatever the
                    // device locale, so "43.15" parses to 43.15 even where a comma is the local
                    // separator. Float also accepts a sign and an exponent, such as "4.315e1".
                    return Double.Parse(WpgmpMetaboxLatitude, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // A null string or non-numeric text both end here, so callers must handle a
                    // town with no position.
                    return null;
                }
            }
        }

        [JsonProperty("_wpgmp_metabox_longitude")]
        public string WpgmpMetaboxLongitude { get; set; }

        public double? Longitude
        {
            get
            {
                try
                {
                    // Follows the same parsing rules and null fallback as Latitude.
                    return Double.Parse(WpgmpMetaboxLongitude, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return null;
                }
            }
        }
    }

}
