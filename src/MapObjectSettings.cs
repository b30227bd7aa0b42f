/*
 * At Start, copies Draggable onto the sibling MapObject and removes itself; logs an error and
 * removes itself if none exists.
 */
using UnityEngine;

public class MapObjectSettings : MonoBehaviour
{
    public bool Draggable = true;

    private MapObject target;

    void Start()
    {
        target = GetComponent<MapObject>();
        if (target == null)
        {
            Debug.LogError("MapObject not found. Too bad");
            Destroy(this);
            return;
        }
        target.Draggable = Draggable;
        Destroy(this);
    }
}
