/*
 * Implements IServerAdapter with no data source behind it. Each of the five fetch methods waits
 * one second and then reports ResponseStatus.OK with an empty string as its body, so callers take
 * the success path with nothing to parse. GetTrackerPositions hands back null instead of a task,
 * and SetLocale ignores its argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AppTurismo.Interfaces;
using AppTurismo.Model;
using AppTurismo.ServerAdapters.GpsTrackers;

namespace AppTurismo.ServerAdapters
{
    class DummyServerAdapter : IServerAdapter
    {
        public async Task<ServerResponse> GetAppConfiguration()
        {
            // Because of this await, the returned task completes only after about one second, on
            // every call.
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        public async Task<ServerResponse> GetBeaconsConfiguration()
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        public async Task<ServerResponse> GetElement(ElementId id)
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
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

        public void SetLocale(string iso2LanguageCode)
        {
        }
    }
}
