using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Blends the child poses of instance between stateA and stateB by a curved 0 to 1 value; it
    /// also runs in edit mode so poses preview live.
    /// </summary>
    [ExecuteInEditMode]
    public class MultiTweener : MonoBehaviour
    {
        public GameObject instance; // To interpolate
        public GameObject stateA;   // Relaxed
        public GameObject stateB;   // Tense
        public CurveBase.eType motion;
        public bool useScale = false; // If set to true, interpolation will affect the scale as well as position and rotation. Use this for stretchy things!

        [Range( 0f, 1f )]
        public float anim = 0f;

        [Header( "If this should animate when active use targetAnim" )]
        public bool useTargetAnim = false;
        public float targetAnim = 0f;
        public float targetAnimSpeed = 1f;

        public bool useEditorOverride = false;
        [Range( 0f, 1f )]
        public float editorOverrideAnim = 0f;

        //1.0.0.83 support animating in new world via this test - we cannot do it for all as rendo moves could be overriden by others
        //if this is of type TweenBase then use the new style
        // 1.0.0.84 - support old style as use cases like generic to generic objects still needs this
        void Update()
        {
            OnUpdate( Time.deltaTime );
        }

        public virtual void OnUpdate( float elapsed )
        {
            if ( instance == null || stateA == null || stateB == null )
            {
                return;
            }

            // targetAnim only drives anim in play mode, so in the editor the slider value stands
            // as set.
            if ( Application.isPlaying && useTargetAnim )
            {
                anim = Utils.ApproachPerFrame( anim, targetAnim, elapsed * targetAnimSpeed );
            }

            //1.0.0.95 allow the curve to go out of the individual's tweens range
            float curvedValue = CurveManager.EvaluateCurve( motion, anim );

            // If the instance has any TweenBase children, only those are paired up; otherwise
            // every Transform is.
            if ( instance.GetComponentInChildren<TweenBase>() )
            {
                DoUpdateNew( curvedValue );
            }
            else
            {
                DoUpdateOld( curvedValue );
            }
        }

        private void DoUpdateNew( float anim )
        {
            TweenBase[] ai = instance.GetComponentsInChildren<TweenBase>( true );
            TweenBase[] aa = stateA.GetComponentsInChildren<TweenBase>( true );
            TweenBase[] ab = stateB.GetComponentsInChildren<TweenBase>( true );

            // Children are matched by index, so all three hierarchies need the same order; any
            // extra children in instance stay untouched.
            for ( int i = 0; i < ai.Length; ++i )
            {
                if ( i < aa.Length && i < ab.Length )
                {
                    ai[i].transform.localPosition = Vector3.Lerp( aa[i].transform.localPosition, ab[i].transform.localPosition, anim );
                    ai[i].transform.localRotation = Quaternion.Lerp( aa[i].transform.localRotation, ab[i].transform.localRotation, anim );

                    if ( useScale )
                    {
                        ai[i].transform.localScale = Vector3.Lerp( aa[i].transform.localScale, ab[i].transform.localScale, anim );
                    }
                }
            }
        }

        private void DoUpdateOld( float anim )
        {
            Transform[] ai = instance.GetComponentsInChildren<Transform>( true );
            Transform[] aa = stateA.GetComponentsInChildren<Transform>( true );
            Transform[] ab = stateB.GetComponentsInChildren<Transform>( true );

            // Index 0 is the root of each hierarchy, skipped so the instance object itself never
            // moves.
            for ( int i = 1; i < ai.Length; ++i )
            {
                if ( i < aa.Length && i < ab.Length )
                {
                    ai[i].localPosition = Vector3.Lerp( aa[i].localPosition, ab[i].localPosition, anim );
                    ai[i].localRotation = Quaternion.Lerp( aa[i].localRotation, ab[i].localRotation, anim );

                    if ( useScale )
                    {
                        ai[i].localScale = Vector3.Lerp( aa[i].localScale, ab[i].localScale, anim );
                    }
                }
            }
        }
    }
}
