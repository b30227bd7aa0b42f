using UnityEngine;
using System;
using Mimenia.SDK;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Plants are used to produce Items by waiting some period of time.
    /// </summary>
    [RequireComponent(typeof(ComponentJobQueue))]
    public class EntityPlant : EntityCollectable
    {
        public static event Action<EntityPlant> OnReady;
        public static event Action<EntityPlant> OnCollect;
        /// <summary>
        /// Whether plant is dead
        /// </summary>
		public bool IsDead
		{
			get
			{
				// Dead needs all three: no lives left, no job still producing and no fruit waiting
				// to be claimed, so the last fruit can still be harvested.
				return ((Lives == 0) && (jobs.GetCurrentJob() == null) && (!jobs.GotDrop()));
			}
        }
        /// <summary>
        /// Fruit item this plant can give
        /// </summary>
        public ItemData Fruit { get; private set; }
        /// <summary>
        /// Produce job queues
        /// </summary>
        protected ComponentJobQueueData jobs;
        /// <summary>
        /// Init plant
        /// </summary>
        protected override void Init() {
            base.Init();
            jobs = this.GetData<ComponentJobQueueData>();

            ComponentMapObjectData selectable = this.GetData<ComponentMapObjectData>();
            selectable.OnSelectFirst += (_b) => {
				// Returning true marks the tap as handled by the harvest; false lets the normal
				// selection go ahead.
				if (_b && jobs.GotDrop() && jobs.IsClaimAllowed())
                {
					jobs.ClaimDrop(true);
                    EntityPlant.OnCollect.Execute(this);
                    return true;
                }
                return false;
            };

            // Finishing a job routes through OnStateChanged so the plant shows the ready animation
            // and raises OnReady.
            jobs.OnProduceFinish += (_data, _job) => { OnStateChanged(EntityState.IDLE); };
            jobs.OnDropClaimed += OnHarvest;

            if (jobs.Settings.RecipeList.Count == 0)
            {
                Debug.LogError("Fruit for " + EntityData.name + " is not specified!");
                return;
            }

            // Only the first recipe is used as the fruit; if the list is empty Fruit stays null
            // and StartGrow queues a null job.
            Fruit = jobs.Settings.RecipeList[0].Item.Data;
        }

        public override void Start()
        {
            base.Start();
            StartGrow();
        }

        /// <summary>
        /// Start growing
        /// </summary>
        private void StartGrow()
        {
            // Lives is spent when a job starts, not on harvest, so a plant with 1 life grows once
            // more and then dies after that fruit is claimed. No new job while a drop or job is
            // pending, which keeps at most one fruit in flight.
            if (((jobs.GotDrop() == false) & (jobs.GotJob() == false)) && (Lives > 0))
            {
                Lives--;
				jobs.AddJob(Fruit);
            }
        }

        /// <summary>
        /// Called when the drop has been claimed
        /// </summary>
        /// <param name="_componentJobQueueData"></param>
        /// <param name="_drop"></param>
        protected void OnHarvest(ComponentJobQueueData _componentJobQueueData, EntityDrop _drop)
        {
            // Growing must restart before the dead check, since IsDead looks at the job just
            // queued; checking first would mark a plant with lives left as dead.
            StartGrow();

            if (IsDead)
            {
                anims.SwitchToState("dead");
                CurrentEntityState = EntityState.NONE;
            }
            else if (jobs.GotDrop() == false)
            {
                // it still can be ready (able to give a drop) right after claim, as it will start to process second job to just created drop.
                // all after state changes to IDLE like when first get created.
                anims.SwitchToState("grow");
                CurrentEntityState = EntityState.NONE;
            }
        }

        /// <summary>
        /// Returns whether we got an item to claim
        /// </summary>
        /// <returns></returns>
        public bool GotDrop()
        {
            return jobs.GotDrop();
        }

        /// <summary>
        /// Override current state of the plant. Plant can't be idle.
        /// </summary>
        /// <param name="_newState"></param>
        /// <returns></returns>
        protected override EntityState OnStateChanged(EntityState _newState)
        {
            // Without a view there is nothing to animate, so events are skipped too.
            if (ViewObject == null) return _newState;

            switch (_newState)
            {
                case EntityState.NONE:
                case EntityState.IDLE:
                    if (IsDead) anims.SwitchToState("dead");
                    else if (jobs.GotDrop())
                    {
                        OnReady?.Invoke(this);
                        anims.SwitchToState("ready");
                    }
                    break;
            }

            return _newState;
        }

        /// <summary>
        /// Overrides collectable check
        /// </summary>
        public override bool CanCollect()
        {
            // A plant can be cleared away only once it is dead, on top of the base rules.
            return (IsDead && base.CanCollect());
        }

        /// <summary>
        /// Overrides collection event, only if it is dead
        /// </summary>
        public override bool Collect(bool _forced = false)
        {
            if (!IsDead) return false;
            return base.Collect(_forced);
        }
    }
}
