/*
 * Shows the window for one quest stage: description, reward items, objective rows, a title and the
 * quest giver model. The static Show opens the window and calls LoadData, which stops earlier
 * work, starts the IenumeratorLoad coroutine and picks a giver model. The coroutine fills the
 * texts and rewards, waits one frame, rebuilds the objective rows, and sets the reward and close
 * buttons from the player's finished quest count. Giver models are instantiated once, moved to the
 * UI layer under mobParent and kept in allMobs, so a later prefab with a matching name reuses the
 * existing instance.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using System.Linq;

/// <summary>
/// Отображает информацию о текущем квесте
/// </summary>
public partial class QuestsInterface : WindowBase
{
    [SerializeField] private Text titleText;
    [SerializeField] private Text descriptionText;
    [SerializeField] private GUIList rewardsItem;
    public GUIList questItem;
    [SerializeField] private Button takeRewardButton;
    [SerializeField] private Button closeButton;
    EntityBase speakerMob;
    /// <summary>
    /// Holds the last window fetched by Show; the reward button handler closes the window and reads
    /// _isSkip through it.
    /// </summary>
    static QuestsInterface _wnd;
    private QuestActionsOrder _questActionsOrder;

    [SerializeField] private GameObject defaultMob;
    [SerializeField] float animDelay = 8f;

    List<GameObject> allMobs = new List<GameObject>();
    public GameObject mobParent;
    Coroutine animationRoutine;

    /// <summary>
    /// Set by LoadData; the reward button claims the reward only while this is true.
    /// </summary>
    bool _isSkip = true;
    public override void OnOpen()
    {
        // Paired with RemoveAllListeners in OnClose, so each opening leaves exactly one close
        // listener.
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        base.OnOpen();
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        takeRewardButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    internal static void Show(QuestActionsOrder _questActionsOrder, bool isSkip = true)
    {
        // A null order, or an order without an owner quest, opens nothing.
        if (_questActionsOrder == null || _questActionsOrder.OwnerQuest == null)
        {
            return;
        }
        _wnd = GUIManager.Instance.GetWindow<QuestsInterface>();
        _wnd.Open();
        // Data is loaded only if the window reports itself opened after Open.
        if (_wnd.IsOpened)
        {
            _wnd.LoadData(_questActionsOrder, isSkip);
        }
    }

    IEnumerator IenumeratorLoad(QuestActionsOrder questActionsOrder)
    {
        _questActionsOrder = questActionsOrder;
        QuestData data = questActionsOrder.OwnerQuest;
        // cIndex selects the stage entry in Descriptions, and both the description and the reward
        // list come from that entry.
        int cIndex = data.GetIndex(); 
        
        descriptionText.text = data.Descriptions[cIndex].Text;
        SetRewardItems(data.Descriptions[cIndex].Rewards);

        var allQuests = Player.Active.Quests.AllQuests;
        for (int i = 0; i < allQuests.Length; i++)
        {
            var list = allQuests[i];
            if (list.GetActive(data) == null) continue;
            // Only the list running this quest sets the title.
            titleText.text = Language.GetMod(list._GetDescription(cIndex), list.AllDone(), _GetAfter());
        }
        // Objective rows are built on the next frame, after the texts and rewards are set.
        yield return null;

        questItem.Clear();
        List<QuestActions> allActions = data.Actions;
        for (int i = 0; i < allActions.Count; i++)
        {
            QuestActions element = allActions[i];
            List<QuestActions.Objective> objectiveList = element.GetList();
            for (int objIndex = 0; objIndex < objectiveList.Count; objIndex++)
            {
                QuestActions.Objective obj = objectiveList[objIndex];
                
                string type = element.type; 
                // For an "age" action, only the objective whose Index equals the player's age plus
                // one is shown, capped at _MAX_AREA_. For example, age 3 shows Index 4, and any
                // age at or past the cap shows the Index equal to the cap.
                if (type != null && type == "age")
                {
                    int age = Player.Current.Age + 1;

                    if (age > GridLoader.AreasData._MAX_AREA_)
                    {
                        age = GridLoader.AreasData._MAX_AREA_;
                    }
                    if (age == obj.Index)
                    {
                        Fill(obj);
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    Fill(obj);
                }
            }
        }



        // The finished quest count picks the buttons: 0 shows only close, above 0 shows the reward
        // button, and a negative value hides both.
        int allDone = Player.Current.Quests.AllDone();

        if (allDone == 0)
        {
            takeRewardButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(true);
        }
        else if (allDone > 0)
        {
            takeRewardButton.gameObject.SetActive(true);
            takeRewardButton.onClick.RemoveAllListeners();
            takeRewardButton.onClick.AddListener(() =>
            {
                _wnd.Close();
                // allDone is the value captured at load time. The reward is claimed only when Show
                // was given isSkip true and that count was exactly 1; otherwise the button only
                // closes the window.
                if (_wnd._isSkip && allDone == 1)
                {
                    GetReward();
                }
            });

        }
        else
        {
            takeRewardButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
        }

        foreach (CBQuestManager.QuestList list in Player.Active.Quests.AllQuests)
        {
            if (list.GetActive(data) == null) continue;
            // The title is set again, now from the description picked by _GetAfter(), replacing
            // the title written before the frame wait.
            titleText.text = Language.GetMod(list._GetDescription(_GetAfter()), (list.AllDone()), _GetAfter());
        }

        Slots("[object]", "[category]");
    }

    private void LoadData(QuestActionsOrder questActionsOrder, bool isSkip)
    {
        // Stops every coroutine on this window, including a load still running from an earlier
        // Show, before the new load starts.
        base.StopAllCoroutines();
        _isSkip = isSkip;
        StartCoroutine(IenumeratorLoad(questActionsOrder));
        ShowMob(questActionsOrder.OwnerQuest.GiverPrefab);
    }

    private void SetRewardItems(System.Collections.Generic.IList<Item> items)
    {
        // Reward cells are taken by index from the cleared list, one per item in order; an empty
        // list leaves no cells.
        int i = 0;
        rewardsItem.Clear();
        foreach (Item item in items)
        {
            (rewardsItem.getElement(i++) as ItemPrefab).Init(item.id, item.Count.ToString());
        }
    }

    void GetReward()
    {
       
        // Hands the stored order to the player's quest manager; _questActionsOrder is set by the
        // load coroutine.
        Player.Current.Quests.GetReward(_questActionsOrder);
    }

    public void ShowMob(GameObject entityCustomer)
    {
        // A quest without a giver prefab falls back to defaultMob.
        if (entityCustomer == null)
        {
            entityCustomer = defaultMob;
        }
        ShowMobsPrefab(entityCustomer);
    }

    private void HideMobsPrefabs()
    {
        foreach (var item in allMobs)
        {
            item.SetActive(false);
        }
    }

    private void SetMob(GameObject mob)
    {
        defaultMob = mob;
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();

        foreach (var item in allMobs)
        {
            // Names match if either one contains the other, so an instance named after the prefab
            // is reused. The first match wins and no new copy is made.
            if (prefab.name.Contains(item.name) || item.name.Contains(prefab.name) )
            {
                item.gameObject.SetActive(true);
                StartClickerAnim(item);
                return;
            }
        }

        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject gObject = Instantiate(prefab);
        // Removes the "(Clone)" suffix that Instantiate adds, so later lookups compare against the
        // prefab's own name.
        gObject.name = gObject.name.Replace("(Clone)", string.Empty);

        allMobs.Add(gObject);

        // Each of these components is switched off when present on the copy; a missing one is
        // skipped.
        var mobType = gObject.GetComponent<UnitAppearance>();

        if (mobType != null)
        {
            mobType.enabled = false;
        }

        var billboard = gObject.GetComponent<Billboard>();
        if (billboard != null)
        {
            billboard.enabled = false;
        }

        var yardUnit = gObject.GetComponent<YardUnit>();
        if (yardUnit != null)
        {
            yardUnit.enabled = false;
        }

        var boxCollider = gObject.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }

        var clickerObject = gObject.GetComponent<ClickerObject>();
        if (clickerObject != null)
        {
            clickerObject.enabled = false;
        }

        gObject.gameObject.layer = LayerMask.NameToLayer("UI");
        gObject.transform.SetParent(mobParent.transform);
 
        // Passing true includes inactive children, and the result includes the root, so every
        // object in the copy moves to the UI layer.
        Transform[] childTransforms = gObject.GetComponentsInChildren<Transform>(true);
        gObject.layer = LayerMask.NameToLayer("UI");

        foreach (Transform trans in childTransforms)
        {
            trans.gameObject.layer = LayerMask.NameToLayer("UI");
        }

        // The copy is deactivated while it is reparented, moved to the parent's origin, set to
        // unit scale and identity world rotation, and then activated again.
        gObject.SetActive(false);

        gObject.transform.SetParent(mobParent.transform);
        gObject.transform.localPosition = Vector3.zero;
        gObject.transform.localScale = Vector3.one;
        gObject.transform.rotation = Quaternion.identity;
        gObject.SetActive(true);

        allMobs.Add(gObject);

        StartClickerAnim(gObject);
    }

    private void StartClickerAnim(GameObject clicker)
    {
        // The routine field is passed by reference, so the called method can read and replace the
        // coroutine stored for this window.
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref animationRoutine);
    }
}
