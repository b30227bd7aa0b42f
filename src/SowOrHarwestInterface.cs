/*
 * A feed panel that handles a recipe or basket icon dropped onto an entity view. DragHandle checks
 * that the hit entity has the target's category, raises OnDrag, and routes by index. A positive
 * index pays for a recipe and queues its job; zero or below collects the entity's drops. When the
 * drag ends, the saved camera zoom is restored, OnDragEnd fires and the panel closes.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class SowOrHarwestInterface : UIFeedBase {
    public static event Action<EntityView> OnDrag;
    public static event Action OnDragEnd;

    #region Main

    protected override void SetUIInfo(ref FeedUIResult _info) {
        _info.HarvestSprite = targetJob.Settings.CollectorImage;
    }

    protected override void ReciepeDragEnd() {
        IsDragging = false;
        if (lastZoom >= 0) {
            GameCamera.instance.Zoom(lastZoom);
            lastZoom = -1;
        }
        OnDragEnd.Execute();
        Close();
    }

    protected override bool DragHandle(GameObject _object, int _reciepeId) {
        // With no target, the panel unhooks its drag handlers from UIEventManager and rejects the
        // drop.
        if (target == null) {
            Debug.LogError("Target not found in " + GetType().Name);
            UIEventManager.onReciepeDragStart -= ReciepeDragStart;
            UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
            return false;
        }
        EntityView tget = _object.GetComponent<EntityView>();
        if (tget != null && tget.Entity != null) {
            // A view of another category hides the panel and items. A hit without an entity
            // returns false and leaves the panel as it is.
            if (target.EntityData.Category == tget.Entity.EntityData.Category) {
                OnDrag.Execute(tget);
                OnRecieptEnter(_reciepeId, tget.Entity);
                return true;
            } else
                HidePanelAndItems();
        }
        return false;
    }

    /// <summary>
    /// Добавление рецепта в залу / грядку
    /// </summary>
    /// <param name="id">Индекс элемента в списке рецептов</param>
    /// <param name="entity">Целевая грядка или зала с которой идет взаимодействие</param>
    private void OnRecieptEnter(int id, EntityBase entity) {
        // Index 0 is the basket slot, and recipes start at 1.
        if (id > 0) {
            ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
            Queue<EntityJob> jobs = data.GetJobs();
            if (entity.EntityData == target.EntityData) {
                // A job is queued only while the queue holds no more than GetQueueSlots() jobs and
                // no drop is waiting. For example, with 2 slots, a queue of 2 still accepts a new
                // job.
                if (jobs == null || jobs.Count < data.GetQueueSlots() + 1)
                    if (data.GotDrop() == false) {
                        ItemCraftData recipeData = data.Settings.GetRecipe(id);
                        if (recipeData != null) {
                            // AddJob runs only in Payment's success callback, after the recipe
                            // components have been charged.
                            Payment.Pay(recipeData.Components, StatisticTag.CraftJob, () => AddJob(recipeData.Item.id, entity), null, entity.ViewGameObject);
                        } else {
                            Debug.LogError("Can't find recipe for item with it " + id);
                        }
                    }
            }
        } else {
            OnBasketEnter(entity);
        }
    }

    private void OnBasketEnter(EntityBase entity) {
        ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
        if (data.GotDrop() == false) {
            return;
        }
        // If claiming all drops fails, each drop is copied into an Item list and shown in the
        // extend-storage window.
        if (data.ClaimDropAll() == false) {
            List<Item> craftItems = new List<Item>(data.GetDrop().Length);
            foreach (EntityProduction _item in data.GetDrop()) {
                craftItems.Add(_item);
            }
            UIExtendStorageInterface.Show(craftItems);
        }
    }

    private void AddJob(int id, EntityBase entity) {
        entity.GetData<ComponentJobQueueData>().AddJob(ItemDatabase.instance[id]);
    }

    #endregion
}
