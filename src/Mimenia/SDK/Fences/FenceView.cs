/*
 * A fence segment on the map. It registers itself with MapSimple at its tile's node position and
 * removes itself when destroyed. It forwards taps to HouseFenceBuilder and swaps the sprite on the
 * first child SpriteRenderer between door and fence art. Set reads Tile.Node.position, so Tile
 * must be assigned before Set is called.
 */
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Fences {
    public class FenceView : MonoBehaviour, IMapObject, IClickable {

        /// <summary>
        /// Every fence shares one footprint, taken from the static field below: half a unit in x
        /// and z and zero height.
        /// </summary>
        public Vector3 Size {
            get {return size;}
        }

        GameObject IMapObject.gameObject {
            get { return base.gameObject;}
        }
        
        Transform IMapObject.transform {
            get { return base.transform; }
        }

        [SerializeField] private Sprite Door;
        [SerializeField] private Sprite Fence;

        public FenceTile Tile;


        public bool IsClickable { 
            get { return true; }
        }


        public bool IsDynamic {
            get { return false; }
        }


        /// <summary>
        /// The explicit interface implementation passes the tap to the private OnTap, so the
        /// handler stays off the class's public surface.
        /// </summary>
        void IClickable.OnTap() {
            OnTap();
        }
        
        private void OnTap() {
            HouseFenceBuilder.Instance.OnClick(this);
        }

        /// <summary>
        /// Returns false and leaves the sprite unchanged when no door sprite is assigned, so
        /// callers can tell the door was not shown.
        /// </summary>
        public bool SetDoor() {
            if (Door != null) {
                GetComponentInChildren<SpriteRenderer>().sprite = Door;
                return true;
            } 
            return false;
        }

        public void SetFence() {
            if (Fence != null) {
                GetComponentInChildren<SpriteRenderer>().sprite = Fence;
            }
        }

        public void Set() {
                MapSimple.Instance.ObjectPut(this, (Vector3)Tile.Node.position, -1);
        }

        private void OnDestroy() {
            MapSimple.Instance.ObjectRemove(this);
        }
        
        private static Vector3 size = new Vector3(.5f, 0, .5f);
    }
}
