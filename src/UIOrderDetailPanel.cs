/*
 * Shows one quest as an order: a title built from two localized tags, lists of visible rewards and
 * required items, and buttons to send, delete or speed it up. Init stores the quest that the
 * button handlers act on, and every quest operation goes through the board exposed by
 * UIOrdersInterface.questManager.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

/// <summary>
/// Панель детализации заказа
/// </summary>
public class UIOrderDetailPanel : MonoBehaviour
{
    public Text title;
    public GUIList rewardList;
    public GUIList needList;
    public Button sendButton;
    public Button deleteButton;
    /// <summary>
    /// Тег посылка для
    /// </summary>
    [Tooltip("Тег посылка для")]
    [SerializeField]
    string orderFor;
    /// <summary>
    /// Тег для квестодателя
    /// </summary>
    [Tooltip("Тег для квестодателя")]
    [SerializeField]
    string giverTag;

    /// <summary>
    /// Set only by Init; Send, Delete and SpeedUp act on it, so it stays null until Init runs.
    /// </summary>
    QuestInfo _currentQuest;

    EntityBoard questManager
    {
        get { return UIOrdersInterface.questManager; }
    }

    public void SetActive(bool v)
    {
        gameObject.SetActive(v);
    }

    void Awake()
    {
        sendButton.onClick.AddListener(Send);
        deleteButton.onClick.AddListener(Delete);
        SpeedUpButton.onClick.AddListener(SpeedUp);
    }

    void Delete()
    {
        // A successful rejection refreshes the orders interface with that quest; a failed one
        // shows a localized message instead.
        if(questManager.TryRejectQuest(_currentQuest))
        {
            UIOrdersInterface.Instance.Refresh(_currentQuest);
        }
        else
        {
            SoaringText.instance.Init(Language.Get("questCantSkip"));
        }
    }

    void Send()
    {
        // While the board is unavailable, a busy message is shown and completion is not attempted.
        if (!questManager.IsAvailable)
        {
            SoaringText.instance.Init(Language.Get("flyingship_busy"));
            return;
        }
        questManager.TryCompleteQuest(_currentQuest, gameObject);
    }

    public void Init(QuestInfo currentQuest)
    {
        _currentQuest = currentQuest;
        // giverTag and questGiver are joined into one localization key before lookup.
        title.text = $"{orderFor.Localize()} {(giverTag + currentQuest.questGiver).Localize()}";

        var i = 0;
        rewardList.Clear();
        foreach (var item in currentQuest.rewards)
        {
            // Null, data-less or hidden rewards are skipped; i advances only for shown rewards, so
            // list slots stay contiguous.
            if (item == null || item.visibility >= QuestRewardVisibility.Hidden || item.Data == null)
                continue;
            ((ItemPrefab)rewardList.getElement(i++)).Init(item.itemID, $"{item.itemCount}");
        }

        needList.Clear();
        i = 0;
        foreach (var item in currentQuest.tasks)
        {
            if (item == null || item.Data == null)
                continue;
            var element = (UIOrderTaskItem)needList.getElement(i);
            // Each task row shows the player's current count of the item beside the required
            // count.
            element.Set(i++, item.itemID, Player.Current.Items.ItemCount(item.itemID), item.itemCount, item.Data.icon);
        }

        SetSpeedUpPanelActive(false);
    }

    void SetSpeedUpPanelActive(bool en)
    {
        // The whole parent of the speed-up button is toggled, and the send button always takes the
        // opposite state.
        SpeedUpButton.transform.parent.gameObject.SetActive(en);
        sendButton.gameObject.SetActive(!en);
    }

    void SpeedUp()
    {
        questManager.SpeedUp(_currentQuest);
    }

    public Text ReturnText;
    public Button SpeedUpButton;
    public Text SpeedUpPriceText;
}
