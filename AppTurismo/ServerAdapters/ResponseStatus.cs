/*
 * Defines the outcome codes for server requests: OK, Unavailable and Error.
 */
namespace AppTurismo.ServerAdapters
{
    public enum ResponseStatus
    {
        OK, Unavailable, Error
    }
}
