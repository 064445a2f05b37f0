/*
 * Each update, reports whether the owner's animator on layer idx is entering or inside a state
 * tagged animTagName, and how far through it it is. OnOwnerInitialised finds the state-driven
 * character, searching children if it was not assigned, and the animator, then hashes the
 * transition names. OnUpdate reads the current and next state info to set IsPivoting,
 * IsExitingPivot and NormalisedStateTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentAnimationPivots : EntityComponent
    {
        [Header("State Driven Character References")]
        public StateDrivenCharacterBase stateDrivenCharacterBase;
        
        [Header("Animator Info")]
        public int idx = new int();

        [Header("Enable 3D Animation pivots")]
        public bool enableAnimation3DPivots = true;
        public string animTagName = "pivoting";
        public List<string> pivotTransitionNameList = new List<string>();
        

        private List<int> pivotTransitionHashList;
        /// <summary>
        /// -1 means not in a pivot; 0 means a pivot is about to start.
        /// </summary>
        private float _normalisedStateTime = -1;
        public float BlendFromTime = 0.5f;
        public float MaxDeltaAngle = 15f;

        protected Animator animator;
        
        bool _isPivoting = false;
        bool _isExitingPivot = false;

        public bool IsExitingPivot {
            get {
                return _isExitingPivot;
            }
        }

        public bool IsPivoting { 
            get {
                return this._isPivoting;
            }
        }

        public float NormalisedStateTime {
            get {
                return this._normalisedStateTime;
            }
        }
       
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (this.stateDrivenCharacterBase == null)
            {
                this.stateDrivenCharacterBase = _owner.GetComponentInChildren<StateDrivenCharacterBase>();
            }

            //Find source prefab
            animator = _owner.GetComponentInChildren<Animator>();

            //found required components
            if (!this.stateDrivenCharacterBase || !this.animator)
                return;
           
            //create hash lists
            this.pivotTransitionHashList = new List<int>();

            for (int i = 0; i < pivotTransitionNameList.Count; ++i)
            {
                this.pivotTransitionHashList.Add(Animator.StringToHash(String.Format(pivotTransitionNameList[i])));
            }

        }

        public override void OnUpdate(float elapsed) 
        {
            base.OnUpdate(elapsed);

            if (this.stateDrivenCharacterBase == null || this.animator == null) return;

            var transitionInfo = this.animator.GetAnimatorTransitionInfo(idx);
            var currentState = this.animator.GetCurrentAnimatorStateInfo(idx);
            var targetState = this.animator.GetNextAnimatorStateInfo(idx);

            // When the next state is the pivot, the pivot counts as started with time 0 even
            // before it becomes current.
            if (targetState.IsTag(this.animTagName)) {
                // pivot test
                this._isPivoting = true;
                this._isExitingPivot = false;
                this._normalisedStateTime = 0;
            }
            else if (currentState.IsTag(this.animTagName) && currentState.normalizedTime < 0.95f) {

                // Checks layer idx, matching the states above.
                if (this.animator.IsInTransition(idx)) {
                    // The next state is not tagged (checked above), so a transition here is one
                    // leaving the pivot.
                    this._isPivoting = false;
                    this._isExitingPivot = true;
                }
                else {
                    this._isPivoting = true;
                    this._isExitingPivot = false;
                }

                this._normalisedStateTime = currentState.normalizedTime;
            }
            else {
                // Outside any pivot, both flags are cleared and the time returns to -1.
                this._isPivoting = false;
                this._isExitingPivot = false;
                this._normalisedStateTime = -1;
            }
        }
    }
}
