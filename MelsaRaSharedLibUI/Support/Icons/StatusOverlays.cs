namespace MelsaRa.Shared.Lib.UI.Support.Icons
{
    /// <summary>
    /// Pack URIs of the status badges drawn over the tray icon. The images are blank
    /// placeholders in this assembly (Resources/Overlays).
    /// </summary>
    public static class StatusOverlays
    {
        private static Uri Overlay(string name)
            => new Uri("pack://application:,,,/MelsaRa.Shared.Lib.UI;component/Resources/Overlays/" + name + ".png", UriKind.Absolute);

        public static Uri Running { get; } = Overlay("running");
        public static Uri Starting { get; } = Overlay("starting");
        public static Uri Paused { get; } = Overlay("paused");
        public static Uri Watching { get; } = Overlay("watching");
        public static Uri Scheduled { get; } = Overlay("scheduled");
        public static Uri Success { get; } = Overlay("success");
        public static Uri Warning { get; } = Overlay("warning");
        public static Uri Error { get; } = Overlay("error");
    }
}
