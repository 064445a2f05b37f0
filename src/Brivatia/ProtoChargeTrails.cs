/*
 * Per-trail data the spawner reads and advances: the renderer, elapsed time, mirror side and power
 * colour.
 */
using UnityEngine;

namespace brivatia
{
  public class ProtoChargeTrails : MonoBehaviour
  {
    public TrailRenderer trail;
    public float lifetime;
    public bool invert;
    public CommunicationSequence.Power power;
  }
}
