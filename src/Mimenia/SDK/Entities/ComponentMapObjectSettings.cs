using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Designer settings of an entity on the map: its footprint in cells, how it takes part in the
    /// grid, where units enter it, what edit mode shows, and the window a tap opens.
    /// </summary>
    public class ComponentMapObjectSettings : ScriptableObject, iComponentSettings {
        /// <summary>
        /// Footprint in cells (x, z) and height (y).
        /// </summary>
        public Vector3 Size = Vector3.one;
        /// <summary>
        /// Size of the visible object, for pointers and hints drawn over it.
        /// </summary>
        public Vector3 WorldSize = Vector3.one;

        public MapObject.Type ObjectType = MapObject.Type.Normal;
        public MapObject.AreaType AreaMethod = MapObject.AreaType.Normal;
        /// <summary>
        /// Keeps a one-cell border around the object free of other objects.
        /// </summary>
        public bool UseSafety;
        public bool Storeable;
        /// <summary>
        /// The object moves by itself and gets a generated trigger collider.
        /// </summary>
        public bool IsDynamic;

        /// <summary>
        /// Where units walk to (PreEntrancePosition) and then in (EntrancePosition), as offsets
        /// from the object's position; used only with SpecifyEntrance.
        /// </summary>
        public bool SpecifyEntrance;
        public Vector3 EntrancePosition;
        public Vector3 PreEntrancePosition;

        /// <summary>
        /// Edit mode: the tile laid on each occupied cell and the icon over the object.
        /// </summary>
        public GameObject Foundation;
        public Sprite EditModeIcon;

        /// <summary>
        /// The window a tap on the player's own object opens for it, if any.
        /// </summary>
        [TypeSerialisedFilter(typeof(WindowBase))]
        public TypeSerialized Window;
    }
}
