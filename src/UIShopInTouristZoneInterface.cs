/*
 * Window that shows an NPC customer's quest: the required items with the player's counts, an
 * optional remaining time, and an animated copy of the customer's model. Show takes the window
 * from GUIManager, opens it and calls Init only if it actually opened. Init stores the customer,
 * fills the item rows and the needs list, and shows the model. While the window is open, a recipe
 * drag that ends away from its start point calls Payment.Pay for the needs with CompleteQuest as a
 * callback, which closes the window when the quest completes.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIShopInTouristZoneInterface : WindowBase
{
    /// <summary>
    /// The used animation speed, lower is faster;   
    /// </summary>
    public float animDelay = 8.0f;

    /// <summary>
    /// Holds the Animator objects of instantiated models for reuse; the parent of each entry is
    /// what gets shown or hidden.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();

    [SerializeField]
    private Text timeText;

    [SerializeField]
    GroupLayoutPool taskItems;

    [SerializeField]
    Image mobImage;

    [SerializeField]
    GameObject myPrefab;

    [SerializeField]
    Animator arrowAnimator;

    EntityNPC entityCustomer;
    List<Item> needs;

    Vector2 startPosition;

    private void CancelQuest()
    {
        if (entityCustomer.TryRejectQuest())
        {
            Close();
        }
    }

    private void WaitQuest()
    {
        Close();
    }

    public override void OnOpen()
    {
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
    }

    private void ReciepeDragStart(int itemId)
    {
        startPosition = Input.mousePosition;
    }

    private void ReciepeDragEnd()
    {
        // Any pointer movement counts; a drag released exactly where it started does nothing.
        if (Vector2.Distance(startPosition, Input.mousePosition) > 0f)
        {
            OnRecieptEnter();
        }
    }

    private void OnRecieptEnter()
    {
        Payment.Pay(needs, StatisticTag.NPCQuest, CompleteQuest, null, entityCustomer.ViewGameObject);
    }

    private void CompleteQuest()
    {
        if (entityCustomer.TryCompleteQuest())
        {
            Close();
        }
    }

    public override void OnClose()
    {
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        HideMobsPrefabs();
        // Stops the idle animation loop and any pending task coroutine.
        StopAllCoroutines();
    }

    public static void Show(EntityNPC entity)
    {
        var instance = GUIManager.Instance.GetWindow<UIShopInTouristZoneInterface>();

        instance.Open();

        // Open can refuse, so Init runs only when the window really opened.
        if (instance.IsOpened)
        {
            instance.Init(entity);
        }
    }

    /// <summary>
    /// Builds one row per task with the item id, the player's count and the required count, and
    /// builds needs in the same order; all of this runs in the first step, before the 0.05 s wait.
    /// </summary>
    private IEnumerator InitTask(IList<QuestTask> tasks)
    {
        var index = 0;

        needs = new List<Item>();

        foreach (var task in tasks)
        {
            var element = taskItems.getElement(index, true, true).GetComponent<DragItemPrefab>();
            element.Init(task.itemID, Mimenia.SDK.Player.Current.Items.ItemCount(task.itemID), task.itemCount, false);
            needs.Add(new Item(task.itemID, task.itemCount));
            index++;
        }
        yield return new WaitForSeconds(0.05f);
    }

    private void HideMobsPrefabs()
    {
        foreach (GameObject itrItem in allMobs)
        {
            itrItem.transform.parent.gameObject.SetActive(false);
        }
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();

        foreach (GameObject itrItem in allMobs)
        {
            // Reuses the first cached model whose name appears in the prefab's name and restarts
            // its animation; with no match, a new copy is instantiated.
            if (prefab.name.Contains(itrItem.name))
            {
                itrItem.transform.parent.gameObject.SetActive(true);
                StartAnim(itrItem.GetComponent<Animator>());
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject spite = Instantiate(prefab);
        // Turns off the Billboard and UnitAppearance components on the copy.
        spite.GetComponent<Billboard>().enabled = false;
        spite.GetComponent<UnitAppearance>().enabled = false;
        SpriteRenderer[] allSpriteRenderer = spite.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sprite in allSpriteRenderer)
        {
            // Layer 5 is Unity's built-in UI layer.
            sprite.gameObject.layer = 5;
        }

        GameObject mesh = spite.GetComponentInChildren<Animator>().gameObject;
        allMobs.Add(mesh);
        spite.transform.SetParent(myPrefab.transform);
        spite.transform.localPosition = Vector3.zero;
        // Cancels the mesh's own x scale: a mesh with local scale 2 gets a root scale of 0.5, so
        // it appears at unit size under myPrefab.
        spite.transform.localScale = Vector3.one * (1.0f / mesh.transform.localScale.x);
        spite.transform.rotation = Quaternion.identity;
        StartAnim(mesh.GetComponent<Animator>());
    }

    private void StartAnim(Animator anim)
    {
        anim.CrossFade("Hello", 0.0f);
        arrowAnimator.CrossFade("Start", 0.0f);

        // Stops any earlier idle loop. It also stops InitTask, but by then its rows are built,
        // because StartCoroutine runs a coroutine up to its first yield right away.
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(anim));
    }

    IEnumerator UpdateAnimation(Animator myAnimator)
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);
            // Range(0, 2) returns 0 or 1, so every animDelay seconds "Wait" or "Hello" is picked
            // with roughly equal chance.
            string value = UnityEngine.Random.Range(0, 2) != 0 ? "Wait" : "Hello";
            myAnimator.CrossFade(value, 0.0f);
            arrowAnimator.CrossFade("Start", 0.0f);
        }
    }

    private void Init(EntityNPC entity)
    {
        entityCustomer = entity;
        StopAllCoroutines();
        StartCoroutine(InitTask(entityCustomer.Quest.tasks));
        // The countdown label shows only while the quest has time left.
        if (entityCustomer.Quest.time > 0)
        {
            timeText.text = Clocks.SecToTime(entityCustomer.Quest.time);
            timeText.gameObject.SetActive(true);
        }
        else
        {
            timeText.gameObject.SetActive(false);
        }
        ShowMobsPrefab(entity.EntityData.prefab);
    }
}
