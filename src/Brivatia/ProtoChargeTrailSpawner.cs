/*
 * Shows the latest communication-sequence power as two mirrored trails that sweep along opposite
 * halves of a circle toward a final emitter. While the interaction is in use and the power
 * changes, the previous pair's trail time is set to its elapsed lifetime, and a new pair in the
 * matching colour is spawned. Each frame, every trail advances along its arc and, once past
 * travelTime, recolours the emitter. After its trail has also faded, the trail is destroyed and
 * the emitter is set back to the none material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
  public class ProtoChargeTrailSpawner : MonoBehaviour
  {
    public CharacterItemInteraction01 interaction;
    [Space]
    public ProtoChargeTrails trailPrefab;
    public float travelTime = 4;
    public float radius = 48.2f;
    [Space]
    public CommunicationSequenceManager communicationSequenceManager;
    [Space]
    public Renderer finalEmitter;
    [Space]
    public Material blueMat;
    public Material redMat;
    public Material purpleMat;
    public Material noneMat;

    /// <summary>
    /// currentTrails holds the pair for the active power; trails holds every live trail, including
    /// older pairs that are still finishing.
    /// </summary>
    private List<ProtoChargeTrails> currentTrails = new List<ProtoChargeTrails>();
    private List<ProtoChargeTrails> trails = new List<ProtoChargeTrails>();
    /// <summary>
    /// Filled during the foreach and drained afterwards, because trails cannot be modified while it
    /// is being enumerated.
    /// </summary>
    private List<ProtoChargeTrails> toDestroy = new List<ProtoChargeTrails>();
    private CommunicationSequence.Power lastPower;

    void Update()
    {
      var power = communicationSequenceManager.LastPower();
      if (interaction.IsInUseByPlayer && power != lastPower)
      {
        foreach (var t in currentTrails)
        {
          // This also moves the trail's destroy deadline, since removal waits for travelTime plus
          // trail.time.
          t.trail.time = t.lifetime;
        }
        currentTrails.Clear();
        // Power None spawns nothing, so only the older trails keep running.
        if (power != CommunicationSequence.Power.None)
        {
          var t = Instantiate(trailPrefab, transform);
          var ti = Instantiate(trailPrefab, transform);
          ti.invert = true;
          t.power = ti.power = power;
          // Any power not listed here keeps the prefab's material.
          switch (power)
          {
            case CommunicationSequence.Power.BlueCharge:
              t.trail.sharedMaterial = ti.trail.sharedMaterial = blueMat;
              break;
            case CommunicationSequence.Power.RedCharge:
            case CommunicationSequence.Power.RedBurst:
              t.trail.sharedMaterial = ti.trail.sharedMaterial = redMat;
              break;
            case CommunicationSequence.Power.PurpleCharge:
              t.trail.sharedMaterial = ti.trail.sharedMaterial = purpleMat;
              break;
          }
          trails.Add(t);
          trails.Add(ti);
          currentTrails.Add(t);
          currentTrails.Add(ti);
        }
        lastPower = power;
      }
      var rSqr = radius * radius;
      foreach (var t in trails)
      {
        var norm = t.lifetime / travelTime;
        if (norm < 1)
        {
          // norm 0→1 maps x from −1 to 1, and √(r² − r²x²) keeps the point on a circle of radius
          // r. The path runs from local (0,0,−r) to (0,0,r) through x = +r, or through x = −r for
          // the inverted trail. Example: norm 0.5 puts the trail 48.2 to the side.
          var x = norm * 2 - 1;
          var z = Mathf.Sqrt(rSqr - rSqr * x * x);
          if (t.invert)
          {
            z = -z;
          }
          var y = x * radius;
          t.transform.localPosition = new Vector3(z, 0, y);
        }
        t.lifetime += Time.deltaTime;
        if (t.lifetime > travelTime)
        {
          // Runs every frame after arrival, so the emitter shows the colour of whichever arrived
          // trail is processed last.
          SetEmitter(t.power);
          if (t.lifetime > travelTime + t.trail.time)
          {
            toDestroy.Add(t);
          }
        }
      }
      while (toDestroy.Count > 0)
      {
        var t = toDestroy[0];
        currentTrails.Remove(t);
        trails.Remove(t);
        toDestroy.Remove(t);
        // Each destruction resets the emitter, even if another arrived trail sets it again on the
        // next frame.
        SetEmitter(CommunicationSequence.Power.None);
        Destroy(t.gameObject);
      }
    }

    private void SetEmitter(CommunicationSequence.Power power)
    {
      switch (power)
      {
        case CommunicationSequence.Power.None:
          finalEmitter.sharedMaterial = noneMat;
          break;
        case CommunicationSequence.Power.BlueCharge:
          finalEmitter.sharedMaterial = blueMat;
          break;
        case CommunicationSequence.Power.RedCharge:
        case CommunicationSequence.Power.RedBurst:
          finalEmitter.sharedMaterial = redMat;
          break;
        case CommunicationSequence.Power.PurpleCharge:
          finalEmitter.sharedMaterial = purpleMat;
          break;
      }
    }
  }
}
