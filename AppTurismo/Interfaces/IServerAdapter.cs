/*
 * Defines server access. SetLocale takes a two-letter ISO language code, and the fetch methods
 * return configuration, beacon configuration, elements, thumbnails and images as ServerResponse
 * results, plus tracker positions as a typed list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AppTurismo.Model;
using AppTurismo.ServerAdapters;
using AppTurismo.ServerAdapters.GpsTrackers;

namespace AppTurismo.Interfaces
{
    public interface IServerAdapter
    {
        void SetLocale(string iso2LanguageCode);
        Task<ServerResponse> GetAppConfiguration();
        Task<ServerResponse> GetBeaconsConfiguration();
        Task<ServerResponse> GetElement(ElementId id);
        Task<ServerResponse> GetThumbnail(ElementId id);
        Task<ServerResponse> GetImage(string id);
        Task<List<Positions>> GetTrackerPositions();
    }
}
