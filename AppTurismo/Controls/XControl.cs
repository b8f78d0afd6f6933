using NControl.Abstractions;

namespace AppTurismo.CustomRenderers
{
    /// <summary>
    /// Base of the app's drawn and touchable controls (NControlTappable and its buttons)
    /// </summary>
    public class XControl : NControlView
    {
    }
}
