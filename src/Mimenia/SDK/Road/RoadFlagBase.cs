/*
 * Base for draggable road flags. While enabled, a flag listens to the game camera's drag events,
 * and subclasses decide in Drag whether to take the dragged object and in MoveToDefault where to
 * return to.
 */
using UnityEngine;

namespace Mimenia.SDK.Road
{
    public abstract class RoadFlagBase : MonoBehaviour
    {
        protected Vector3 lastMousePosition = Vector3.zero;
        public Vector3 defaultPosition;

        public void OnEnable()
        {
            // If no camera exists when the flag is enabled, the flag never subscribes.
            if (GameCamera.instance != null)
            {
                GameCamera.instance.onTryObjectDrag += Drag;
                GameCamera.instance.onDragEnd += EndDrag;
            }
        }

        public void OnDisable()
        {
            if (GameCamera.instance != null)
            {
                GameCamera.instance.onTryObjectDrag -= Drag;
                GameCamera.instance.onDragEnd -= EndDrag;
            }
        }

        private void EndDrag()
        {
        }


        protected abstract void Drag(ref Transform _draggedObject);
        public abstract void MoveToDefault();
    }
}
