/*
 * Applies the chosen snapshot to the chunk at Start. During play, it reapplies the snapshot when
 * an inspector edit makes it differ from the chunk's current one.
 */
using UnityEngine;
using Brivatia;

public class SedimentChunkStateSetter : MonoBehaviour
{
    public SedimentChunk            sedimentChunk;
    public SedimentChunk.SnapshotType  snapshot;

    void OnValidate()
    {
        if(Application.IsPlaying(gameObject) && sedimentChunk && sedimentChunk.currentSnapshotType != snapshot && isActiveAndEnabled)
        {
            sedimentChunk.SetToSnapshot(snapshot);
        }
    }

    void Start()
    {
        if(sedimentChunk)
        {
            sedimentChunk.SetToSnapshot(snapshot);
        }
    }
}
