using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The notice of a quest waiting to begin. Its button begins that quest.
/// </summary>
public class UIQuestNotification : MonoBehaviour
{
    public static UIQuestNotification Instance;

    [SerializeField] private GameObject panel;
    [SerializeField] private Text titleText;
    [SerializeField] private Image icon;
    [SerializeField] private Button acceptButton;

    /// <summary>
    /// The quest shown, or null.
    /// </summary>
    public QuestData Quest { get; private set; }

    private void Awake()
    {
        Instance = this;
        CBQuestManager.OnQuestPending += OnQuestPending;
        acceptButton.onClick.AddListener(Accept);
        panel.SetActive(false);
    }

    private void OnDestroy()
    {
        CBQuestManager.OnQuestPending -= OnQuestPending;
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// A null quest (the queue ran empty) hides the notice.
    /// </summary>
    private void OnQuestPending(QuestData _quest)
    {
        Quest = _quest;
        if (_quest == null)
        {
            panel.SetActive(false);
            return;
        }
        titleText.text = _quest.Title;
        if (icon != null) icon.sprite = _quest.icon;
        panel.SetActive(true);
    }

    private void Accept()
    {
        var player = Mimenia.SDK.Player.Current;
        QuestData quest = Quest;
        panel.SetActive(false);
        // QuestPendingBegin reads Quest to pick the quest shown here.
        if (player != null && quest != null)
            player.Quests.QuestPendingBegin();
        // Unless the next quest was announced meanwhile, nothing is shown any more.
        if (Quest == quest)
            Quest = null;
    }
}
