using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of the active-quest list on the main screen: the quest's picture and a mark while
/// the quest is new. A tap opens the quest window.
/// </summary>
public class UiActiveQuestButton : GUIItem
{
    [SerializeField] private Button button;
    [SerializeField] private Image icon;
    [SerializeField] private GameObject newMark;
    [SerializeField] private float hideTime = 0.3f;

    /// <summary>
    /// True while the hide animation runs; the list is not rebuilt meanwhile.
    /// </summary>
    [NonSerialized] public bool isPlayAnim;

    public QuestActionsOrder QuestActionsOrder { get; private set; }

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void Init(QuestActionsOrder _order, bool _isNew)
    {
        QuestActionsOrder = _order;
        isPlayAnim = false;
        transform.localScale = Vector3.one;
        if (_order != null && _order.OwnerQuest != null)
            icon.sprite = _order.OwnerQuest.icon;
        newMark.SetActive(_isNew);
    }

    private void OnClick()
    {
        if (QuestActionsOrder == null)
            return;
        // A quest looked at is no longer new.
        newMark.SetActive(false);
        if (UIActiveQuest.instance != null)
            UIActiveQuest.instance.RemoveFromNew(QuestActionsOrder.OwnerQuest);
        QuestsInterface.Show(QuestActionsOrder);
    }

    /// <summary>
    /// The quest is done: the button shrinks away, then the list is rebuilt.
    /// </summary>
    public void HideAnim()
    {
        if (!gameObject.activeInHierarchy)
        {
            UIActiveQuest.ResetList();
            return;
        }
        isPlayAnim = true;
        StartCoroutine(Hiding());
    }

    private IEnumerator Hiding()
    {
        for (float t = 0f; t < hideTime; t += Time.deltaTime)
        {
            transform.localScale = Vector3.one * Easing.easeInOutBack(1f, 0f, t / hideTime);
            yield return null;
        }
        isPlayAnim = false;
        gameObject.SetActive(false);
        transform.localScale = Vector3.one;
        UIActiveQuest.ResetList();
    }
}
