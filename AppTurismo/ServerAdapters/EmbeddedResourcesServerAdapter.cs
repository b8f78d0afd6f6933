/*
 * Serves the app configuration and element documents as XML text read from resources embedded in
 * the assembly that holds this class. Both lookups build a dotted manifest resource name from a
 * fixed namespace prefix, the optional RootFolder segment and a file name, then pass it to
 * ReadResourceFileString. Any failure or blank text becomes ResponseStatus.Unavailable with a null
 * body. Beacons, images and thumbnails answer OK with an empty body after a one-second delay.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AppTurismo.Interfaces;
using AppTurismo.Model;
using AppTurismo.ServerAdapters.GpsTrackers;

namespace AppTurismo.ServerAdapters
{
    public class EmbeddedResourcesServerAdapter : IServerAdapter
    {
        public string RootFolder { get; set; }


        /// <summary>
        /// Turns RootFolder into a name segment. Null, empty or whitespace gives an empty string,
        /// while "demo" gives "demo.", so the segment fits between the prefix and the file name
        /// with exactly one dot.
        /// </summary>
        private string RootFolderForPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(RootFolder))
                {
                    return string.Empty;
                }
                else
                {
                    return RootFolder + ".";
                }
            }
        }


        public void SetLocale(string iso2LanguageCode)
        {
        }

        public async Task<ServerResponse> GetAppConfiguration()
        {
            string data = await ReadResourceFileString("AppTurismo.Resources." + RootFolderForPath + "app.xml");
            // Text that is only whitespace counts as missing, the same as a failed read.
            if (!string.IsNullOrWhiteSpace(data))
            {
                return new ServerResponse(ResponseStatus.OK, data);
            }
            else
            {
                return new ServerResponse(ResponseStatus.Unavailable, null);
            }
        }

        public async Task<ServerResponse> GetBeaconsConfiguration()
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        public async Task<ServerResponse> GetElement(ElementId id)
        {
            // With RootFolder "demo", a Type of Poi and an Id of 12, the lookup name is
            // AppTurismo.Resources.demo.Poi.12.xml.
            string data = await ReadResourceFileString("AppTurismo.Resources." + RootFolderForPath + id.Type + "." + id.Id + ".xml");
            if (!string.IsNullOrWhiteSpace(data))
            {
                return new ServerResponse(ResponseStatus.OK, data);
            }
            else
            {
                return new ServerResponse(ResponseStatus.Unavailable, null);
            }
        }

        public async Task<ServerResponse> GetImage(string id)
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        public async Task<ServerResponse> GetThumbnail(ElementId id)
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        public Task<List<Positions>> GetTrackerPositions()
        {
            return null;
        }


        /// <summary>
        /// Returns the whole resource as text, or null when the resource cannot be opened or read.
        /// </summary>
        private async Task<string> ReadResourceFileString(string path)
        {
            try
            {
                var assembly = IntrospectionExtensions.GetTypeInfo(typeof(EmbeddedResourcesServerAdapter)).Assembly;

                // GetManifestResourceStream returns null when no resource has that exact name. The
                // StreamReader constructor then throws ArgumentNullException, which the catch
                // below turns into a null result.
                using (Stream stream = assembly.GetManifestResourceStream(path))
                {
                    using (var sr = new StreamReader(stream))
                    {
                        return await sr.ReadToEndAsync();
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
