/*
 * Bubble showing a sprite either on a SpriteRenderer or a UI image; a tap, real or via Confirm,
 * runs the callback stored by Set.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;

public class IconBubble : BubbleButton
{
    [SerializeField] private SpriteRenderer icon;
    [SerializeField] private UI.Image iconGui;

    public void Set(Sprite _icon, Action _onConfirm)
    {
        if (icon != null)
        {
            icon.sprite = _icon;
        }

        if (iconGui != null)
        {
            iconGui.sprite = _icon;
        }

        this.onClick = _onConfirm;
    }

    public void Confirm()
    {
        OnTap();
    }

    public override void SetRotation(float _angleDegrees)
    {
        Transform textTransform = this.transform;
        // The GUI image is used when no sprite renderer is assigned.
        Transform iconTransform = icon == null ? iconGui.transform : icon.transform;

        // The bubble is turned by the negative angle and the icon by the positive one; on a shared
        // transform the second write would override the first, so both are skipped.
        if (textTransform != iconTransform)
        {
            textTransform.localRotation = Quaternion.Euler(0f, 0f, -_angleDegrees);
            iconTransform.localRotation = Quaternion.Euler(0f, 0f, _angleDegrees);
        }
    }
}
