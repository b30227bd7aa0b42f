using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// The root of a tutorial (or of one quest stage): a linear branch that nobody owns. Begin runs
    /// its stages in order from a clean state; when the last one completes, or Stop cuts it short,
    /// it raises its stop events. It keeps the target lists, conditions and weakness that all its
    /// stages share.
    /// </summary>
    public abstract class TutorialBase : TutorialPrefab, ITutorialStageController
    {
        /// <summary>
        /// The roots running now, in the order they began.
        /// </summary>
        public static readonly List<TutorialBase> Active = new List<TutorialBase>();

        public static event Action<TutorialBase> OnGlobalStopEvent;

        [SerializeField]
        private bool isWeak;

        private readonly List<Func<bool>> conditions = new List<Func<bool>>();

        /// <summary>
        /// The root keeps the flag itself; stages reach it through their owners.
        /// </summary>
        public new bool IsWeak
        {
            get { return this.isWeak; }
            set { this.isWeak = value; }
        }

        public new List<Func<bool>> Conditions
        {
            get { return this.conditions; }
        }

        /// <summary>
        /// The stage running now, or null.
        /// </summary>
        public TutorialStage Stage
        {
            get { return this.currentStage; }
        }

        /// <summary>
        /// Runs the tutorial from its first stage, with no stage done and no targets yet; a running
        /// tutorial is left alone.
        /// </summary>
        public new void Begin()
        {
            if (this.IsPlaying)
                return;
            this.ResetComplete();
            if (this.targets != null)
                this.targets.Clear();
            if (this.uiTargets != null)
                this.uiTargets.Clear();
            this.StageBegin();
        }

        /// <summary>
        /// Cuts the tutorial short; its stop events are raised as when it completes.
        /// </summary>
        public void Stop()
        {
            this.StageEnd();
        }

        /// <summary>
        /// A root has no owner to share targets with, so it always has its own lists.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (this.targets == null)
                this.targets = new List<EntityBase>();
            if (this.uiTargets == null)
                this.uiTargets = new List<GameObject>();
        }

        protected override void OnBegin()
        {
            Active.Add(this);
        }

        protected sealed override void OnEnd()
        {
            Active.Remove(this);
            this.OnStop();
            OnGlobalStopEvent.Execute(this);
        }

        protected virtual void OnStop()
        {
        }
    }
}
