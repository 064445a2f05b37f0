/*
 * Holds one cloud's transform, its integer grid cell (x, y), its camera distance and an active
 * flag; the flag can be read publicly but is changed only through SetActive.
 */
using UnityEngine;

public class CloudData{

    public Vector3 pos;
    public Vector3 scale;
    public Quaternion rot;
    private bool _isActive;
    public bool isActive
    {
        get
        {
            return _isActive;
        }
    }
    public Matrix4x4 matrix
    {
        get
        {
            // Rebuilt from pos, rot and scale on every read, so changes to those fields show up at
            // once.
            return Matrix4x4.TRS(pos, rot, scale);
        }
    }

    public int x;
    public int y;
    public float distFromCam;

    public CloudData(Vector3 pos, Vector3 scale, Quaternion rot, int x, int y, float distFromCam)
    {
        this.pos = pos;
        this.scale = scale;
        this.rot = rot;

        // Every new cloud starts active.
        SetActive(true);

        this.x = x;
        this.y = y;
        this.distFromCam = distFromCam;
    }

    public void SetActive(bool desState)
    {
        _isActive = desState;
    }
}
