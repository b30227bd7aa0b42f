/*
 * Dialog for an NPC customer's quest. Open(EntityBase) pauses the NPC, and Init fills the task
 * slots and the needs list, fills the reward slots and then shows a UI-layer copy of the NPC's
 * model. Dragging a recipe item onto the window tries the sale through Payment; completing the
 * quest sets didSell and closes. OnClose unpauses the NPC with the negated flag and removes the
 * event subscriptions and button listeners added in OnOpen. Model copies are kept in allMobs under
 * the entity's name and reused on later openings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Button = UnityEngine.UI.Button;
using System;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine.UI;

public class UIMobsInterface : WindowBase {
    /// <summary>
    /// Unity's built-in UI layer index; every transform of a model copy is moved onto it.
    /// </summary>
    private const int UILayer = 5;

    private EntityNPC _entityCustomer;
    /// <summary>
    /// Items and counts the quest tasks require, rebuilt by InitTask; TrySell pays them, and
    /// ShowItem looks only at the first.
    /// </summary>
    private List<Item> _needs;
    public GameObject needs;

    [SerializeField] private GroupLayoutPool taskItems;
    [SerializeField] private float animDelay = 8f;
    [SerializeField] private GUIList rewardItems;
    [SerializeField] private Text bubbleText;
    [SerializeField] private Text bonusText;
    public Button waitButton;
    public Button noButton;
    /// <summary>
    /// Model instances created so far, named after their entity data, so a customer seen before
    /// reuses its instance.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();

    private void ReciepeDragStart(int itemId) {
       startPosition = Input.mousePosition;
    }

    private void ReciepeDragEnd() {
        // Any pointer movement between drag start and end counts as a drop; a click in place does
        // nothing.
        if (Vector2.Distance(startPosition, Input.mousePosition) > 0) {
            OnRecieptEnter();
        }
    }

    private void OnRecieptEnter() {
     TrySell();
    }


    /// <summary>
    /// Set by the payment callback; OnClose passes its negation to Unpause, and OnOpen resets it.
    /// </summary>
    bool didSell = false;

    private void TrySell() {
        // A sale is only tried when a quest exists and is either buyable or ready.
        if (_entityCustomer == null || _entityCustomer.Quest == null || (!_entityCustomer.Quest.IsBuyable && !_entityCustomer.Quest.ready)) {
            return;
        }
        Payment.Pay(_needs, StatisticTag.Dialog, () => {
            // Closing from here runs OnClose with didSell already true.
            if (_entityCustomer != null && _entityCustomer.TryCompleteQuest()) {
                didSell = true;
                Close();
            } else {
                didSell = false;
            }
        }, null, _entityCustomer.ViewGameObject);
    }

    private Vector2 startPosition;
    private Coroutine animRoutine;
	public GameObject mobParent;

    private void StartClickerAnim(GameObject clicker) {
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref animRoutine);
    }

    private void HideMobsPrefabs() {
        foreach (var item in allMobs) {
            item.SetActive(false);
        }
    }

    private void ShowMobsPrefab(GameObject prefab) {
        HideMobsPrefabs();
        // Lookup uses the current customer's entity name, not the prefab passed in; on a hit, the
        // animation starts on the cached copy.
        foreach (var item in allMobs) {
            if (_entityCustomer.EntityData.name == item.name) {
                item.SetActive(true);
                StartClickerAnim(item);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab) {
        // The copy is for display only: its appearance, billboard, yard unit, collider and clicker
        // components are disabled when present.
        GameObject newPrefab = Instantiate(prefab);
        var app = newPrefab.GetComponent<UnitAppearance>();
        if(app != null) {
            app.enabled = false;
        }

        var bilBoad = newPrefab.GetComponent<Billboard>();
        if(bilBoad != null) {
            bilBoad.enabled = false;
        }

        var yardUnit = newPrefab.GetComponent<YardUnit>();
        if (yardUnit != null) {
            yardUnit.enabled = false;
        }

        var box = newPrefab.GetComponent<BoxCollider>();
        if(box != null) {
            box.enabled = false;
        }

        var clicker = newPrefab.GetComponent<ClickerObject>();
        if (clicker != null) {
            clicker.enabled = false;
        }

        newPrefab.gameObject.layer = UILayer;
        newPrefab.name = _entityCustomer.EntityData.name;
        newPrefab.transform.SetParent(mobParent.transform);



        // Including inactive objects reaches disabled children too, and the result also holds the
        // root transform.
        var children = newPrefab.GetComponentsInChildren<Transform>(true);
        newPrefab.layer = UILayer;

        foreach (var item in children) {
            item.gameObject.layer = UILayer;
        }

        SkeletonHandle skeletonHandle = newPrefab.GetComponent<SkeletonHandle>();
        if (skeletonHandle != null) {
            skeletonHandle.Init(_entityCustomer, _entityCustomer.EntityData);
        }

        // Reparented and then reset to the parent's origin at unit scale and identity world
        // rotation.
        newPrefab.SetActive(false);
        newPrefab.transform.SetParent(mobParent.transform);
        newPrefab.transform.localPosition = Vector3.zero;
        newPrefab.transform.localScale = Vector3.one;
        newPrefab.transform.rotation = Quaternion.identity;
        newPrefab.SetActive(true);
        allMobs.Add(newPrefab);
        StartClickerAnim(newPrefab);
    }

    public void ShowMob(GameObject entityCustomer) {
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }
    

    private void ShowItem() {
        // The window closes first; the rest decides where to send the player for the first needed
        // item.
        Close();
        var item = _needs == null || _needs.Count <= 0 ? null : _needs[0];
        if (item == null) return;
        var producers = item.GetProducers(Extensions.ProducerType.Entity | Extensions.ProducerType.Clicker | Extensions.ProducerType.NPC | Extensions.ProducerType.Achievement | Extensions.ProducerType.Port);

        if (producers.Count > 0) {
            var obj = new List<GameObject>();
            foreach (var producer in producers) {
                obj.Add(producer.Object);
            }
            if(obj.Count > 0) {
                GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(obj).transform);
            }
        } else {
            // With no producers: a clicker that produces the item has its appear timer shown,
            // otherwise the shop opens on the first producer type.
            var producersByPrfab = ClickerManager.Instance.GetProducer(item.id);
            if (producersByPrfab.Length > 0) {
                var pr = ClickerManager.Instance.temps.Find(x => producersByPrfab.Contains(x.Index));
                StartCoroutine(ClickerManager.Instance.ShowAppearTimer(pr));
                return;
            }

            var unlocks = item.GetProducerTypes();
            if (unlocks.Count > 0) {
                ShopWindow.Show(unlocks[0]);
                return;
            }

            // Nothing is spawned for skippable or buyable quests, when the player already holds
            // the item, or when an unfinished premade task quest still rewards it.
            if (_entityCustomer.Quest == null || _entityCustomer.Quest.IsSkipable || _entityCustomer.Quest.IsBuyable) {
                return;
            }

            if(Player.Current.Items.ItemCount(item.id) > 0) {
                return;
            }

            foreach (TaskData entry in TaskDatabase.instance.entries) {
                foreach (var quest in entry.PremadeQuests) {
                    if (Player.Current.Tasks.QuestIsComplete(quest)) continue;
                    Func<QuestReward, bool> predic = t => t.itemID == item.id;
                    if (quest.rewards.Contains(predic)) {
                        return;
                    }
                }
            }
            Debug.LogError("Spawned " + item.name + " since player can't recieve it anymore.");
            // Fallback: the item is created at a random point inside a random unlocked area, and
            // the camera moves to it.
            var itemObject = ItemObject.Create(item, AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint());
            GameCamera.instance.ShowObject(itemObject.transform);
        }
    }

    private void CancelQuest() {
        _entityCustomer.TryRejectQuest();
        Close();
    }

    public override void OnOpen() {
        didSell = false;
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
        waitButton.onClick.AddListener(Close);
        noButton.onClick.AddListener(CancelQuest);
    }

    public override void OnClose() {
        if (_entityCustomer != null) {
            _entityCustomer.Unpause(!didSell);
        }
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        HideMobsPrefabs();
        StopAllCoroutines();
        FloatingGUI.Hide(gameObject);

        waitButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
    }

    public static void Show(EntityCitizen entity) {
        GUIManager.Instance.GetWindow<UIMobsInterface>().Open();
        // Init only runs when Open left the window open.
        if (GUIManager.Instance.GetWindow<UIMobsInterface>().IsOpened) {
            GUIManager.Instance.GetWindow<UIMobsInterface>().Init(entity);
        }
    }

    public override bool Open(EntityBase _entity) {
        EntityNPC entity = _entity as EntityNPC;
        if (entity == null || entity.Quest == null) return false;
        // The NPC is paused before Open; the failure path below undoes this.
        entity.Pause();
        if (Open()) {
            Init(entity);
            return true;
        }
        // The entity already shown stays paused.
        if (!IsOpened || entity != _entityCustomer)
            entity.Unpause(true);
        return false;
    }

    IEnumerator InitTask(IList<QuestTask> tasks, bool _isActive = true) {
        int index = 0;
        _needs = new List<Item>();
        foreach (QuestTask questTask in tasks) {
            DragItemPrefab itemPrefab = taskItems.getElement(index).GetComponent<DragItemPrefab>();
            itemPrefab.Init(questTask.itemID, Player.Current.Items.ItemCount(questTask.itemID), questTask.itemCount);
            itemPrefab.SetActive(_isActive);
            _needs.Add(new Item(questTask.itemID, questTask.itemCount));
            index++;
        }
        // StartCoroutine runs the loop synchronously up to this yield, so _needs is filled before
        // Init returns.
        yield return null;
    }

    private void Init(EntityNPC entity) {
        _entityCustomer = entity;
        // Task slots are active when the quest is ready or buyable; the reject button only shows
        // for a skippable quest or when there is no quest.
        bool isActive = true;
        bool isReady = true;
        if (_entityCustomer.Quest != null) {
            isReady = _entityCustomer.Quest.ready;
            isActive = (isReady || _entityCustomer.Quest.IsBuyable);
        }
        bonusText.transform.parent.gameObject.SetActive(false);
        needs.SetActive(true);
        rewardItems.gameObject.SetActive(true);
        noButton.gameObject.SetActive(_entityCustomer.Quest == null || _entityCustomer.Quest.IsSkipable);
        bubbleText.text = Language.Get("mob_rewards");
        // This stops coroutines left from a previous customer, including a pending InitReward that
        // would otherwise show the old model.
        StopAllCoroutines();
        StartCoroutine(InitTask(entity.Quest != null ? entity.Quest.tasks : new List<QuestTask>(), isActive));
        StartCoroutine(InitReward(entity.Quest != null ? entity.Quest.rewards : new List<QuestReward>()));
        entity.MoveStop();

    }

    IEnumerator InitReward(IList<QuestReward> rewards) {
        rewardItems.Clear();
        int index = 0;
        foreach (QuestReward reward in rewards) {
            // Hidden rewards are skipped without using a slot, so the visible ones fill slots from
            // index 0 upward.
            if(reward.visibility == QuestRewardVisibility.Hidden) continue;
            ItemPrefab itemPrefab = (ItemPrefab)rewardItems.getElement(index);
            itemPrefab.Init(reward.itemID, reward.itemCount.ToString());
            index++;
        }
        yield return null;
        // The model appears one frame after the reward slots are filled.
        ShowMob(_entityCustomer.EntityData.prefab);
    }
}
