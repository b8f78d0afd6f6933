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
        readonly List<string> views = new List<string>();

        /// <summary>Stand-in only: the page views sent so far, oldest first.</summary>
        public IReadOnlyList<string> SentViews
        {
            get { lock (views) return views.ToArray(); }
        }

        public void SendView(string screenName)
        {
            lock (views)
                views.Add(screenName);
            Console.Out.WriteLine("[analytics] " + screenName);
        }
    }
}
