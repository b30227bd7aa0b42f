/*
 * Makes a map entity collectable a limited number of times, optionally gated by a required item
 * and player level. Init reads the life count and required item from filter values. Collect
 * consumes the item, asks every OnCollect handler, decrements lives and plays buffered item
 * effects, either at once or after an OnCollectAnimation coroutine ends. At zero lives the entity
 * is marked temporary and its view shrinks and is destroyed. Remaining lives persist under the key
 * "lv".
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using System.Collections;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    [RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter), typeof(ComponentAnimator))]
    public abstract class EntityCollectable : EntityBase {
        protected ComponentAnimatorData anims;

        public byte LivesMax { get; protected set; }
        public ItemData ItemRequired { get; protected set; }
        public byte Lives { get; protected set; }

        /// <summary>
        /// Non-null while a collect animation runs; CanCollect and Collect both refuse during that
        /// time.
        /// </summary>
        private Coroutine CurrentAnimation;

        public static event Func<EntityCollectable, bool, bool> OnCollect;
        public static event Func<EntityCollectable, IEnumerator> OnCollectAnimation;
        public static event Action<EntityCollectable> OnCollected;

        private FilterValuesLocalData GetFilter() {
            var values = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EntityData);
            if(values == null) {
                Debug.LogError("FilterValues not found!");
                return null;
            }
            return values;
        }
        protected override void Init() {
            base.Init();

            var values = GetFilter();
            // Without filter values Init stops here, so LivesMax, ItemRequired and anims keep
            // their defaults.
            if (values == null)
                return;

            LivesMax = values.GetValue<byte>("Lives", 1);
            ItemRequired = values.GetValue<ItemData>("Required", null);
            
            Lives = LivesMax;

            // Adds a level gate only for required items above level 1: selecting the entity while
            // the player's level is lower shows the required level and the handler returns true.
            if (ItemRequired != null && ItemRequired.Level > 1) {
                var filter = GetData<ComponentMapObjectData>();
                filter.OnSelectFirst += (_b) => {
                    if (Player.level < ItemRequired.Level) {
                        SoaringText.instance.Init(ItemRequired.Level, 1);
                        return true;
                    }
                    return false;
                };
            }
            
            anims = GetData<ComponentAnimatorData>();
        }

        public virtual bool CanCollect() {
            if (CurrentAnimation != null)
                return false;

            if (ItemRequired == null)
                return true;

            return Player.Items.ItemCount(ItemRequired.id) > 0;
        }

        public virtual bool Collect(bool _forced = false) {
            if (CurrentAnimation != null)
                return false;

            // A forced collect skips both the item check and the item removal.
            bool takingNecessaryItem = !_forced && ItemRequired != null;
            if (takingNecessaryItem && !Player.Items.CanRemoveItem(ItemRequired.id, 1)) {
                return false;
            }

            Player.Items.EffectDelayBegin();

            // Every OnCollect handler must return true; on refusal buffering ends, effects of items
            // already added play, and the method returns.
            if (!OnCollect.Execute(this, _forced, Extensions.FuncMode.All, true)) {
                Player.Items.EffectDelayExecute(Player.Items.EffectDelayEnd());
                return false;
            }

            // Effects buffered during the handlers are held here and played later in DoCollect,
            // after any animation, so they appear on the entity's view.
            var stack = Player.Items.EffectDelayEnd();
            if (takingNecessaryItem)
                Player.Items.RemoveItem(ItemRequired.id, 1, ViewGameObject, StatisticTag.ToolUse);
            CollectLivesChange();
            OnCollected.Execute(this);

            // Marked temporary as soon as lives run out, even before an animation finishes.
            if (Lives <= 0)
                IsTemporary = true;

            // With several subscribers, invoking the event returns only the last handler's
            // enumerator; a null result falls through to immediate collection.
            if(OnCollectAnimation != null) {
                var anim = OnCollectAnimation(this);
                if (anim != null) {
                    Player.StartCoroutine(CompleteCollection(anim, () => DoCollect(stack)));
                    return true;
                }
            }

            return DoCollect(stack);
        }
        private bool DoCollect(PlayerItems.EffectStack _stack) {
            foreach (var e in _stack.Stack)
                e.Object = ViewGameObject;
            Player.Items.EffectDelayExecute(_stack);
            if(Lives <= 0) {
                if(ViewGameObject != null) {
                    Destroy(false, false);
                    // Scale goes from its current value to 1, then 1.1, then 0 over 0.8 seconds,
                    // matching the delayed destroy below.
                    TweenScaleMulti.Begin(ViewGameObject, 0.8f, ViewObjectTransform.localScale,
                    Vector3.one,
                    Vector3.one * 1.1f,
                    Vector3.zero
                    );
                    UnityEngine.Object.Destroy(ViewGameObject, 0.8f);
                }
            }
            return true;
        }
        private IEnumerator CompleteCollection(IEnumerator _anim, Action _onComplete) {
            // Runs on the Player object, so the animation does not depend on this entity's view
            // staying active.
            CurrentAnimation = Player.StartCoroutine(_anim);
            yield return CurrentAnimation;
            CurrentAnimation = null;
            _onComplete();
        }

        protected virtual void CollectLivesChange() {
            // The guard keeps the byte from wrapping to 255 when it is already 0.
            if (Lives > 0)
                --Lives;
        }
        
        public override JsonObject Serialize() {
            var data = base.Serialize();
            data.Add("lv", Lives);
            return data;
        }
        public override void Deserialize(JsonObject _data) {
            base.Deserialize(_data);
            // Data without "lv" restores the entity with full lives.
            Lives = _data.Get("lv", LivesMax);
        }
    }
}
