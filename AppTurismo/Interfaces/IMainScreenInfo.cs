/*
 * Reports the main screen's display density as a float.
 */
namespace AppTurismo.Interfaces
{
    public interface IMainScreenInfo
    {
        float GetDensity();
    }
}
