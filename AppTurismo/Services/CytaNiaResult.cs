/*
 * Parses a CytaNia reply into a status and a message using the shared CytaNia serializer settings.
 */
using Newtonsoft.Json;

namespace AppTurismo.Services
{
    /// <summary>
    /// Esito di un invio al server CytaNia (voto, profilo sensoriale)
    /// </summary>
    public class CytaNiaResult
    {
        public enum ResultStatus
        {
            Success,
            Error
        }

        [JsonProperty("status")]
        public ResultStatus Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// This constructor starts at Error with no message. A reply without a "status" field
        /// therefore reads as an error.
        /// </summary>
        public CytaNiaResult() : this(ResultStatus.Error, null)
        {
        }

        public CytaNiaResult(ResultStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public static CytaNiaResult FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaResult>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }
}
