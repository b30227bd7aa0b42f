/*
 * Window that plays a tutorial animation chosen by TraningAnimationEnum. PlayAnim looks up the
 * entry and opens the window. OnOpen sets the localized title, activates that entry's Animator and
 * keeps the OK button disabled until the animation signals through AnimationEventPasser or, if
 * there is none, a timer based on the clip length ends. TryClose blocks closing while OK is
 * disabled, and OnClose hides the animator and stops pending timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UITraningAnimation : WindowBase
{
    public Button OkButton;
    [SerializeField]
    private Animator okAnimator;
    [Serializable]
    public class TraningAnimation
    {
        public TraningAnimationEnum State;
        public Animator Animator;
        public string AnimationName = "Anim";
    }
    [SerializeField]
    TraningAnimation[] animatorList;
    private Animator currentAnimator
    {
        get
        {
            return currentState == null ? null : currentState.Animator;
        }
    }
    [SerializeField]
    Text titleText;

    TraningAnimation currentState = null;
    /// <summary>
    /// Closing is refused while the OK button is disabled, so the animation cannot be dismissed
    /// early.
    /// </summary>
    protected override bool TryClose()
    {
        return OkButton.enabled;
    }
    protected override void Awake()
    {
        base.Awake();

        OkButton.onClick.AddListener(Close);

        foreach (var item in animatorList)
        {
            if (item.Animator != null)
            {
                item.Animator.gameObject.SetActive(false);
            }
        }
    }

    public override void OnClose()
    {
        GameCamera.Disallow(this);
        if (currentState != null)
        {
            if (currentAnimator != null)
                currentAnimator.gameObject.SetActive(false);
            currentState = null;
        }
        StopAllCoroutines();
        base.OnClose();
    }

    public override void OnOpen()
    {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, OkButton.gameObject);
        // currentState must be set by PlayAnim before Open. Entries without an Animator just show
        // the title with OK enabled.
        titleText.text = Language.Get(currentState.State.ToString());

        if (currentAnimator == null)
        {
            ResetOkButton();
            base.OnOpen();
            return;
        }

        OkButton.enabled = false;
        okAnimator.Play("off");

        currentAnimator.gameObject.SetActive(true);
        currentAnimator.CrossFade(currentState.AnimationName, 0);
        var passer = currentAnimator.GetComponent<AnimationEventPasser>();
        if (passer != null)
        {
            passer.OnAnimationEvent = ResetOkButton;
        }
        else
        {
            StartCoroutine(ResetOkButtonTimed(currentAnimator));
        }

        
        base.OnOpen();
    }

    IEnumerator ResetOkButtonTimed(Animator _anim)
    {
        // Waits one frame so the animator has entered the crossfaded state before its length is
        // read; OK then unlocks 1.2 seconds before the clip ends.
        yield return null;
        yield return new WaitForSeconds(_anim.GetCurrentAnimatorStateInfo(0).length-1.2f);
        ResetOkButton();
    }

    private void ResetOkButton()
    {
        // Prevents the "on" animation from replaying when both a skip and the animation end call
        // this.
        if (OkButton.enabled)
            return;
        OkButton.enabled = true;
        okAnimator.Play("on",0);
    }

    public void PlayAnim(TraningAnimationEnum anim, bool _canSkip = false)
    {
        currentState = animatorList[(byte)anim];

        Open();

        // Skippable animations enable OK right after OnOpen has disabled it.
        if(_canSkip)
        {
            ResetOkButton();
        }
    }
}
