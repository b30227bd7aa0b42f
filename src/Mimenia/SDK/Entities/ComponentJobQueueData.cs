/*
 * Runs a timed production queue for one entity and keeps the finished output as a list of drops
 * the player can claim. AddJob overloads go through MakeJob, which chains each job's absolute end
 * time onto the previously added job. UpdateSecond dequeues every job that is done, turns item
 * jobs into drops, optionally appends a shared bonus drop, and announces the next job. ClaimDrop
 * and ClaimDropAll move drops into the player's items and award experience. Serialize and
 * Deserialize persist the jobs, the drops and any purchased slots, and SlotPurchase or
 * SlotPurchaseADS raise the slot count one at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using YCoolSDK.Channel;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Each notification raises the per-instance delegate first and then its static counterpart, so
    /// a listener on the Global events hears from every queue while an instance listener hears only
    /// from its own. OnProduceUpdate and OnQueueUpdate have no static counterpart.
    /// </summary>
    public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings>
    {
        /// <summary>
        /// Handlers receive the same isAllowed variable by reference, starting at true, and are
        /// invoked in order, so a later handler sees and can overwrite what an earlier one wrote.
        /// </summary>
        public delegate void TryClaimDelegate(ComponentJobQueueData _data, ref bool _isAllowed);

        /// <summary>
        /// Static backing fields are shared by every instance, so subscribers must remove
        /// themselves or they stay referenced for the life of the program.
        /// </summary>
        private static Action<ComponentJobQueueData, EntityJob> OnStaticProduceEnqueue;
        private static Action<ComponentJobQueueData, EntityJob> OnStaticProduceBegin;
        private static Action<ComponentJobQueueData, EntityJob> OnStaticProduceFinish;
        private static Action<ComponentJobQueueData> OnStaticDropUpdate;
        private static Action<ComponentJobQueueData, EntityDrop> OnStaticDropClaimed;
        private static Action<ComponentJobQueueData> OnStaticDropsClaimed;

        private Action<ComponentJobQueueData, EntityJob> onProduceEnqueue;
        private Action<ComponentJobQueueData, EntityJob> onProduceBegin;
        private Action<ComponentJobQueueData, EntityJob> onProduceUpdate;
        private Action<ComponentJobQueueData, EntityJob> onProduceFinish;
        private Action<ComponentJobQueueData> onDropUpdate;
        private Action<ComponentJobQueueData, EntityDrop> onDropClaimed;
        private Action<ComponentJobQueueData> onDropsClaimed;

        private Action onQueueUpdate;

        public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceEnqueue
        {
            add { OnStaticProduceEnqueue += value; }
            remove { OnStaticProduceEnqueue -= value; }
        }
        public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceBegin
        {
            add { OnStaticProduceBegin += value; }
            remove { OnStaticProduceBegin -= value; }
        }
        public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceFinish
        {
            add { OnStaticProduceFinish += value; }
            remove { OnStaticProduceFinish -= value; }
        }
        public static event Action<ComponentJobQueueData> OnGlobalDropUpdate
        {
            add { OnStaticDropUpdate += value; }
            remove { OnStaticDropUpdate -= value; }
        }
        public static event Action<ComponentJobQueueData, EntityDrop> OnGlobalDropClaimed
        {
            add { OnStaticDropClaimed += value; }
            remove { OnStaticDropClaimed -= value; }
        }
        public static event Action<ComponentJobQueueData> OnGlobalDropsClaimed
        {
            add { OnStaticDropsClaimed += value; }
            remove { OnStaticDropsClaimed -= value; }
        }
        public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue
        {
            add { onProduceEnqueue += value; }
            remove { onProduceEnqueue -= value; }
        }

        public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin
        {
            add { onProduceBegin += value; }
            remove { onProduceBegin -= value; }
        }

        public event Action<ComponentJobQueueData, EntityJob> OnProduceUpdate
        {
            add { onProduceUpdate += value; }
            remove { onProduceUpdate -= value; }
        }

        public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish
        {
            add { onProduceFinish += value; }
            remove { onProduceFinish -= value; }
        }

        public event Action<ComponentJobQueueData> OnDropUpdate
        {
            add { onDropUpdate += value; }
            remove { onDropUpdate -= value; }
        }

        public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed
        {
            add { onDropClaimed += value; }
            remove { onDropClaimed -= value; }
        }

        public event Action<ComponentJobQueueData> OnDropsClaimed
        {
            add { onDropsClaimed += value; }
            remove { onDropsClaimed -= value; }
        }
        public event Action OnQueueUpdate
        {
            add { onQueueUpdate += value; }
            remove { onQueueUpdate -= value; }
        }
        /// <summary>
        /// Consulted by IsClaimAllowed, which only ClaimDrop(EntityDrop, ...) calls; ClaimDropAll
        /// does not ask it.
        /// </summary>
        public event TryClaimDelegate OnTryClaim;

        /// <summary>
        /// Head is the running job and the rest wait behind it; each endingTime is absolute Clocks
        /// time, not a duration. Created lazily by MakeJob or replaced by Deserialize.
        /// </summary>
        private Queue<EntityJob> jobs;
        /// <summary>
        /// Finished outputs awaiting a claim; stays null until a job finishes or a save containing
        /// drops is loaded.
        /// </summary>
        private List<EntityDrop> drop;

        /// <summary>
        /// Tail of the queue, used to start the next job's timing; cleared when UpdateSecond
        /// empties the queue.
        /// </summary>
        private EntityJob lastAddedJob;

        private long lastJobFinishtTime;
        /// <summary>
        /// Number of waiting jobs allowed besides the running one: MakeJob accepts a job while
        /// Count &lt; queueSlots + 1, so queueSlots 2 allows 3 jobs in total.
        /// </summary>
        private byte queueSlots;
        public bool BonusActive { get; set; }
        /// <summary>
        /// Absolute Clocks time at which the bonus drop expires; restarted each time a job finishes
        /// while UseBonusTime is set.
        /// </summary>
        private long bonusTime;
        /// <summary>
        /// One shared drop instance reused for every bonus, refilled from Settings.Bonus.Count each
        /// time it is added.
        /// </summary>
        private EntityDrop BonusDrop;
        public Action OnBonusEnd;
        /// <summary>
        /// Mathf.Clamp takes the basic slot count as the value and the current field as the lower
        /// bound, so a field already above basic is kept; from 0 with basic 2 and max 5 the result
        /// is 2.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            queueSlots = (byte)Mathf.Clamp((int)Settings.queueSlotsBasic, queueSlots, (int)Settings.queueSlotsMax);
            BonusDrop = new EntityDrop(new ItemCraftData(Settings.Bonus.Data));
            BonusDrop.Count = Settings.Bonus.Count;
        }

        /// <summary>
        /// Raises the enqueue events, then the begin events only when the new job is at the head,
        /// which happens only if the queue was empty before the call.
        /// </summary>
        public EntityJob AddJob(int jobDuration, int _itemID, int _count)
        {
            var job = MakeJob(jobDuration, _itemID, _count);
            if (job == null)
                return null;

            onProduceEnqueue.Execute(this, job);
            OnStaticProduceEnqueue.Execute(this, job);

            if (job == GetCurrentJob())
            {
                onProduceBegin.Execute(this, job);
                OnStaticProduceBegin.Execute(this, job);
            }
            return job;
        }

        /// <summary>
        /// Uses the recipe's Time as the duration and its item id and count as the job's output.
        /// </summary>
        public EntityJob AddJob(ItemCraftData _receipe) { return AddJob(_receipe.Time, _receipe.Item.id, (int)_receipe.Item.Count); }

        /// <summary>
        /// Logs an error and returns null when Settings has no recipe for the item, including when
        /// the item is null.
        /// </summary>
        public EntityJob AddJob(ItemData _item)
        {
            var receipe = Settings.GetRecipe(_item);

            if (receipe == null)
            {
                Debug.LogError("Failed to add task: receipe for item \"" + (_item == null ? "null" : _item.name) + "\" not found for entity " + Entity.EntityData.name);
                return null;
            }

            return AddJob(receipe);
        }

        /// <summary>
        /// Creates a job with id -1 and count 0; no enqueue event is raised, and on completion
        /// UpdateSecond only logs instead of producing a drop.
        /// </summary>
        public EntityJob AddJob(int jobDuration)
        {
            var job = MakeJob(jobDuration);
            if (job == null)
                return null;

            if (job == GetCurrentJob())
            {
                onProduceBegin.Execute(this, job);
                OnStaticProduceBegin.Execute(this, job);
            }
            return job;
        }

        /// <summary>
        /// Returns null and logs when the queue is full. An empty queue starts timing from now,
        /// otherwise from the tail's end: at time 100, a 30-second job ends at 130 and a following
        /// 20-second job ends at 150.
        /// </summary>
        private EntityJob MakeJob(int jobDuration, int jobID = -1, int _count = 0)
        {
            if (jobs == null)
                jobs = new Queue<EntityJob>();

            if (jobs.Count < queueSlots + 1)
            {
                var result = new EntityJob(jobID, _count, (jobs.Count == 0 ? Clocks.time + jobDuration : (lastAddedJob.endingTime + jobDuration)));
                jobs.Enqueue(result);
                lastAddedJob = result;

                // Marks the entity as in production progress; UpdateSecond calls StateReset once
                // the queue drains.
                Entity.StateChange(this, EntityState.ComponentProductionProgress);
                return result;
            }
            else { Debug.LogFormat("Jobs queue for {0} is full!", Owner.name); }
            return null;
        }

        /// <summary>
        /// Returns true when nobody subscribes to OnTryClaim; otherwise returns whatever value the
        /// handlers left.
        /// </summary>
        public bool IsClaimAllowed()
        {
            if (OnTryClaim != null)
            {
                var isAllowed = true;
                OnTryClaim(this, ref isAllowed);
                return isAllowed;
            }
            return true;
        }

        /// <summary>
        /// Returns the live queue, which is null before the first job or load.
        /// </summary>
        public Queue<EntityJob> GetJobs() { return jobs; }
        public byte GetQueueSlots() { return queueSlots; }
        public EntityJob GetCurrentJob() { return GotJob() ? jobs.Peek() : null; }
        public bool GotJob() { return jobs != null && jobs.Count > 0; }
        /// <summary>
        /// Returns a copy, so changing the array does not change the pending drops; null drops give
        /// an empty array.
        /// </summary>
        public EntityDrop[] GetDrop() { return drop != null ? drop.ToArray() : new EntityDrop[] { }; }
        public bool GotDrop() { return drop != null && drop.Count > 0; }

        /// <summary>
        /// Raises no events and leaves lastAddedJob as is; MakeJob ignores it while the queue is
        /// empty.
        /// </summary>
        public void ClearJobs()
        {
            if (jobs != null)
                jobs.Clear();
        }

        /// <summary>
        /// Update events fire only if at least one drop was actually removed.
        /// </summary>
        public void ClearDrop()
        {
            if (drop != null)
            {
                int dropCount = drop.Count;
                drop.Clear();
                if (dropCount != 0)
                {
                    onDropUpdate.Execute(this);
                    OnStaticDropUpdate.Execute(this);
                }
            }
        }

        /// <summary>
        /// Claims only the first pending drop; after a success, Random.Range returning below 0.3
        /// shows an interstitial ad, roughly three claims in ten.
        /// </summary>
        public bool ClaimDrop(bool _one = false)
        {
            YCoolSDK.Channel.Utils.Log("ComponentJobQueueData ClaimDrop");
            if (drop != null && drop.Count != 0 && ClaimDrop(drop[0], _one))
            {
                YCoolSDK.Channel.Utils.Log("ComponentJobQueueData ClaimDrop2");
                if (UnityEngine.Random.Range(0f, 1f) < 0.3f)
                {
                    IAPUnityWrapper.instance.ShowInterstitialAd("3");
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Claims the whole count, or one unit when _one is set. With _byType and not _one it keeps
        /// claiming further drops with the same item id: drops of 3 and 2 of one item are both
        /// taken in one call. A failed AddItem ends the loop and returns false, but earlier claims
        /// in the same call stay applied.
        /// </summary>
        public bool ClaimDrop(EntityDrop _drop, bool _one = false, DisplayType _type = DisplayType.Normal, bool _byType = false)
        {
            // The claim gate is checked once per call, not once per drop taken by the _byType
            // loop.
            if (!drop.Contains(_drop) || !IsClaimAllowed())
                return false;

            bool ok = true;
            int dropId = _drop.AsItem.id;
            while (ok && _drop != null)
            {
                int count = _one ? 1 : _drop.Count;
                ok = Entity.Controller.Player.Items.AddItem(_drop.ID, count, Entity.ViewGameObject, StatisticTag.ComponentQueueDrop, ProcessMethod.Forece, _type);
                
                if (ok)
                {
                    // Clamped at zero so a count larger than the stack cannot leave a negative
                    // remainder before removal.
                    _drop.Count = Math.Max(0, _drop.Count - count);
                    if (_drop.Count <= 0)
                        drop.Remove(_drop);

                    // Experience is ExpOnUse times the claimed count, rounded, with a minimum of
                    // 1: ExpOnUse 0.2 for 3 units gives 0.6, which rounds to 1.
                    if (_drop.AsItem.ExpOnUse > 0)
                        Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId,
                            Mathf.Max(Mathf.RoundToInt(_drop.AsItem.ExpOnUse * count), 1),
                            Entity.ViewGameObject, StatisticTag.ComponentQueueDrop, ProcessMethod.Direct);

                    onDropUpdate.Execute(this);
                    OnStaticDropUpdate.Execute(this);

                    onDropClaimed.Execute(this, _drop);
                    OnStaticDropClaimed.Execute(this, _drop);

                    // Fires the all-claimed events only when this claim emptied the list.
                    if (drop == null || drop.Count == 0)
                    {
                        onDropsClaimed.Execute(this);
                        OnStaticDropsClaimed.Execute(this);
                    }

                    if (_byType && !_one)
                        _drop = drop.Find(d => d.AsItem.id == dropId);
                    else
                        _drop = null;
                }
            }
            return ok;
        }

        /// <summary>
        /// Each drop is first tested for room for a single unit with Reject. If any test fails and
        /// _onlyAll is set, the storage-extension UI opens for the first drop and nothing is
        /// claimed; otherwise claiming proceeds drop by drop.
        /// </summary>
        public bool ClaimDropAll(bool _onlyAll = true, Dictionary<ItemData, float> _dropCountKoefs = null, DisplayType _type = DisplayType.Normal)
        {
            if (drop == null || drop.Count == 0)
                return false;

            bool full = true;
            var playerItems = Entity.Controller.Player.Items;
            foreach (var _drop in drop)
                if (!playerItems.CanAddItem(_drop.ID, 1, ProcessMethod.Reject))
                    full = false;

            if (!full && _onlyAll)
            {
                UIExtendStorageInterface.Show(drop[0]);
                return false;
            }

            bool claimed = false;
            for (int i = 0; i < drop.Count; i++)
            {
                var _drop = drop[i];
                var count = _drop.Count;

                // Missing items use factor 1.0; a count of 4 with factor 1.5 becomes 6. The drop's
                // own Count is not changed.
                if (_dropCountKoefs != null)
                    count = Mathf.RoundToInt(count * _dropCountKoefs.GetOrDefault(_drop.AsItem, 1.0f));

                if (playerItems.AddItem(_drop.ID, count, Entity.ViewGameObject, StatisticTag.ComponentQueueDrop, ProcessMethod.Forece, _type))
                {
                    // Experience here uses the drop's unscaled Count, not the scaled count that
                    // was given.
                    if (_drop.AsItem.ExpOnUse > 0)
                        Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId,
                                        Mathf.Max(Mathf.RoundToInt(_drop.AsItem.ExpOnUse * _drop.Count),1),
                                        Entity.ViewGameObject, StatisticTag.ComponentQueueDrop, ProcessMethod.Direct);

                    onDropClaimed.Execute(this, _drop);
                    OnStaticDropClaimed.Execute(this, _drop);

                    claimed = true;
                    // Decrementing i after RemoveAt keeps the loop on the element that slid into
                    // this index.
                    drop.RemoveAt(i--);
                }
                else
                    break;
            }

            // Update and all-claimed events fire once after the loop, while DropClaimed fired for
            // each drop.
            if (claimed)
            {
                onDropUpdate.Execute(this);
                OnStaticDropUpdate.Execute(this);

                if (drop.Count == 0)
                {
                    onDropsClaimed.Execute(this);
                    OnStaticDropsClaimed.Execute(this);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shifts every job by the head's remaining time so the whole queue keeps its spacing: ends
        /// of 130 and 150 at time 100 become 100 and 120. UpdateSecond(0) then processes the head
        /// at once.
        /// </summary>
        public void DoCurrentJob()
        {
            var job = GetCurrentJob();
            if (job != null)
            {
                var delta = job.endingTime - Clocks.time;
                foreach (var _job in jobs)
                    _job.endingTime -= delta;

                job.endingTime = Clocks.time;
                UpdateSecond(0);
            }
        }

        /// <summary>
        /// Gems are removed at the price GamePricing gives for the head job and its entity
        /// category; the job completes only if that removal succeeds.
        /// </summary>
        public bool SpeedUp()
        {
            var job = GetCurrentJob();
            if (job == null)
                return false;

            var speedUpPrice = GamePricing.SpeedUpPrice(job, Entity.EntityDataActual.Category);
            var playerItems = Entity.Player.Items;
            if (playerItems.RemoveItem(playerItems.Gems.id, speedUpPrice, Entity.ViewGameObject, StatisticTag.ComponentQueueJob))
            {
                DoCurrentJob();
                return true;
            }
            return false;
        }

        public override void UpdateSecond(float _delta)
        {
            // On expiry the bonus drop is removed only when other drops exist; List.Remove takes
            // out only its first occurrence, and a lone bonus drop stays claimable.
            if (Settings.UseBonusTime && Clocks.time >= bonusTime && BonusActive)
            {
                BonusActive = false;
                if (drop != null && drop.Count > 1)
                    drop.Remove(BonusDrop);
                
                if (OnBonusEnd != null)
                    OnBonusEnd();
            }

            var job = GetCurrentJob();
            if (job == null)
                return;

            // Looping lets one tick finish several overdue jobs, such as after a long pause or
            // DoCurrentJob.
            while (job != null && job.CheckJobDone())
            {
                if (job.ID >= 0)
                {
                    // With extra slots allowed, drops accumulate; with queueSlotsMax 0 the list is
                    // cleared first, so only the newest job's drop remains.
                    if (Settings.queueSlotsMax > 0)
                    {
                        if (drop == null)
                            drop = new List<EntityDrop>();

                        drop.Add(new EntityDrop(job));
                    }
                    else
                    {
                        if (drop == null)
                            drop = new List<EntityDrop>();
                        else
                            drop.Clear();

                        drop.Add(new EntityDrop(job));
                    }
                }
                else
                    Debug.Log("Job done.");

                jobs.Dequeue();
                if (Settings.UseBonusTime)
                {
                    bonusTime = Clocks.time + Settings.BonusTime;
                    BonusActive = true;
                    // The shared BonusDrop instance is refilled and added after each finished job
                    // while bonus time is on, so one collection can hold the same object more than
                    // once, and its Count is changed by partial claims.
                    if (drop == null)
                        drop = new List<EntityDrop>();
                    BonusDrop.Count = Settings.Bonus.Count;
                    drop.Add(BonusDrop);
                }
                    

                onProduceFinish.Execute(this, job);
                OnStaticProduceFinish.Execute(this, job);

                // The next job is fetched after dequeuing so the begin events name the new head,
                // and they fire after the drop update.
                job = GetCurrentJob();

                onDropUpdate.Execute(this);
                OnStaticDropUpdate.Execute(this);

                if (job != null)
                {
                    onProduceBegin.Execute(this, job);
                    OnStaticProduceBegin.Execute(this, job);
                }
            }

            // An empty queue clears the tail reference and resets the entity state; otherwise the
            // running job gets a progress update.
            if (jobs.Count == 0)
            {
                lastAddedJob = null;
                Entity.StateReset(this);
            }
            else
                onProduceUpdate.Execute(this, job);
        }

        /// <summary>
        /// Re-raises begin for the running job so a newly enabled view can show its progress.
        /// </summary>
        public override void OnViewEnable(EntityView _viewObject)
        {
            if (GotJob())
            {
                onProduceBegin.Execute(this, jobs.Peek());
                OnStaticProduceBegin.Execute(this, jobs.Peek());
            }
        }

        /// <summary>
        /// Returns null when there are no jobs, no drops and no slots above basic. Keys are written
        /// only when they have content, and slots only when above the basic count.
        /// </summary>
        public override JsonObject Serialize()
        {
            var data = (JsonObject)null;
            if (jobs != null && jobs.Count > 0)
            {
                if (data == null)
                    data = new JsonObject();

                var jobsArray = new JsonArray(jobs.Count);
                foreach (var job in jobs)
                    jobsArray.Add(job.Serialize());

                data.Add("jb", jobsArray);
            }

            if (drop != null && drop.Count > 0)
            {
                if (data == null)
                    data = new JsonObject();

                var jobsArray = new JsonArray(drop.Count);
                foreach (var job in drop)
                    jobsArray.Add(job.Serialize());

                data.Add("dr", jobsArray);
            }

            if (queueSlots > Settings.queueSlotsBasic)
            {
                if (data == null)
                    data = new JsonObject();

                data["s"] = queueSlots;
            }
            return data;
        }

        /// <summary>
        /// Jobs are always replaced, even by an empty queue, but drops are replaced only when "dr"
        /// is present, so existing drops stay if the key is absent.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
            lastAddedJob = null;
            jobs = new Queue<EntityJob>();

            var jobsArray = JSONHelper.Get<JsonArray>(_data, "jb");
            if (jobsArray != null)
            {
                foreach (JsonObject jobData in jobsArray)
                {
                    // lastAddedJob is set to the last restored job. AddJob times
                    // new jobs from lastAddedJob.endingTime.
                    var job = new EntityJob(jobData);
                    lastAddedJob = job;
                    jobs.Enqueue(job);
                }
            }

            var dropArray = JSONHelper.Get<JsonArray>(_data, "dr");
            if (dropArray != null)
            {
                if (drop == null)
                    drop = new List<EntityDrop>();
                else
                    drop.Clear();

                foreach (JsonObject _drop in dropArray)
                    drop.Add(new EntityDrop(_drop));
            }

            // A missing "s" defaults to the basic count, and the stored value is clamped between
            // basic and max, unlike OnInit, which uses the current field as the lower bound.
            queueSlots = (byte)Mathf.Clamp((int)JSONHelper.Get(_data, "s", Settings.queueSlotsBasic), (int)Settings.queueSlotsBasic, (int)Settings.queueSlotsMax);
        }

        /// <summary>
        /// Only the next slot, within max, has a price: with basic 2, queueSlots 2 and max 5,
        /// SlotPrice(3) evaluates the expression with i = 1 and every other number returns -1.
        /// </summary>
        public int SlotPrice(int _slotNumber)
        {
            if (_slotNumber <= Settings.queueSlotsMax && _slotNumber == queueSlots + 1)
                return Settings.SlotPrice.EvaluateToInt(new Expression.Arg("i", _slotNumber - Settings.queueSlotsBasic));
            return -1;
        }

        /// <summary>
        /// Fails when no further slot can be bought or the price is not positive; the slot is added
        /// only after gems are removed.
        /// </summary>
        public bool SlotPurchase()
        {
            var price = SlotPrice(queueSlots + 1);
            if (price <= 0)
                return false;

            var playerItems = Entity.Player.Items;
            if (playerItems.RemoveItem(playerItems.Gems.id, price, Entity.ViewGameObject, StatisticTag.ComponentExtendStorage))
            {
                queueSlots++;
                onQueueUpdate.Execute();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Uses the price only as a gate, so no gems are taken, and adds the slot and raises
        /// OnQueueUpdate at once.
        /// </summary>
        public bool SlotPurchaseADS()
        {
            var price = SlotPrice(queueSlots + 1);
            if (price <= 0)
                return false;

            var playerItems = Entity.Player.Items;
            queueSlots++;
            onQueueUpdate.Execute();
            return true;
        }
    }
}
