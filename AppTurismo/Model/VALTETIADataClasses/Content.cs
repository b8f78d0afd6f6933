/*
 * Holds the rendered text of a title or content JSON object.
 */
using Newtonsoft.Json;

namespace AppTurismo.Model.VALTETIADataClasses
{
    public class Content
    {
        [JsonProperty("rendered")]
        public string Rendered { get; set; }
    }
}
