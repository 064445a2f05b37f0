/*
 * Defines the three-channel charge light value, a light hit record, a bit-masked material swapper
 * and a singleton registry of lights and receiver colliders. ChargeLightRaycaster instances and
 * colliders register with the lazily created ChargeLightManager. Its queries loop over every
 * registered light and add each light's ChargeLightValue with operator+. Position queries also
 * keep the hit point from the single light whose own strongest channel is highest. MaterialMask
 * swaps or blends the renderer material slots picked by its mask, and its reset and default blends
 * read the array captured by InitialiseDefaultMaterials.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia {
[System.Serializable]
public struct ChargeLightValue {
    public float blue;
    public float red;
    public float purple;

    public ChargeLightValue Stripped => StripLowLights(this);

    public float Max => Mathf.Max(Mathf.Max(blue, red), purple);

    /// <summary>
    /// Largest absolute channel, signed: positive when that magnitude is also the largest signed
    /// channel, otherwise negative. For blue -5, red 2, purple 0: m is 5 and Max is 2, so the
    /// result is -5.
    /// </summary>
    public float MaxMagnitude {
        get {
            var m = Mathf.Max(Mathf.Max(math.abs(blue), math.abs(red)), math.abs(purple));
            return m == Max ? m : -m;
        }
    }

    /// <summary>
    /// A channel wins only when it is strictly greater than both others, so any tie for the top,
    /// including all zeros, yields None.
    /// </summary>
    public EntityComponentChargePower.Power HighestValue {
        get {
            if(blue > red && blue > purple)
                return EntityComponentChargePower.Power.Blue;
            if(red > blue && red > purple)
                return EntityComponentChargePower.Power.Red;
            if(purple > red && purple > blue)
                return EntityComponentChargePower.Power.Purple;
            else
                return EntityComponentChargePower.Power.None;
        }
    }

    /// <summary>
    /// The max of the pairwise minimums is the middle value of the three. Subtracting it and
    /// clamping at zero leaves only the top channel's lead. Blue 5, red 3, purple 1 gives
    /// lowestValue 3 and a result of blue 2, red 0, purple 0. A tie for the top zeroes every
    /// channel.
    /// </summary>
    public static ChargeLightValue StripLowLights(ChargeLightValue value) {
        float lowestValue = Mathf.Max(
            Mathf.Max(
                math.min(value.blue, value.red),
                math.min(value.red, value.purple)),
            math.min(value.purple, value.blue));

        value.blue = math.max(0, value.blue - lowestValue);
        value.red = math.max(0, value.red - lowestValue);
        value.purple = math.max(0, value.purple - lowestValue);

        return value;
    }
    #region operators
    /// <summary>
    /// The struct arrives by value, so changing a here leaves the caller's operand untouched.
    /// </summary>
    public static ChargeLightValue operator* (ChargeLightValue a, float b) {
        a.blue *= b;
        a.red *= b;
        a.purple *= b;

        return a;
    }
    public static ChargeLightValue operator+ (ChargeLightValue a, ChargeLightValue b) {
        a.blue += b.blue;
        a.red += b.red;
        a.purple += b.purple;

        return a;
    }
    #endregion
}

[System.Serializable]
public struct LightHitData {
    public Collider collider;
    public Vector3 hitPoint;
    public float lightValue;

    public LightHitData(Collider collider, Vector3 hitPoint, float lightValue) {
        this.collider = collider;
        this.hitPoint = hitPoint;
        this.lightValue = lightValue;
    }

    #region operators
    /// <summary>
    /// Unity's Vector3 == compares approximately, so hit points that differ by a tiny amount still
    /// count as equal.
    /// </summary>
    public static bool operator ==(LightHitData a, LightHitData b) {
        return a.collider == b.collider && a.hitPoint == b.hitPoint && a.lightValue == b.lightValue;
    }

    public static bool operator !=(LightHitData a, LightHitData b) { return !(a == b); }

    public override bool Equals(object obj) { return obj is LightHitData && (LightHitData)obj == this; }
    public override int GetHashCode() { return base.GetHashCode(); }
    #endregion
    /// <summary>
    /// Builds a new default record on each access, with no collider, zero point and zero light.
    /// </summary>
    public static LightHitData NULL { get { return new LightHitData() { collider = null, hitPoint = Vector3.zero, lightValue = 0 }; } }
}

/// <summary>
/// Bit i of mask picks material slot i of renderer. defaults holds the slots captured before any
/// swap.
/// </summary>
[System.Serializable]
public struct MaterialMask {
    public Renderer renderer;
    public int mask;
    public Material[] defaults;

    /// <summary>
    /// Must run before ResetMaterials, LerpFromDefault or LerpToDefault, because those read
    /// defaults.
    /// </summary>
    public void InitialiseDefaultMaterials() {
        if(!renderer) {
            Debug.LogError("MaterialMask has no renderer!");
            return;
        }
        defaults = renderer.sharedMaterials;
    }

    public void ResetMaterials() {
        if(renderer == null) return;
        renderer.sharedMaterials = defaults;
    }

    public void SetMaterials(Material mat) {
        if(renderer == null) return;
        // Edits the array that was read and assigns it back, so unmasked slots keep their current
        // shared materials.
        Material[] materials = renderer.sharedMaterials;
        for(int i = 0; i < materials.Length; i++)
            if(BitArray.GetBit(mask, i)) materials[i] = mat;

        renderer.sharedMaterials = materials;
    }

    /// <summary>
    /// Each masked slot blends from its own current state toward to, so calling this again with the
    /// same t moves it closer each time. t of 1 switches to the shared target material instead.
    /// </summary>
    public void LerpMaterials(Material to, float t) {
        if(t == 0) return;
        if(t == 1) SetMaterials(to);
        else {
            // renderer.materials returns per-renderer material instances, so the blend does not
            // touch the shared assets.
            var materials = renderer.materials;
            for(int i = 0; i < materials.Length; i++)
                if(BitArray.GetBit(mask, i)) materials[i].Lerp(materials[i], to, t);

            renderer.materials = materials;
        }
    }

    public void LerpMaterials(Material from, Material to, float t) {
        if(t == 0) SetMaterials(from);
        else if(t == 1) SetMaterials(to);
        else {
            var materials = renderer.materials;
            for(int i = 0; i < materials.Length; i++)
                if(BitArray.GetBit(mask, i)) materials[i].Lerp(from, to, t);

            renderer.materials = materials;
        }
    }

    /// <summary>
    /// defaults[i] is read for every masked slot, so defaults needs at least as many entries as the
    /// renderer has materials.
    /// </summary>
    public void LerpFromDefault(Material to, float t) {
        if(t == 0) ResetMaterials();
        else if(t == 1) SetMaterials(to);
        else {
            var materials = renderer.materials;
            for(int i = 0; i < materials.Length; i++)
                if(BitArray.GetBit(mask, i)) materials[i].Lerp(defaults[i], to, t);

            renderer.materials = materials;
        }
    }

    /// <summary>
    /// t of 0 leaves the materials unchanged and t of 1 restores defaults outright. Values in
    /// between blend each masked slot from its current state toward its default.
    /// </summary>
    public void LerpToDefault(float t) {
        if(t == 0) return;
        if(t == 1) {
            ResetMaterials();
            return;
        } else {
            if(renderer != null) {
                var materials = renderer.materials;
                for(int i = 0; i < materials.Length; i++)
                    if(BitArray.GetBit(mask, i)) materials[i].Lerp(materials[i], defaults[i], t);
                renderer.materials = materials;
            }
        }
    }
}

/// <summary>
/// Plain object, not a component. The first call to Instance creates it.
/// </summary>
public class ChargeLightManager {
    private List<ChargeLightRaycaster> lights = new List<ChargeLightRaycaster>();
    private List<Collider> receivers = new List<Collider>();

    private static ChargeLightManager instance;
    public static ChargeLightManager Instance {
        get {
            if(instance == null) instance = new ChargeLightManager();
            return instance;
        }
    }

    /// <summary>
    /// Returns the live list itself, so callers see later registrations and removals.
    /// </summary>
    public static List<Collider> GetAllRegisteredReceivers() { return Instance.receivers; }

    public static void Register(ChargeLightRaycaster item, bool register) {
        Instance._Register(item, register);
    }
    private void _Register(ChargeLightRaycaster item, bool register) {
        // Light registration skips duplicates. Receivers below are added without a check, so
        // registering a collider twice needs two removals.
        if(register) { if(!lights.Contains(item)) lights.Add(item); }
        else { if(lights.Contains(item)) lights.Remove(item); }
    }

    public static void Register(Collider item, bool register = true) {
        Instance._Register(item, register);
    }
    private void _Register(Collider item, bool register) {
        if(register) receivers.Add(item);
        else receivers.Remove(item);
    }

    public static ChargeLightValue GetLightValue(Vector3 point) {
        return Instance._GetLightValue(point);
    }
    public static ChargeLightValue GetLightValue(Collider collider) {
        return Instance._GetLightValue(collider);
    }
    public static ChargeLightValue GetLightValue(Collider[] colliders) {
        return Instance._GetLightValue(colliders);
    }
    public static ChargeLightValue GetLightValue(Rigidbody rigidbody) {
        return Instance._GetLightValue(rigidbody);
    }
    private ChargeLightValue _GetLightValue(Vector3 point) {
        return GetSpecificLightOnPoint(lights, point);
    }
    public ChargeLightValue GetSpecificLightOnPoint(List<ChargeLightRaycaster> lights, Vector3 point) {
        ChargeLightValue output = new ChargeLightValue();
        foreach(var light in lights)
            output += light.GetLightValue(point);
        return output;
    }
    private ChargeLightValue _GetLightValue(Rigidbody rigidbody) {
        // Gathers the colliders on the rigidbody's object and its children, then sums every light
        // over that array.
        var colliders = rigidbody.transform.GetComponentsInChildren<Collider>();
        return _GetLightValue(colliders);
    }
    private ChargeLightValue _GetLightValue(Collider[] colliders) {
        ChargeLightValue output = new ChargeLightValue();

        int count = lights.Count;
        for(int i = 0; i < count; i++)
            if(lights[i] != null)
                output += lights[i].GetLightValue(colliders);

        return output;
    }
    private ChargeLightValue _GetLightValue(Collider collider) {
        ChargeLightValue output = new ChargeLightValue();
        // A disabled collider receives nothing, so the zero value returns before any light is
        // asked.
        if(!collider.enabled) return output;

        int count = lights.Count;
        for(int i = 0; i < count; i++)
            if(lights[i] != null)
                output += lights[i].GetLightValue(collider);

        return output;
    }

    public static void GetLightValueAndPosition(Collider collider, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        Instance._GetLightValueAndPosition(collider, out lightValue, out brightestSpot);
    }
    public static void GetLightValueAndPosition(Collider[] colliders, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        Instance._GetLightValueAndPosition(colliders, out lightValue, out brightestSpot);
    }
    public static void GetLightValueAndPosition(Rigidbody rigidbody, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        Instance._GetLightValueAndPosition(rigidbody, out lightValue, out brightestSpot);
    }
    /// <summary>
    /// The brightest spot comes from whichever light alone has the highest Max. It is not taken
    /// from the summed value. If no light gives a Max above zero, it stays at the collider's
    /// transform position.
    /// </summary>
    void _GetLightValueAndPosition(Collider collider, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        lightValue = new ChargeLightValue();
        brightestSpot = collider.transform.position;
        if(!collider.enabled) return;

        float maxLightValue = 0;

        int count = lights.Count;
        for(int i = 0; i < count; i++) {
            if(lights[i] != null) {
                lights[i].GetLightValueAndPosition(collider, out ChargeLightValue value, out Vector3 pos);
                lightValue += value;
                if(value.Max > maxLightValue) {
                    maxLightValue = value.Max;
                    brightestSpot = pos;
                }
            }
        }
    }
    void _GetLightValueAndPosition(Collider[] colliders, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        lightValue = new ChargeLightValue();
        // With no light above zero the array variant reports Vector3.zero, because there is no
        // single transform to fall back on.
        brightestSpot = Vector3.zero;

        float maxLightValue = 0;

        int count = lights.Count;
        for(int i = 0; i < count; i++) {
            if(lights[i] != null) {
                lights[i].GetLightValueAndPosition(colliders, out ChargeLightValue value, out Vector3 pos);
                lightValue += value;
                if(value.Max > maxLightValue) {
                    maxLightValue = value.Max;
                    brightestSpot = pos;
                }
            }
        }
    }
    void _GetLightValueAndPosition(Rigidbody rigidbody, out ChargeLightValue lightValue, out Vector3 brightestSpot) {
        var colliders = rigidbody.transform.GetComponentsInChildren<Collider>();
        // Goes back through the static entry point, which resolves to this same singleton.
        GetLightValueAndPosition(colliders, out lightValue, out brightestSpot);
    }
}
}
