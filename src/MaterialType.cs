/*
 * Serves materials from a serialized array through a static lookup, using a MaterialType value as
 * the index.
 */
using UnityEngine;

public class Materials : MonoBehaviour
{

    static Materials instance;

    [SerializeField]
    Material[] list = new Material[0];

    public Materials()
    {
    }

    void Awake()
    {
        // Set in Awake, so the last awakened instance answers Get.
        instance = this;
    }

    public static Material Get(MaterialType _type)
    {
        return instance.list.Get((int)_type);
    }

}
/// <summary>
/// The order here must match the array order, because Get casts each value to its index.
/// </summary>
public enum MaterialType : byte
{
    Loading,
    Placeholder,
    Diff_TransparentSprite_Unlit,
    Grayscale,
    GrayscalePost,
    UIPostDraw,
    UINormal,
    Sprite,
}
