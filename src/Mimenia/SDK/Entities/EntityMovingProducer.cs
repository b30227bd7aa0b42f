/*
 * A producer that wanders within its nearest clicker area and works from a stock of charges.
 * Feeding it its recipe components refills charges to ChargesMax and runs a short "Feed" job; each
 * later job spends one charge. With no charges, no drop and no job it is hungry: it stands still,
 * the map focuses on tap and the animator's IsHungry is set. Ready and collect events resize its
 * map footprint and collider, and charges are saved under "c".
 */
using System;
using System.Linq;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    using Items;
    using Plugins;
    using Quests;
    using Tools;

    [RequireComponent(typeof(ComponentMapObject))]
    public class EntityMovingProducer : EntityProducer{

        protected Unit Unit;

        private int charges;
        /// <summary>
        /// The setter calls UpdateFocus, so focus and animation follow every change, including the
        /// one made in Deserialize.
        /// </summary>
        public int Charges { get { return charges; } set { charges = value; UpdateFocus(); } }
        /// <summary>
        /// Hungry means no charges, no unclaimed drop and no running job; zero charges with a drop
        /// still waiting is not hungry.
        /// </summary>
        private bool IsHungry { get { return Charges <= 0 && !jobs.GotDrop() && !jobs.GotJob(); } }
        private void UpdateFocus() {
            map.FocusOnTap = IsHungry;
            if(anim != null) {
                anim.SetBool("IsHungry", IsHungry);
                anim.SetTrigger("Idle");
                // Movement is refreshed here only when an animator is present.
                StartMove();
            }
        }
        public int ChargesMax { get; protected set; }

        protected override void Init(){
            // Set before base.Init so base initialisation sees it.
            UseAnimator = false;
            base.Init();
            
            // Because of the &&, TryCollect runs only when the first-selection argument is true.
            map.OnSelectFirst += _b => _b && TryCollect(null);
            map.IsDynamic = true;
            map.FocusOnTap = false;
			map.IsDraggable = false;

            // After drops are claimed, work continues while charges remain; at zero the producer
            // waits to be fed.
            jobs.OnDropsClaimed += (ComponentJobQueueData _data) => {
                if(Charges > 0)
                    StartJob();
            };

            OnReady += EntityProducer_OnReady;
            OnCollect += EntityMovingProducer_OnCollect;
            // Read from the entity data key "collect_count", defaulting to 20.
            ChargesMax = FilterValues.GetValue<int>(EntityData, "collect_count", 20);
            var r = jobs.Settings.RecipeList.First();
            // Request is the first component of the first recipe, or null when that recipe is
            // null.
            Request = r == null ? null : r.Components.First();
        }

        public Item Request;

		public override void Start(){
			base.Start();
            if(Charges != 0)
                StartJob();
            map.FocusOnTap = IsHungry;
		}

        /// <summary>
        /// Ignores events that belong to other producers.
        /// </summary>
        private void EntityMovingProducer_OnCollect(EntityProducer obj) {
            if(obj != this)
                return;
            if(Unit != null){
				Unit.StopWalking();
                if (anim != null) {
                    anim.SetTrigger("Collect");
                    anim.SwitchToState("Collect");
                }
                UpdateFocus();
            }

            if (map != null && map.mapObject != null)
            {
                // The footprint shrinks to 1x1x1 on collect and grows to 2x2x2 on ready, each time
                // followed by a collider reset.
                map.MapSize = new Vector3(1,1,1);
                map.mapObject.ResetCollider();
            }
        }

        private void EntityProducer_OnReady(EntityProducer obj)
        {
            if (obj != this)
                return;
            UpdateFocus();

            if (map != null && map.mapObject != null)
            {
                map.MapSize = new Vector3(2,2,2);
                map.mapObject.ResetCollider();
            }
        }

        /// <summary>
        /// The view is created and the camera follows it; base OnBuilt is not called.
        /// </summary>
        public override void OnBuilt(){
			ViewObjectCreate();
			GameCamera.instance.Follow(ViewObjectTransform);
		}

		protected override void OnViewEnable(){
            // The Unit and its appearance are looked up again on each enable from the current map
            // object.
            Unit = map.mapObject.GetComponentInChildren<Unit>();
            Unit.appearance = Unit.appearanceNode.GetComponent<UnitAppearance>();
            if (anim != null) {
                anim.SetBool("IsHungry", IsHungry);
                anim.SetBool("IsReady", false);
                anim.SetTrigger("Idle");
            }
            
			// Movement waits for the player to finish loading; the handler then unsubscribes
			// itself.
			if(!Player.Loaded)
				Player.OnAfterLoaded += Player_OnAfterLoaded;
			else StartMove();
            base.OnViewEnable();
		}
		protected override void OnViewDisable(){
			// Unsubscribed on disable, so a hidden view does not start moving after the load.
			Player.OnAfterLoaded -= Player_OnAfterLoaded;
            base.OnViewDisable();
		}
		private void Player_OnAfterLoaded(Player _player, bool _firstLoad){
            if(_player != Player)
				return;
			StartMove();
			Player.OnAfterLoaded -= Player_OnAfterLoaded;
		}

		private void StartMove(){
            if (Unit == null)
                return;
			var area = BuyableClickersManager.Instance.GetNearestArea(this);
            // A view outside its area is moved to a random point inside it.
            if (!area.Contains(ViewObjectPosition))
                ViewObjectPosition = area.GetRandomPoint(true);

            // A hungry producer stops or idles; otherwise it wanders over the area's centre and xz
            // size unless it is already walking.
            if (IsHungry)
            {
				if(Unit.IsMoving)
					Unit.StopWalking();
				else
					Unit.appearance.OnStop();
			}else{
                if (Unit.IsMoving)
                    return;
				Unit.MoveAroundGlobal(area.center, area.size.xz());
			}
		}

        private void DoStartJob(ItemCraftData _recipe)
        {
            // Charges are refilled first, so StartJob takes the queue path; with ChargesMax 20 it
            // adds the job and leaves 19.
            Charges = ChargesMax;
            StartJob(_recipe);
            // The feed job's end is set to three seconds from now, matching the three-second focus
            // refresh below.
            jobs.GetCurrentJob().endingTime = Tools.Clocks.time + 3;
            if (Unit != null)
            {
                Unit.StopWalking();
                if (anim != null)
                {
                    anim.ResetTrigger("Idle");
                    anim.ResetTrigger("Move");
                    anim.SwitchToState("Feed");
                }

                Unit.CallTimeout(() => UpdateFocus(), 3f);
            }
        }

        public override bool StartJob(ItemCraftData _recipe)
        {
            // Only one job runs at a time.
            if(jobs.GotJob())
                return false;

            if(_recipe == null) {
				Debug.LogError("Recipe not found for " + EntityData.name);
				return false;
			}

            // At zero charges the recipe is paid for from inventory; if removal fails, the job
            // start goes into Payment.Pay's callback and this call returns false.
            if(Charges == 0){
                if(!Player.Items.RemoveItems(_recipe.Components, ViewGameObject, Plugins.StatisticTag.RECIPE))
                    Payment.Pay(_recipe.Components, Plugins.StatisticTag.RECIPE, ()=>{
                        DoStartJob(_recipe);
                        AudioController.Play("exp");
                    }, null, ViewGameObject);
                else{
                    AudioController.Play("exp");
                    DoStartJob(_recipe);
                    return true;
                }
                return false;
            }

            // With charges left, the job is queued and one charge is spent.
            jobs.AddJob(_recipe);
            Charges--;
            return true;
		}

        public override bool StartJob(ItemData _item){
            var r = jobs.Settings.RecipeList.First();
            // Accepts an item only if it is a component of the first recipe, then calls the
            // parameterless StartJob overload.
            if (r == null || r.Components.Find(_t => _t.Data == _item) == null)
                return false;
            return StartJob();
        }

        public override JsonObject Serialize(){
            var rez = base.Serialize();
            rez["c"] = Charges;
            return rez;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);
            // Without a saved value, charges start at ChargesMax - 1, which is 19 with the default
            // maximum of 20.
            Charges = JSONHelper.Get(_data, "c", ChargesMax - 1);
        }
    }

}
