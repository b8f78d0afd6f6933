/*
 * Reports whether background activity is supported and whether a given URI string can be opened.
 */
namespace AppTurismo.Interfaces
{
    public interface IDeviceUtils
    {
        bool BackgroundActivitySupported { get; }
        bool CanOpenUri(string uri);
    }
}
