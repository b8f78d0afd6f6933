// Stand-in for Plugin.GoogleAnalytics: the tracker records each page view and writes "[analytics] <page>" to the console.
using System;
using System.Collections.Generic;

namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        public TrackerConfig Config { get; } = new TrackerConfig();

        public Tracker Tracker { get; } = new Tracker();

        /// <summary>
        /// Empty here: Config goes unread, whereas the plugin builds its tracker from it.
        /// </summary>
        public void InitTracker()
        {
        }
    }

    public class TrackerConfig
    {
        public string TrackingId { get; set; }
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
    }

    public class Tracker
    {
        public void SendView(string screenName)
        {
            Console.Out.WriteLine("[analytics] " + screenName);
        }
    }
}
