/*
 * Holds a sprite and a display name, both set in the inspector.
 */
using UnityEngine;

public class IPet : MonoBehaviour
{
    [SerializeField]
    public Sprite Image;

    [SerializeField]
    public string Name;
}
