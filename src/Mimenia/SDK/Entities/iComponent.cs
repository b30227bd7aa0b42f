namespace Mimenia.SDK.Entities {
    /// <summary>
    /// A behaviour block shared by every entity of the categories that list it. The block itself
    /// holds no per-entity state: MakeData gives each entity its own data entry. The controller
    /// calls Init once when it wakes, Update every frame and ForceUpdate after a load.
    /// </summary>
    public interface iComponent {
        iComponentData MakeData(EntityBase _entity);
        void Init();
        void Update();
        void ForceUpdate();
    }
}
