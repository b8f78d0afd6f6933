/*
 * Sends a notification text tied to a zone id, with an optional title.
 */
namespace Zalrivik
{
    public interface ISendNotifications
    {
        void Send(string text, string zoneId);
        void Send(string title, string text, string zoneId);
    }
}
