using Mimenia.SDK.GUI;

/// <summary>
/// Asks whether to leave the game. Others only need to know whether it is up.
/// </summary>
public class QuitWindow : WindowBase
{
    /// <summary>
    /// True while the window is open.
    /// </summary>
    public static bool opened;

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
