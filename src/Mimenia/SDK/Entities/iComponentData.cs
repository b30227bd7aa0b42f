namespace Mimenia.SDK.Entities {
    /// <summary>
    /// The per-entity state of one component. EntityBase keeps one entry per catalogue component,
    /// forwards state changes and view events to it, and stores its JSON under NameShort in "cm".
    /// </summary>
    public interface iComponentData {
        EntityBase Entity { get; }
        /// <summary>
        /// The settings object of the entity's catalogue entry for this component, or null.
        /// </summary>
        iComponentSettings GetSettings { get; }

        void OnStateChanged(byte _state);
        /// <summary>
        /// Called about once a second by the owning component, and directly with 0 to apply
        /// changes at once.
        /// </summary>
        void UpdateSecond(float _delta);

        /// <summary>
        /// Null means nothing to save.
        /// </summary>
        JsonObject Serialize();
        void Deserialize(JsonObject _data);
        string NameShort();

        void OnViewEnable(EntityView _viewObject);
        void OnViewDisable();
        void Destroy();
    }
}
