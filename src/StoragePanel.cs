/*
 * Window holding a serialized storage progress bar and no behavior of its own.
 */
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

public class StoragePanel : WindowBase
{
    [SerializeField]
    StorageProgressBar progressBar;
}
