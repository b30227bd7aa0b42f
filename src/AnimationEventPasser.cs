/*
 * Relays animation events to subscribed listeners, clearing them after one call when singleUse is
 * set.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AnimationEventPasser : MonoBehaviour
{
    [SerializeField] protected bool singleUse;
    
    public Action OnAnimationEvent;


    public void SendAnimationEvent()
    {
        OnAnimationEvent.Execute();
        if (singleUse) OnAnimationEvent = null;
    }


}
