/*
 * Base for entities that produce items through a job queue. It starts jobs from recipes, paying
 * for missing ingredients where needed, reports ready, idle and working states, and claims drops
 * together with their item effects. Init caches the queue, map and animator data and forwards
 * queue events to static events shared by every producer, so one listener hears about all of them.
 * The jobs and map fields are only set in Init, so subclasses call base.Init before using them.
 */
using UnityEngine;
using System;
using Mimenia.SDK.Items;
using JetBrains.Annotations;

namespace Mimenia.SDK.Entities {

    [RequireComponent(typeof(ComponentJobQueue))]
    public class EntityProducer : EntityBase {

        public struct BonusValue {
            public float CoinKoef;
            public float GoodsKoef;

            public BonusValue (float _coin, float _goods) {
                this.CoinKoef = _coin;
                this.GoodsKoef = _goods;
            }
        }

        protected ComponentMapObjectData map;
        protected ComponentAnimatorData anim;
        /// <summary>
        /// Subclasses can clear this before Init to skip the start/end animator hooks.
        /// </summary>
        protected bool UseAnimator = true;

        public ComponentJobQueueData jobs { get; protected set; }

        /// <summary>
        /// Событие попытки забрать продукт
        /// </summary>
        public static event Func<EntityProducer, bool> OnTryCollect;
        /// <summary>
        /// Событие готовности
        /// </summary>
        public static event Action<EntityProducer> OnReady;
        /// <summary>
        /// Событие забора продукта
        /// </summary>
        public static event Action<EntityProducer> OnCollect;
        /// <summary>
        /// Событие простоя
        /// </summary>
        public static event Action<EntityProducer> OnIdle;
        /// <summary>
        /// Событие старта
        /// </summary>
        public static event Action<EntityProducer> OnStart;
        /// <summary>
        /// Событие окончания бонуса
        /// </summary>
        public static event Action<EntityProducer> OnBonusEnd;

        protected override void Init () {
            base.Init();
            jobs = this.GetData<ComponentJobQueueData>();
            map = this.GetData<ComponentMapObjectData>();
            anim = this.GetData<ComponentAnimatorData>();
            if (anim != null && UseAnimator) {
                jobs.OnProduceBegin += (_data, _job) => { anim.SwitchToState("start"); };
                // Switches to end only once the queue has no job left, so queued jobs keep the
                // start state.
                jobs.OnProduceFinish += (_data, _job) => { if (!_data.GotJob()) anim.SwitchToState("end"); };
            }
            if (jobs.Settings.UseBonusTime) jobs.OnBonusEnd += () => { Extensions.Execute(OnBonusEnd, this); };
            jobs.OnProduceBegin += (_data, _job) => { Extensions.Execute(OnStart, this); };
            jobs.OnProduceFinish += (_data, _job) => { Extensions.Execute(OnReady, this); };
        }

        /// <summary>
        /// Re-announces the current state when the view appears, so listeners learn about producers
        /// that are already ready or idle.
        /// </summary>
        protected override void OnViewEnable () {
           
            if (IsReady()) {
                Extensions.Execute(OnReady, this);
            }
            if (IsIdle()) {
                Extensions.Execute(OnIdle, this);
            }
        }

        public virtual bool StartJob (ItemCraftData _recipe) {
            if (_recipe == null) {
                Debug.LogError("Reciece is null for " + this.EntityData);
                return false;
            }
            // A single-ingredient recipe whose ingredient is a growable resource used up
            // everywhere starts without payment. Otherwise ingredients are taken from stock; if
            // that fails, Payment.Pay is offered and the job is added only in its callback.
            if (!(_recipe.Components.Count == 1 && EntityFarm.IsAllSpent(_recipe.Components[0]))) {
                if (!Player.Items.RemoveItems(_recipe.Components, ViewGameObject, Plugins.StatisticTag.RECIPE)) {
                    Payment.Pay(_recipe.Components, Plugins.StatisticTag.ITEMS_PRODUCED, () => {
                        jobs.AddJob(_recipe);
                        AudioController.Play("pop");
                    }, null, ViewGameObject);
                    // Returns false even though the payment callback may still add the job;
                    // map.Pump is skipped on that path.
                    return false;
                }
            }
            map.Pump();
            jobs.AddJob(_recipe);
            return true;
        }

        /// <summary>
        /// Uses the first configured recipe. An empty list passes null, which logs an error and
        /// returns false.
        /// </summary>
        public bool StartJob () {
            ItemCraftData recipe = null;
            if (jobs.Settings.RecipeList.Count > 0) recipe = jobs.Settings.RecipeList[0];
            return StartJob(recipe);
        }

        public virtual bool StartJob (ItemData _item) {
            if (_item == null) {
                Debug.LogError("Item does not exists");
                return false;
            }
            // Looks up this item's recipe for this entity's data and reuses the recipe overload.
            var rec = _item.GetRecipe(this.EntityData);
            return StartJob(rec);
        }

        public bool IsReady () {
            return jobs.GotDrop();
        }

        public virtual bool IsIdle () {
            return !jobs.GotJob() && !jobs.GotDrop();
        }

        public bool IsWorking () {
            return jobs.GotJob();
        }

        [NotNull]
        public EntityDrop[] GetDrop () {
            return jobs.GetDrop();
        }

        /// <summary>
        /// Забрать продукт
        /// </summary>
        public virtual bool TryCollect (EntityDrop _drop = null) {
            if (!IsReady()) return false;
            // The combined OnTryCollect result must be true. From here, item effects are buffered
            // until the outcome of the claim is known.
            bool result = Extensions.Execute(OnTryCollect, this, Extensions.FuncMode.Any, true);
            if (!result) return false;
            this.Player.Items.EffectDelayBegin();
            if (_drop == null) {
                // On a failed claim the buffered effects are flushed at once. Claiming all then
                // raises OnCollect, while a single drop raises OnReady, and false is returned.
                if (!jobs.ClaimDropAll(true, null, DisplayType.Drop)) {
                    this.Player.Items.EffectDelayExecute(this.Player.Items.EffectDelayEnd());
                    Extensions.Execute(OnCollect, this);
                    return false;
                }
            } else {
                if (!jobs.ClaimDrop(_drop, false, DisplayType.Drop, true)) {
                    this.Player.Items.EffectDelayExecute(this.Player.Items.EffectDelayEnd());
                    Extensions.Execute(OnReady, this);
                    return false;
                }
            }
            var stack = this.Player.Items.EffectDelayEnd();
            // Factories deliver effects after a 0.4 s delay, and farms keep the effects' own
            // objects. Other categories point each effect at the bubble node, or null, before
            // executing.
            if (this.EntityData.Category == EntityCategory.Factory) {
                Controller.StartCoroutine(WaitAndDrop(stack));
            } else {
                if (this.EntityData.Category != EntityCategory.Farm) {
                    foreach (var item in stack.Stack) {
                        item.Object = BubbleNode == null ? null : BubbleNode.gameObject;
                    }
                }
                this.Player.Items.EffectDelayExecute(stack);
            }
            map.Pump();
            Extensions.Execute(OnCollect, this);
            // OnIdle is raised after every successful collect, whatever the queue still holds.
            Extensions.Execute(OnIdle, this);
            return true;
        }

        /// <summary>
        /// Points the buffered effects at the bubble node after the wait, so a node that has gone
        /// by then yields null objects.
        /// </summary>
        protected System.Collections.IEnumerator WaitAndDrop (PlayerItems.EffectStack stack) {
            yield return new WaitForSeconds(0.4f);
            foreach (var item in stack.Stack) {
                item.Object = BubbleNode == null ? null : BubbleNode.gameObject;
            }
            this.Player.Items.EffectDelayExecute(stack);
        }
    }
}
