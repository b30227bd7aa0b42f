/*
 * Abstract plane sized to a min–max box. The scaled variant insets both corners by Spacing on x
 * and z and places its RectTransform at the inner min. It sets sizeDelta from the x and z extents
 * divided by local scale, with world z mapped to the rect's y.
 */
using UnityEngine;

public abstract class ZoneBorderPlane : MonoBehaviour
{
    public abstract void SetSize(Vector3 _min, Vector3 _max);
}

public class ZoneBorderPlaneScaled : ZoneBorderPlane
{
    public UnityEngine.UI.Image Img;
    public float Spacing;

    public override void SetSize(Vector3 _min, Vector3 _max)
    {
        _min += new Vector3(Spacing, 0f, Spacing);
        _max -= new Vector3(Spacing, 0f, Spacing);

        var corner = (RectTransform)transform;
        corner.position     = _min;
        var size            = _max - _min;
        corner.sizeDelta    = new Vector2(size.x / corner.localScale.x, size.z / corner.localScale.y);
    }
}
