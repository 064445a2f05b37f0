// Stands in for Cinemachine 2's Timeline track (Cinemachine.CinemachineTrack): a track type that a timeline binds to a
// CinemachineBrain; its shots are not modelled.
using UnityEngine.Timeline;

namespace Cinemachine
{
    public sealed class CinemachineTrack : TrackAsset
    {
    }
}
