/*
 * Fence border piece: front sides use the front sprite. Odd sides (BackRight, FrontLeft) are
 * turned 90° and shifted half a Gap along z, the others turned 180° and shifted along x. Init
 * returns Gap.
 */
using UnityEngine;

public class ZoneBorderFence : ZoneBorderElement
{
    public Sprite FenceFront;
    public Sprite FenceBack;
    public float Gap = 1.5f;

    public override float Init(ZoneBorderElement.Side _side)
    {
        Renderer.sprite = (_side == ZoneBorderElement.Side.FrontLeft || _side == ZoneBorderElement.Side.FrontRight) ? FenceFront : FenceBack;
        Trans.localRotation = ((byte)_side % 2 != 0) ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, 180f, 0f);
        Trans.localPosition = (((byte)_side % 2 != 0) ? new Vector3(0f, 0f, Gap * 0.5f) : new Vector3(Gap * 0.5f, 0f, 0f));

        return Gap;
    }
}
