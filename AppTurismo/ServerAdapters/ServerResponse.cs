/*
 * Result of an adapter call: a status plus at most one payload, either raw data text, a built
 * element or an app configuration, depending on the constructor used.
 */
using AppTurismo.Model.Elements;
using AppTurismo.Model.SensorialProfile;

namespace AppTurismo.ServerAdapters
{
    public class ServerResponse
    {
        public ResponseStatus Status { get; set; }
        public string DataString { get; set; }
        public BaseElement Element { get; set; }
        public Model.AppConfiguration AppConfiguration { get; set; }

        /// <summary>
        /// Used for failures with null data. DataString holds raw text, which GetHome parses as
        /// home XML.
        /// </summary>
        public ServerResponse(ResponseStatus status, string data)
        {
            Status = status;
            DataString = data;
            Element = null;
            AppConfiguration = null;
        }

        public ServerResponse(BaseElement element)
        {
            Status = ResponseStatus.OK;
            DataString = null;
            Element = element;
        }

        public ServerResponse(Model.AppConfiguration config)
        {
            Status = ResponseStatus.OK;
            DataString = null;
            AppConfiguration = config;
        }
    }
}
