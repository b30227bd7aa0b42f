using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's text panel, at a corner of the screen or over the speaker, with a Next button.
/// It opens over the other windows without closing them and is closed only by itself or by the
/// tutorial.
/// </summary>
public class UITutorialInterface : WindowBase
{
    public enum TutorialPosition
    {
        TopLeft,
        Top,
        TopRight,
        OverHead,
    }

    [SerializeField] private RectTransform panel;
    [SerializeField] private Text text;
    [SerializeField] private Button nextButton;
    /// <summary>
    /// Where the panel stands for TopLeft, Top and TopRight, in that order.
    /// </summary>
    [SerializeField] private RectTransform[] anchors = new RectTransform[0];
    [SerializeField] private BubbleDialog dialogBubblePrefab;

    private Action onNext;
    private bool closeOnAnyClick;
    private TutorialPosition position;
    private Transform speakerTransform;
    private float shownTime;
    private int showCount;

    private static UITutorialInterface Window
    {
        get { return GUIManager.Instance.GetWindow<UITutorialInterface>(); }
    }

    public static Button NextButton
    {
        get { return Window.nextButton; }
    }

    /// <summary>
    /// The speech bubble that BubbleDialog shows over a speaker on the map.
    /// </summary>
    public static BubbleDialog DialogBubblePrefab
    {
        get { return Window.dialogBubblePrefab; }
    }

    protected override void Awake()
    {
        base.Awake();
        Settings |= WindowSettings.Popup | WindowSettings.Secondary | WindowSettings.ManualCloseOnly;
        nextButton.onClick.AddListener(Next);
    }

    /// <summary>
    /// Shows _text. With onNext the panel waits for the player: Next runs it and closes the panel
    /// (unless onNext showed a new text). With doNotWait the button only closes the panel. Without
    /// either there is no button.
    /// </summary>
    public static void Show(StringLocale _text, Action onNext = null, TutorialPosition position = TutorialPosition.Top, bool doNotWait = false, UnityEngine.Object speaker = null, bool closeOnAnyClick = false)
    {
        UITutorialInterface window = Window;
        window.onNext = onNext;
        window.closeOnAnyClick = closeOnAnyClick;
        window.position = position;
        window.speakerTransform = SpeakerTransform(speaker);
        window.text.text = _text;
        window.nextButton.gameObject.SetActive(onNext != null || doNotWait);
        window.shownTime = Time.realtimeSinceStartup;
        window.showCount++;
        if (!window.IsOpened)
            window.Open();
        window.Place();
    }

    /// <summary>
    /// Closes the panel. A weak hide leaves a panel that waits for the player.
    /// </summary>
    public static void Hide(bool _weak = false)
    {
        UITutorialInterface window = Window;
        if (window == null || !window.IsOpened)
            return;
        if (_weak && window.onNext != null)
            return;
        window.Close();
    }

    public override void OnClose()
    {
        onNext = null;
        speakerTransform = null;
        base.OnClose();
    }

    private void Next()
    {
        Action action = onNext;
        onNext = null;
        int count = showCount;
        if (action != null)
            action();
        // The action may have shown the next text already; that one stays.
        if (count == showCount)
            Close();
    }

    private void Update()
    {
        // The click that led to the text does not close it in the same frame.
        if (closeOnAnyClick && IsOpened && Time.realtimeSinceStartup > shownTime && Input.GetMouseButtonDown(0))
            Next();
    }

    private void LateUpdate()
    {
        if (IsOpened && position == TutorialPosition.OverHead)
            Place();
    }

    private void Place()
    {
        if (position == TutorialPosition.OverHead)
        {
            Camera camera = Camera.main;
            if (speakerTransform != null && camera != null)
            {
                panel.position = camera.WorldToScreenPoint(speakerTransform.position);
                return;
            }
            // Without a speaker on screen the panel stands top left.
            position = TutorialPosition.TopLeft;
        }
        int index = (int)position;
        if (index < anchors.Length && anchors[index] != null)
            panel.position = anchors[index].position;
    }

    private static Transform SpeakerTransform(UnityEngine.Object _speaker)
    {
        if (_speaker == null)
            return null;
        EntityBase entity = _speaker as EntityBase;
        if (entity != null)
            return entity.ViewObjectTransform;
        GameObject go = _speaker as GameObject;
        if (go != null)
            return go.transform;
        Component component = _speaker as Component;
        return component != null ? component.transform : null;
    }
}
