namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Reads the flags of WindowBase.Settings.
    /// </summary>
    public static class _WindowssHelper
    {
        /// <summary>
        /// True when the window closes only on its own buttons, not when the camera starts to
        /// scroll.
        /// </summary>
        public static bool IsManualCloseOnly(WindowBase.WindowSettings _settings)
        {
            return (_settings & WindowBase.WindowSettings.ManualCloseOnly) != 0;
        }
    }
}
