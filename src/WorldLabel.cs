/*
 * Keeps this object at the screen projection of a world point. That point is worldRoot's position
 * plus offset, or position plus offset when there is no root. It is refreshed in Start and then
 * every LateUpdate.
 */
using UnityEngine;

public class WorldLabel : MonoBehaviour
{
    public Transform worldRoot;
    public Vector3 position;
    public Vector3 offset;

    void Start()
    {
        UpdateVisuals();
    }

    private void LateUpdate()
    {
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        Vector3 worldPosition = worldRoot ? worldRoot.position + offset : position + offset;
        Vector3 screenPoint = AppManager.MainCamera.WorldToScreenPoint(worldPosition);
        // Screen pixels are assigned directly as a world position, which lines up only where world
        // units equal pixels, as on a screen-space overlay canvas.
        transform.position = screenPoint;
    }

    public void SetActive(bool active)
    {
        // Skips SetActive when the state already matches.
        if (gameObject.activeSelf != active)
        {
            gameObject.SetActive(active);
        }
    }
}
