namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Names the camera restrictions that concern the GUI, so GUI code can test them against
    /// GameCamera.GetRestrictions().
    /// </summary>
    public static class GUIRestriction
    {
        /// <summary>
        /// Set while the UI is blocked (a tutorial allows only its own targets).
        /// </summary>
        public const GameCamera.Restrictions BlockUI = GameCamera.Restrictions.UI;
    }
}
