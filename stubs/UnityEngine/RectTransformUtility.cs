// Stand-in for UnityEngine.RectTransformUtility (Unity UI): screen point to a RectTransform's local point, as plain math.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Casts the screen point through cam (null: screen overlay, where world units are screen pixels) onto the
        // rectangle's plane and gives the hit in the rectangle's local space. False when the plane is not hit.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = new Vector3(0f, 0f, 1f);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }

            Vector3 normal = rect.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
                return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / along;
            // The overlay plane may lie on either side of z = 0; a camera ray only goes forward.
            if (cam != null && distance < 0f)
                return false;

            Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
