/*
 * Registers itself as the static Instance on Awake, so the last one to wake wins, and wires its
 * button's click to ShopWindow.Show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

public class ShopButton : MonoBehaviour
{
    public static ShopButton Instance;
    public UnityEngine.UI.Button Button;

    private void Awake()
    {
        Instance = this;
        Button.onClick.AddListener(ShopWindow.Show);
    }

    private void Reset()
    {
        Button = GetComponent<UnityEngine.UI.Button>();
    }
}
