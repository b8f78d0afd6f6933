/*
 * Abstracts retrieval of a base URL string behind a single Get call.
 */
namespace AppTurismo.Interfaces
{
    public interface IBaseUrl
    {
        string Get();
    }
}
