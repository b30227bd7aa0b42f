/*
 * A train-load quest slot. It copies the item icon onto a hidden overlay image and drives a door
 * Animator when the slot is marked loaded.
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class TrainItemPrefab : LoadItemPrefab {
    [SerializeField]
    protected Animator doorAnimation;
    [SerializeField]
    protected Image loadItemImage;

    public override void Init(OtherQuestTask quest, Action refresh) {
        base.Init(quest, refresh);
        loadItemImage.sprite = image.sprite;
        loadItemImage.enabled = false;
    }
    private bool isLoaded = false;

    public void ResetPrefab() {
        isLoaded = false;
    }

    /// <summary>
    /// The first load plays Close; later loads, until ResetPrefab is called, jump to SetClose.
    /// Setting the value to false triggers no animation.
    /// </summary>
    public override bool LoadedItem {
        set {
            if (value) {
                if (!isLoaded) {
                    doorAnimation.CrossFade("Close", 0);
                    isLoaded = true;
                }
                else {
                    doorAnimation.CrossFade("SetClose", 0);
                }
            }
            base.LoadedItem = value;
        }
    }

}
