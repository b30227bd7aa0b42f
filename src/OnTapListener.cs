/*
 * Forwards an IClickable tap to the onTap delegate, and does nothing when it is unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnTapListener : MonoBehaviour, IClickable {
    public delegate void EventHandler();
    public EventHandler onTap;

    public void OnTap() {
        if(onTap != null)
            onTap();
    }
}
