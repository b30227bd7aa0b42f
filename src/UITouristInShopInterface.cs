/*
 * Window with no behavior of its own beyond the WindowBase setup run in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK;

public class UITouristInShopInterface : WindowBase
{
    protected override void Awake()
    {
        base.Awake();
    }
}
