/*
 * Queues dropped items and shows them one at a time in a queued window with a vignette. The window
 * closes after time seconds, on a click on it, or on the camera's pre-click. Each close runs the
 * drop action, which plays resource particles for the head item, removes it, and queues the window
 * again for the next item. Once Payment.DidPaid is set, Show clears the queue and the pending
 * action instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDropInterface : WindowBase, IPointerClickHandler
{
    [SerializeField] private Image itemImage;
    public static ItemDropInterface instance = null;
    private Action drop;
    private List<Item> queue = new List<Item>();
    public float time = 3f;

    public void Show(int id, int count, bool isNew = true)
    {
        if (Payment.DidPaid)
        {
            drop = null;
            queue.Clear();
            return;
        }

        // New drops are filtered by item id, so a second drop of an id already queued is ignored,
        // count included. Re-shows from the drop action pass isNew false so nothing is added.
        if (isNew)
        {
            bool shown = false;
            foreach(Item item in queue)
            {
                if(item.id == id)
                {
                    shown = true;
                    break;
                }
            }
            if (!shown)
                queue.Add(new Item(id, count));
        }

        drop = () =>
               {
                    if (queue.Count == 0) return;
                   // value is the player's current count of the head item, passed to the particles
                   // along with the queued count.
                   int value = Player.Current.Items.ItemCount(queue[0].id);
                    HUD.instance.SetupResourceParticles(queue[0].id, Vector3.zero, (int)queue[0].Count, value);
                    queue.Remove(queue[0]);
                   if(queue.Count >= 1)
                      Show(queue[0].id, (int)queue[0].Count, false);
               };
        GUIManager.Instance.OpenWindowQueued<ItemDropInterface>();
    }

    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        // Opening is refused when the queue is empty, so a window queued after the last item was
        // consumed does not show.
        if (queue.Count > 0)
        {
            itemImage.sprite = queue[0].Data.icon;
            return base.Open(_entity);
        }
        return false;
    }

    public override void OnOpen()
    {
        GUIVignette.Show(5f);
        GameCamera.instance.preClick += OnPreClick;
        StartCoroutine(Wait());
    }

    public override void OnClose()
    {
        GUIVignette.Hide(5f);
        GameCamera.instance.preClick -= OnPreClick;
        Extensions.Execute(drop);
    }

    private void OnPreClick()
    {
        StopAllCoroutines();
        this.Close();
    }

    protected override void Awake()
    {
        instance = this;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        this.Close();
    }

    public IEnumerator Wait() {
        yield return new WaitForSeconds(time);
        this.Close();
    }
}
