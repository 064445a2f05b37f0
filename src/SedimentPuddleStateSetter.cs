/*
 * Applies the chosen snapshot to the referenced puddle when play starts, and again whenever the
 * inspector value is edited during play.
 */
using UnityEngine;
using Brivatia;

public class SedimentPuddleStateSetter : MonoBehaviour
{
    public SedimentPuddle sedimentPuddle;
    public SedimentPuddle.SnapshotType snapshot;

    private void OnValidate()
    {
        // Edits only take effect in play mode on an active component, and are skipped if the
        // puddle already reports that snapshot.
        if (Application.IsPlaying(gameObject) && sedimentPuddle && sedimentPuddle.currentSnapshotType != snapshot && isActiveAndEnabled)
            sedimentPuddle.SetToSnapshot(snapshot);
    }

    void Start()
    {
        if (sedimentPuddle)
            sedimentPuddle.SetToSnapshot(snapshot);
    }
}
