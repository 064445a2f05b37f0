/*
 * Dumpster charge target with two setups chosen by motif. A glued dumpster, while its glue object
 * is active, takes a stronger release force and, unless it is the last one, loses its shake. A
 * heavy dumpster acts like the base target. Each motif's fields appear in the inspector only for
 * that motif.
 */
using UnityEngine;
using DG.Tweening;

namespace brivatia
{
    public class RedChargeTargetDumpster : RedChargeTarget_Dane
    {
        private enum eMotifs { Glue, Heavy};
        [SerializeField]
        private eMotifs motif;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Glue)]
        private float newReleaseForce = 500f;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Glue)]
        private GameObject glue;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Glue)]
        private bool isLastDumpster;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Heavy)]
        private Collider bridge;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Heavy)]
        private RedChargeWaveVisualizer wave;
        [SerializeField, ConditionalHide("motif", (int)eMotifs.Heavy)]
        private ZoneBase dumpsterZone;

        override protected void Update()
        {
            // Keeps the base reset of Conducting running on every frame.
            base.Update();
            if (motif == eMotifs.Heavy)
            {
                dumpsterZone.IsInside(this.transform.position);
            }
        }

        public override void ConductRedPower()
        {
            switch (motif)
            {
                case eMotifs.Glue:
                {
                    // These changes are written into the inherited fields before the base call, so
                    // the shake and later ReleaseForce reads use them. They persist after the glue
                    // is gone.
                    if (glue.activeInHierarchy)
                    {
                        if (!isLastDumpster)
                        {
                            // With zero shake, the base call sets the rigidbody's velocity to
                            // zero.
                            baseShakeIntensity = 0;
                        }
                        releaseForce = newReleaseForce;
                    }
                    base.ConductRedPower();
                    break;
                }
                case eMotifs.Heavy:
                {
                    base.ConductRedPower();
                        break;
                }
            }
        }
    }
}
