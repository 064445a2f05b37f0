/*
 * Stores rope setup and solver tuning as an asset. SetSolverParameters copies damping, sleep
 * threshold, iteration counts and relaxation factors onto a given Obi solver. The constraint
 * on/off switches are written only when _useAdvancedOptions is set; otherwise the solver keeps the
 * enabled state it already had. Thickness, resolution, visual scale, material, UV scale and mass
 * are not read by this method.
 */
using Obi;
using UnityEngine;

namespace brivatia
{
    [CreateAssetMenu(menuName = "_Somerville/JSObiDefinition")]
    public class JSObiDefinition : ScriptableObject
    {
        [Header("Choose actual size of rope carefully this will be used to simulate the rope")]
        [Range(0.01f, 1)]
        public float     ropeThickness = 0.04f;
        [Header("For a thin rope you may want to reduce resolution as the particles will be tiny")]
        public float     resolution = 0.5f;
        [Header("Visual scale can change at runtime AND it doesn't affect the physics of the rope"), Range(0.01f, 10)]
        public float     ropeVisualScale = 0.5f;
        [Header("Collision Matrial")]
        public ObiCollisionMaterial collisionMaterial;
        [Space]
        [Header("The values below can be changed at runtime to see the effects")]
        public Material  material;
        [Header("Mass effects how strong this rope can pull other rigidbodies around")]
        public float     _mass               = 1;
        public Vector2   ropeUVScale         = new Vector2(1, 1);
        public float     _rotationalMass     = 0;
        [Header("Now some of the magic values that make things work nicely")]
        public float     _damping            = 0.75f;
        public float     __sleepThreshold    = 0.001f;
        /// <summary>
        /// Iteration counts are written only for the distance and collision groups; bending gets a
        /// relaxation factor here but keeps its own iteration count.
        /// </summary>
        public int       distanceIteractions = 10;
        public float     _distanceRelaxation = 1;
        public int       collisionIteractions = 4;
        public float     collisionRelaxation = 1;
        public float     _bendingRelaxation  = 1;
        [Header("Advanced Options")]
        public bool      _useAdvancedOptions = false;
        public bool      _disableBending = true;
        public bool      _disableParticleCollision = true;
        public bool      _disableParticleFriction = true;
        public bool      _disableFriction = true;
        public bool      _disableSkin = true;
        public bool      _disableVolume = true;
        public bool      _disableShapeMatching = true;
        public bool      _disableTether = true;
        public bool      _disablePin = true;
        public bool      _disableStitch = true;
        public bool      _disableDensity = true;
        public bool      _disableStretchShear = true;
        public bool      _disableBendTwist = true;

        /// <summary>
        /// Each call overwrites the listed solver fields from the current asset values, so calling
        /// it again after editing the asset applies the new values.
        /// </summary>
        public void SetSolverParameters(ObiSolver obiSolver)
        {
            obiSolver.parameters.damping                            = _damping;
            obiSolver.parameters.sleepThreshold                     = __sleepThreshold;
            obiSolver.distanceConstraintParameters.iterations       = distanceIteractions;
            // Each relaxation value is written as the group's SORFactor, the successive
            // over-relaxation factor, where 1 means plain relaxation.
            obiSolver.distanceConstraintParameters.SORFactor        = _distanceRelaxation;
            obiSolver.collisionConstraintParameters.iterations      = collisionIteractions;
            obiSolver.collisionConstraintParameters.SORFactor       = collisionRelaxation;
            obiSolver.bendingConstraintParameters.SORFactor         = _bendingRelaxation;
            
            if (_useAdvancedOptions) {
                // Each flag is inverted, so a true _disable value writes enabled = false; with
                // advanced options on and the defaults left alone, all thirteen groups listed here
                // are switched off, while distance and collision constraints are never toggled by
                // this method.
                obiSolver.bendingConstraintParameters.enabled = !_disableBending;
                obiSolver.particleCollisionConstraintParameters.enabled = !_disableParticleCollision;
                obiSolver.particleFrictionConstraintParameters.enabled = !_disableParticleFriction;
                obiSolver.frictionConstraintParameters.enabled = !_disableFriction;
                obiSolver.skinConstraintParameters.enabled = !_disableSkin;
                obiSolver.volumeConstraintParameters.enabled = !_disableVolume;
                obiSolver.shapeMatchingConstraintParameters.enabled = !_disableShapeMatching;
                obiSolver.tetherConstraintParameters.enabled = !_disableTether;
                obiSolver.pinConstraintParameters.enabled = !_disablePin;
                obiSolver.stitchConstraintParameters.enabled = !_disableStitch;
                obiSolver.densityConstraintParameters.enabled = !_disableDensity;
                obiSolver.stretchShearConstraintParameters.enabled = !_disableStretchShear;
                obiSolver.bendTwistConstraintParameters.enabled = !_disableBendTwist;
            }
        }
    }
}
