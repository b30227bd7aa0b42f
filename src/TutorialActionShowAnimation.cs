/*
 * Opens the training animation window with the chosen animation and completes only when the window
 * reports that it was closed.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionShowAnimation : TutorialAction
{
    public const string Name = "Windows/ShowAnimation";
    public const string Description = "Открывает окно с анимацией.";

    [Tooltip("Тип анимации")]
    public TraningAnimationEnum typeAnim = TraningAnimationEnum.SowFields;
    protected override void Begin()
    {
        var window = GUIManager.Instance.GetWindow<UITraningAnimation>();
        window.PlayAnim(typeAnim, false);
        window.OnThisClosed += Complete;
    }

    /// <summary>
    /// Unhooks Complete so later closings of the shared window do not complete this action again.
    /// </summary>
    protected override void End()
    {
        var window = GUIManager.Instance.GetWindow<UITraningAnimation>();
        window.OnThisClosed -= Complete;
    }
}
