using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// One step of a tutorial. Its owner (a branch or a root) begins it with StageBegin; the step
    /// does its work in Begin and calls Complete when done, which ends it and lets the owner go on
    /// with the next step. End runs whenever the step stops, completed or cut short.
    /// </summary>
    public abstract class TutorialStage : MonoBehaviour, ITutorialStage
    {
        /// <summary>
        /// Kept as the stage behind the controller, since Unity cannot save a field of an interface
        /// type; every controller is a stage itself.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private TutorialStage owner;

        public ITutorialStageController Owner
        {
            get { return this.owner as ITutorialStageController; }
            set { this.owner = value as TutorialStage; }
        }

        /// <summary>
        /// The topmost controller above this stage; a controller without an owner is its own root.
        /// </summary>
        public ITutorialStageController Root
        {
            get
            {
                if (this.owner == null)
                    return this as ITutorialStageController;
                return this.owner.Root;
            }
        }

        public bool IsComplete { get; private set; }

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Where the stage sits in the scene.
        /// </summary>
        public StageView View
        {
            get { return new StageView(this.transform); }
        }

        /// <summary>
        /// Starts the stage. A stage whose owner has already stopped is not started, and a stage
        /// that plays already is left alone.
        /// </summary>
        public void StageBegin()
        {
            if (this.IsPlaying)
                return;
            if (this.owner != null && !this.owner.IsPlaying)
                return;
            this.IsComplete = false;
            this.IsPlaying = true;
            this.Begin();
        }

        /// <summary>
        /// Stops the stage if it plays; stopping twice does nothing.
        /// </summary>
        public void StageEnd()
        {
            if (!this.IsPlaying)
                return;
            this.IsPlaying = false;
            this.End();
        }

        /// <summary>
        /// Marks the stage done. A playing stage is ended and its owner goes on; a stage completed
        /// before it runs is only marked, so its owner skips it.
        /// </summary>
        public void Complete()
        {
            if (!this.IsPlaying)
            {
                this.IsComplete = true;
                return;
            }
            this.IsComplete = true;
            this.StageEnd();
            ITutorialStageController controller = this.Owner;
            if (controller != null)
                controller.TryContinue();
        }

        public virtual void ResetComplete()
        {
            this.IsComplete = false;
        }

        /// <summary>
        /// How many player actions the stage waits for; plain actions wait for none.
        /// </summary>
        public virtual int GetCost()
        {
            return 0;
        }

        /// <summary>
        /// Removes the stage from the scene.
        /// </summary>
        public void Destroy()
        {
            Object.Destroy(this);
        }

        protected abstract void Begin();

        protected virtual void End()
        {
        }

        /// <summary>
        /// The name shown for the stage; subclasses add their settings to it.
        /// </summary>
        protected virtual string Autoname()
        {
            return this.GetType().Name;
        }

        public struct StageView
        {
            public readonly Transform Transform;

            public StageView(Transform _transform)
            {
                this.Transform = _transform;
            }
        }
    }
}
