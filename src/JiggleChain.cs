/*
 * Rig constraint component that pairs the JiggleChain job, data and binder types, allowed once per
 * GameObject.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

[DisallowMultipleComponent]
public class JiggleChain : RigConstraint<JiggleChainJob, JiggleChainData, JiggleChainBinder> { }
