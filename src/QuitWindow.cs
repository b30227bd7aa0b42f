using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks whether to leave the game.
/// </summary>
public class QuitWindow : WindowBase
{
    /// <summary>
    /// True while the window is open.
    /// </summary>
    public static bool opened;

    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(Application.Quit);
        noButton.onClick.AddListener(Close);
    }

    public override void OnOpen()
    {
        opened = true;
        base.OnOpen();
    }

    public override void OnClose()
    {
        opened = false;
        base.OnClose();
    }
}
