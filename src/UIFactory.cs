/*
 * Runs the farm window for business entities. It starts a job when a recipe is dragged far enough,
 * and it keeps the task panel and the full-drop warning in step with the target's job queue
 * events. SetTargets subscribes the handlers and caches the target as a business. OnClose clears
 * that cache, unsubscribes from targetJob and restores the camera zoom saved in OnOpen. Opening a
 * producer that already has a drop waiting collects it instead, and the window stays closed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class UIFactory : UIFarm
{
    public TaskPanel TaskPanel;
    public Text attentionText;
    private EntityBusiness _factory;

    private Vector3 startPosition;

    protected override void ReciepeDragStart(int _reciepeId)
    {
        startPosition = Input.mousePosition;
        // Remembered here so that ReciepeDragEnd knows which item to start.
        producing = ItemDatabase.instance[_reciepeId];
    }

    protected override void ReciepeDragEnd()
    {
        // A pointer move under 50 screen pixels counts as a tap, and no job starts; for example,
        // from (100,100) to (130,130) is about 42.4 pixels and is ignored.
        if (Vector2.Distance(startPosition, Input.mousePosition) < 50f)
        {
            return;
        }

        if (_factory != null)
        {
            // A job is only started on a factory that has no running job and room in its drop.
            if (_factory.IsIdle() && !_factory.DropIsFull())
            {
                if (_factory.StartJob(producing))
                {
                    AudioController.Play("pop");
                }
                
                // The panel is refreshed even when StartJob returns false.
                TaskPanel.Refresh();
            }
        }
    }

    protected override void SetUIInfo(ref UIFeedBase.FeedUIResult _info)
    {
        List<ItemCraftData> receipes = targetJob.Settings.RecipeList;
        if (receipes.Count > 0)
        {
            _info.Receipes = receipes;
        }

        ShowPanel();
    }

    protected override void SetTargets(EntityBase _entity)
    {
        target = _entity;
        ComponentJobQueueData jobData = target.GetData<ComponentJobQueueData>();

        // Handlers are added on every call and removed in OnClose, so a closed window hears no
        // job of its last target.
        jobData.OnDropUpdate += JobOnOnDropUpdate;
        jobData.OnProduceBegin += JobOnOnProduceBegin;
        jobData.OnProduceFinish += JobOnOnProduceBegin;
        _factory = target as EntityBusiness;
        // The warning text is shown only while the drop is full.
        attentionText.enabled = _factory.DropIsFull();
    }

    private void JobOnOnDropUpdate(ComponentJobQueueData componentJobQueueData)
    {
        // If no factory is cached, it is taken from the entity that raised the event.
        if (_factory == null)
            _factory = componentJobQueueData.Entity as EntityBusiness;

        if (_factory == null)
            return;

        attentionText.enabled = _factory.DropIsFull();
    }

    private void JobOnOnProduceBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
    {
        // The same handler serves both the begin and finish events. It rebuilds the panel for this
        // factory's queue, or for any queue while no factory is cached.
        if (_factory == null || componentJobQueueData.Entity == _factory)
        {
            TaskPanel.Init(componentJobQueueData);
        }
    }


    public override void OnOpen()
    {
        // The current zoom is kept so OnClose can return to it; -1 there means there is nothing to
        // restore.
        lastZoom = GameCamera.instance.zoom;
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.FarmUI);
        TaskPanel.Open();
        base.OnOpen();
    }

    protected override void AfterInit()
    {
        base.AfterInit();

        TaskPanel.Init(targetJob);
    }

    public override bool Open(EntityBase _entity)
    {
        EntityProducer producer = _entity as EntityProducer;
        // When the producer's drop is ready, tapping collects it and the method returns false
        // without calling base.Open.
        if (producer != null && producer.jobs.GotDrop())
        {
            producer.TryCollect(null);
            return false;
        }
        base.Open(_entity);

        return true;
    }

    public override void OnClose()
    {
        if (lastZoom >= 0)
        {
            GameCamera.instance.Zoom(lastZoom);
            lastZoom = -1;
        }

        TaskPanel.Close();
        _factory = null;
        targetJob.OnDropUpdate -= JobOnOnDropUpdate;
        targetJob.OnProduceBegin -= JobOnOnProduceBegin;
        targetJob.OnProduceFinish -= JobOnOnProduceBegin;
        base.OnClose();
    }
}
