namespace AppTurismo
{
    /// <summary>
    /// Settings are mutable static fields rather than constants, so any code can reassign them
    /// before they are read.
    /// </summary>
    public static class GoogleAnalyticsConfig
    {
        /// <summary>
        /// Your Google Analytics Tracking ID
        /// </summary>
        public static string TrackingId = "YOUR-TRACKING-ID";

        /// <summary>
        /// Your Google Analytics App ID
        /// </summary>
        public static string AppId = "YOUR-APP-ID";

        /// <summary>
        /// The name of your App
        /// </summary>
        public static string AppName = "SmartMarca";

        /// <summary>
        /// The version of your App
        /// </summary>
        public static string AppVersion = "1.4.1";
    }
}
