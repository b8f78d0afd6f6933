using AppTurismo.Model;
using Prism.Events;

namespace AppTurismo.Events
{
    /// <summary>
    /// Published when the user enters a beacon zone (its element) or leaves it (null).
    /// </summary>
    public class BeaconZoneEnteredEvent : PubSubEvent<ElementId>
    {
    }
}
