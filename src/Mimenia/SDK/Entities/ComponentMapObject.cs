using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Map block: gives each entity a ComponentMapObjectData, which puts a MapObject on the view
    /// (footprint on the grid, click colliders, dragging) and routes taps to the entity.
    /// </summary>
    public class ComponentMapObject : ScriptableObject, iComponent {
        public iComponentData MakeData(EntityBase _entity) {
            var data = new ComponentMapObjectData();
            data.Init(this, _entity);
            return data;
        }

        public void Init() { }

        public void Update() { }

        public void ForceUpdate() { }
    }
}
