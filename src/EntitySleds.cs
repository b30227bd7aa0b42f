/*
 * Keeps one Santa entity tied to this board. Santa is summoned when the board becomes available,
 * or, when rewards are pended, after a reward is collected successfully. When a quest on the board
 * completes, Santa's view is removed with a puff effect. Start looks up an existing Santa or waits
 * for one to be created, so that with pended rewards Santa's view is destroyed whenever it becomes
 * visible while rewards are still waiting. Destroy removes these handlers.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntitySleds : EntityBoard
{
    /// <summary>
    /// Set by SummonSanta, Start or FindSanta, and cleared in Destroy.
    /// </summary>
    private EntitySanta santa;

    protected override void Init()
    {
        base.Init();
        OnQuestComplete += SendSanta;

        // The overload that matches each event's delegate is bound: the flag picks reward
        // collection or availability as the moment Santa appears.
        if (DoPendRewards)
            OnCollectReward += SummonSanta;
        else
            OnAvailable += SummonSanta;
    }

    private void SummonSanta()
    {
        if (santa == null)
        {
            // Santa is built from the first database entry with EntitySanta behaviour, at the
            // origin, under this board's Controller.
            santa = (EntitySanta)EntityBase.Create((EntityData)EntityDatabase.instance.GetByBehaviour<EntitySanta>().First(), Vector3.zero, null, Controller);
        }
        // A view is built only when none exists. A Santa that is not idle starts at the board's
        // pre-entrance position.
        if (santa != null && santa.ViewObject == null)
        {
            if (santa.CurrentEntityState != EntityState.IDLE)
                santa.ViewObjectCreate(this.GetData<ComponentMapObjectData>().PreEntrancePosition());
            else
                santa.ViewObjectCreate();
        }
    }

    private void SummonSanta(bool _isSuccess)
    {
        if (_isSuccess)
        {
            // After a delay of 2, Santa is summoned only if there is no vehicle or the vehicle is
            // available.
            ViewObject.CallTimeout(() =>
            {
                if (Vehicle == null || Vehicle.available)
                    SummonSanta();
            }, 2);
        }
    }

    private void SendSanta(EntityBoard _entityBoard, QuestInfo _questInfo)
    {
        if (santa != null)
        {
            ClickerObjectBase.PlayPuff(santa.ViewObjectWorldPosition, "Puff");
            // Only the view is destroyed and the reference is kept, so a later SummonSanta
            // rebuilds just the view.
            santa.ViewObjectDestroy();
        }
    }

    public override void Start()
    {
        base.Start();
        santa = Player.Entities.GetEntity<EntitySanta>();
        if (DoPendRewards)
        {
            if (santa != null)
                santa.OnThisEntityVisibility += DisableSanta;
            else
                EntityBase.OnEntityCreate += FindSanta;
        }
    }

    private void FindSanta(EntityBase _entityBase)
    {
        EntitySanta findedSanta = _entityBase as EntitySanta;
        if (findedSanta != null)
        {
            santa = findedSanta;
            santa.OnThisEntityVisibility += DisableSanta;
            // Unsubscribes itself after the first Santa is found, so later entity creations are
            // ignored.
            EntityBase.OnEntityCreate -= FindSanta;
        }
    }

    private void DisableSanta(EntityView _entityView, bool _b)
    {
        if (_b && Rewards.Count > 0)
            santa.ViewObjectDestroy();
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (DoPendRewards && santa != null)
            santa.OnThisEntityVisibility -= DisableSanta;
        // Removed unconditionally because FindSanta stays subscribed if no Santa ever appeared;
        // removing a handler that was never added does nothing.
        EntityBase.OnEntityCreate -= FindSanta;
        santa = null;
        base.Destroy(_isClearing, _removeViewObject);
    }
}
