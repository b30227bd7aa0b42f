/*
 * Runs the standard UI raycast and lets OnRaycast handlers edit the hits. If the handlers remove
 * every hit, the list is replaced by a single hit on the game camera's object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GraphicRaycasterEx : GraphicRaycaster
{
    public static event Action<List<RaycastResult>, PointerEventData> OnRaycast;

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        base.Raycast(eventData, resultAppendList);
        bool clearAll = false;
        if (resultAppendList.Count > 0)
        {
            // Handlers run only when the base raycast found something, and they may change the
            // list.
            OnRaycast.Execute(resultAppendList, eventData);
            if (resultAppendList.Count == 0)
                clearAll = true;
        }

        if (!clearAll)
            return;

        // An empty base result stays empty; only a list that the handlers emptied gets the camera
        // hit.
        resultAppendList.Clear();
        resultAppendList.Add(new RaycastResult() { gameObject = GameCamera.instance.gameObject, module = this });
    }
}
