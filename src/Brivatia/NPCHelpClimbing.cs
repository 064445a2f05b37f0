/*
 * Sorts each entity that starts this interaction by which side of the climb it is on. An entity
 * above the halfway height counts as on top: it becomes the puller if usePuller is set and none is
 * assigned, and otherwise counts as done. An entity below becomes the leg-upper if that role is
 * enabled and free, and otherwise joins the waiting list. IsOver reports an entity as finished
 * only when it is in the done list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class NPCHelpClimbing : NPCInteraction
    {
        [Header("Animators")]
        [SerializeField]
        private DummyAnimator johnDummy;
        [SerializeField]
        private DummyAnimator sarahClimbing;
        [SerializeField]
        private DummyAnimator sarahPullingUp;
        [SerializeField]
        private DummyAnimator sarahlegUp;

        [Header("Data")]
        [SerializeField]
        private ZoneBase zone;
        [SerializeField]
        private Transform topPoint, bottomPoint;
        [SerializeField]
        private AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        private int numberOfPoses = 5;
        [SerializeField]
        private float waveFrequency = 5f;
        [SerializeField]
        private bool useLegUpper;
        [SerializeField]
        private bool usePuller;
        [SerializeField]
        private bool switchPullerEveryTime;
        
        private EntityBase puller;
        private EntityBase legUpper;

        /// <summary>
        /// Both lists only grow within this class.
        /// </summary>
        private List<EntityBase> waitingToClimb = new List<EntityBase>();
        private List<EntityBase> doneClimbing = new List<EntityBase>();
        
        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
          if (IsOnTopSide(entity))
          {
              if (usePuller && !puller)
              {
                  puller = entity;
              }
              else
              {
                  doneClimbing.Add(entity);
              }
          }
          else
          {
              if (useLegUpper && !legUpper)
              {
                  legUpper = entity;
              }
              else
              {
                  waitingToClimb.Add(entity);
              }
          }
        }

        public override void UpdateInteraction(float deltaTime)
        {
            
        }

        public override void EndInteraction()
        {
            base.EndInteraction();
        }

        bool IsOnTopSide(EntityBase entity)
        {
            // Normalised height between bottomPoint and topPoint. Example: bottom at y 0 and top
            // at 4 put y 3 at 0.75, which is top, while y 2 gives 0.5, which is not.
            return (entity.WorldPosition.y - bottomPoint.position.y) / (topPoint.position.y - bottomPoint.position.y) > 0.5f;
        }

        /// <summary>
        /// Replaces the base running check, so IsOver depends only on the done list.
        /// </summary>
        public override bool IsOver(EntityBase entity)
        {
            return doneClimbing.Contains(entity);
        }
    }
}
