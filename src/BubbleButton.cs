/*
 * A clickable bubble that forwards a pointer click or tap either to its own onClick action or,
 * when none is set, to the nearest MapObject among its parents.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BubbleButton : Bubble, IClickable, IPointerClickHandler
{
    public void OnTap()
    {
        if(onClick != null )
        {
            onClick( );
        }
        else
        {
            // Used only when no onClick is assigned. If no parent MapObject exists, the tap is
            // dropped.
            MapObject mo = GetComponentInParent<MapObject>();
            if (mo != null)
            {
                mo.SendMessage("OnTap");
            }
        }
    }

    public System.Action onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }
}
