// Stands in for the Unity engine (UnityEngine.RectTransformUtility): the screen point's ray is cut with the
// rectangle's plane, as Unity does; with no camera (a screen-space overlay canvas) the ray runs straight ahead
// from the screen point.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }

            Vector3 origin;
            Vector3 direction;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            else
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }

            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }

            Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
