using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/WoundRopeHelper")]
    public class WoundRopeHelper : MonoBehaviour
    {
        /// <summary>
        /// Gets the bucket interaction.
        /// </summary>
        /// <value>The bucket interaction.</value>
        CharacterItemInteractionBase BucketInteraction { get; set; }


        [Range(0f, 1f)]
        public float unwindAtStart;

        public float minRopeLength = 1;
        public float maxRopeLength = 8;
        public float minimumRopeDeltaToUpdate = 0.1f;

        [Header("To help not pull the rope through colliders - we can reduce the mass of the bucket when being pulled by the rope so it pulls more easily")]
        public Rigidbody bucketRigidbody;
        public float reducedMassWhenBeingPulledByCrank = 4f;
        public ZoneBase zoneToDetectBucketInsideWell;
        public float massOverrideWhenBucketIsInsideWell = 4f;

        [Header("With this set the winch will auto rewind as the bucket is brought closer again - useful for debuging rope length")]
        public bool autoRewind = false;

        /// <summary>
        /// Where to aim our end rope tether - sadly this tether is controlled from top down and I do't know if these are built from the transform hierarchy??
        /// </summary>
        public Transform winderTetherLocation = null;
        public Transform endOfFreeTether = null;


        /// <summary>
        /// A scale we apply to the rope length to try to make it match a real world length - till I figure out what I've setup wrong ...
        /// </summary>
        [Header("A scale we apply to the rope length to try to make it match a real world length - till I figure out what I've setup wrong ...")]
        public float ropeDistanceFudgeFactor = 1f;

        public float speed = 1f;
        public SceneCommunicatorReceiver receiver;
        public Object bucketInteraction;


        /// <summary>
        /// -1 means not yet known. The first Update seeds it from the rope's current length.
        /// </summary>
        float targetRopeLength = -1f;
        /// <summary>
        /// -1 means not yet read. The mass is captured once from the rigidbody on the first Update.
        /// </summary>
        float bucketOriginalMass = -1;

        float targetData;

        //need to know when the rope has recently shortened to apply the mass override to the bucket - but not keep it there all the time
        float ropeShortenedTimer = 0f;

        bool setupComplete = false;

        /// <summary>
        /// The rope whose length we control from the winch
        /// </summary>
        public Obi.ObiRope rope;
        public Obi.ObiRopeCursor cursor;

        private void Update()
        {
            float deltaTime = Time.deltaTime;

            //its not all going to get done at once so bail if we're not set up
            if (this.rope && this.cursor)
            {
                float rope_length = this.rope.CalculateLength();
                //
                if (targetRopeLength == -1f)
                {
                    targetRopeLength = rope_length;
                }

                //on first run - rewind the rope quickly to where the user is (hopefully) standing - so that the back and forth between this and the winch affect nothing
                if (!this.setupComplete)
                {
                    if (this.unwindAtStart > 0f)
                    {
                        // Lerps toward max. For example, a length of 2 with max 8 and
                        // unwindAtStart 0.5 gives 5.
                        this.targetRopeLength = Mathf.Lerp(this.targetRopeLength, this.maxRopeLength, unwindAtStart);
                        //tell crank where to go too
                        if (this.receiver)
                        {
                            float crank_level = CrankFromRopeLength(this.targetRopeLength);
                            // Keeps the crank level in step with the length chosen here.
                            SceneCommunicatorManager.Transmit(this.receiver.id, crank_level);
                        }
                    }
                    this.setupComplete = true;
                }

                //update where the 'far' end of the rope should go
                if (this.winderTetherLocation && this.endOfFreeTether && this.bucketInteraction)
                {
                    if (!this.BucketInteraction)
                    {
                        this.BucketInteraction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(this.bucketInteraction, false);
                    }
                    if (this.BucketInteraction && this.BucketInteraction.IsInUse)
                    {
                        Vector3 delta = this.endOfFreeTether.position - this.winderTetherLocation.position;
                        // The straight-line winder-to-end distance is scaled and capped at
                        // maxRopeLength.
                        float d = delta.magnitude * this.ropeDistanceFudgeFactor;
                        d = Mathf.Min(this.maxRopeLength, d);

                        //try to stop rope trying to shorten whenever someone has hold of it?
                        float ignore_this_range = 1.40f;
                        float rest_length = this.rope.restLength;
                        // When the rope is stretched more than 1.4 past its rest length, it must
                        // grow by at least minimumRopeDeltaToUpdate, but only if that stays within
                        // max.
                        if ((this.rope.CalculateLength() - rest_length) > ignore_this_range)
                        {
                            float min_possible_length = this.targetRopeLength + this.minimumRopeDeltaToUpdate;
                            if (min_possible_length <= this.maxRopeLength)
                            {
                                d = Mathf.Max(min_possible_length, d);
                            }
                        }

                        // While the bucket is held, the rope only lengthens, unless autoRewind is
                        // set.
                        if (this.autoRewind || d >= this.targetRopeLength)
                        {
                            this.targetRopeLength = d;
                            //tell crank where to go too
                            if (this.receiver)
                            {
                                float crank_level = CrankFromRopeLength(this.targetRopeLength);
                                SceneCommunicatorManager.Transmit(this.receiver.id, crank_level);
                            }
                        }
                    }
                }

                if (this.targetRopeLength != -1f)
                {
                    bool move_it = false;
                    float d = this.targetRopeLength - this.rope.restLength;
                    // Changes smaller than minimumRopeDeltaToUpdate are ignored, so the cursor is
                    // not called every frame.
                    if (Mathf.Abs(d) >= this.minimumRopeDeltaToUpdate)
                    {
                        move_it = true;
                    }

                    if (move_it)
                    {
                        if (d < 0f)
                        {
                            // Shortening starts a 0.5 s window during which the bucket uses the
                            // reduced mass.
                            this.ropeShortenedTimer = 0.5f;
                        }
                        this.cursor.ChangeLength(this.targetRopeLength);
                    }
                }

                if (this.bucketRigidbody)
                {
                    if (this.bucketOriginalMass == -1)
                    {
                        this.bucketOriginalMass = this.bucketRigidbody.mass;
                    }

                    //if it IS in the well - then ignore all my magic and just be really heavy - i hope
                    if (this.zoneToDetectBucketInsideWell != null && this.zoneToDetectBucketInsideWell.IsInside(this.bucketRigidbody.position))
                    {
                        this.bucketRigidbody.mass = this.massOverrideWhenBucketIsInsideWell;
                    }
                    else
                    {
                        //override the mass of the bucket predictiably (better results) but only when the rope is 'taught'
                        float mass = (this.ropeShortenedTimer > 0) ? this.reducedMassWhenBeingPulledByCrank : this.bucketOriginalMass;

                        if (mass != this.bucketRigidbody.mass)
                        {
                            this.bucketRigidbody.mass = mass;
                        }
                    }
                }


                //reduce timer now
                if (this.ropeShortenedTimer > 0)
                {
                    this.ropeShortenedTimer -= deltaTime;
                }
            }
        }

        //called by winch
        public void OnReceivedData(float data)
        {
            //while in use don't mess things up by feeding in the hanging position every time?
            if (this.BucketInteraction && this.BucketInteraction.IsInUse)
            {
                return;
            }

            targetData = data;
            this.targetRopeLength = RopeLengthFromCrank(data);
        }

        //from 0-1 to min-max
        private float RopeLengthFromCrank(float crank)
        {
            return Utils.RangeToRange(crank, 0f, 1f, this.minRopeLength, this.maxRopeLength);
        }

        //the opposite
        private float CrankFromRopeLength(float ropeLength)
        {
            return Utils.RangeToRange(ropeLength, this.minRopeLength, maxRopeLength, 0f, 1f);
        }
    }
}
