using UnityEngine;

public static class _IconsHelper
{
    /// <summary>
    /// The icon's sprite from the list kept by Bubbles.
    /// </summary>
    public static Sprite GetSprite(this Icons _icon)
    {
        return Bubbles.GetSprite(_icon);
    }
}
