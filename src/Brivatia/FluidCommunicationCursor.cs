/*
 * Moves a cursor within a circle of localRadius by summing direction inputs gathered during a
 * frame. Update adds the direction of the player's current Blue, Red or Purple charge power and
 * combines it with any colours other components pushed through AddColour. It then steps the cursor
 * toward the clamped target and clears the sums. ColourToVector and ColourToMaterial map the six
 * colours to hexagon directions and materials, and OppositeDirHeld reports whether the player's
 * power works against a given colour.
 */
using UnityEngine;

namespace brivatia
{
    public class FluidCommunicationCursor : MonoBehaviour
    {
        public Transform cursor;
        [Space]
        [SerializeField]
        private float speed = 1;
        public float localRadius = 7;

        /// <summary>
        /// The default directions are unit vectors spaced 60 degrees apart; HALFSQRT3 is the cosine
        /// of 30 degrees.
        /// </summary>
        private const float SQRT3 = 1.7320508f;
        private const float HALFSQRT3 = SQRT3 / 2;

        [Space]
        public Vector2 purple = new Vector2(0,-1);//Down
        public Vector2 yellow = new Vector2(0,1);//Up

        public Vector2 blue = new Vector2(-HALFSQRT3,-0.5f);//Bottom left
        public Vector2 red = new Vector2(HALFSQRT3,-0.5f);//Bottom right

        public Vector2 green = new Vector2(-HALFSQRT3, 0.5f);// Top left
        public Vector2 orange = new Vector2(HALFSQRT3, 0.5f);//Top right

        [Space]
        public Material defaultMat;
        [Space]
        [SerializeField]
        private Material yellowMat;
        [SerializeField]
        private Material orangeMat;
        [SerializeField]
        private Material redMat;
        [SerializeField]
        private Material purpleMat;
        [SerializeField]
        private Material blueMat;
        [SerializeField]
        private Material greenMat;

        [Space]
        public Material doneMat;

        public enum Colour { None, Yellow, Orange, Red, Purple, Blue, Green }

        /// <summary>
        /// Accumulated since the last Update and reset at its end, so AddColour calls made after
        /// this Update in a frame are consumed on the next frame.
        /// </summary>
        private Vector2 inputSum;
        private int inputCount;

        private EntityComponentChargePower chargePower;
        private bool initialised;
        void Initialise()
        {
            chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
            initialised = true;
        }
        // Update is called once per frame
        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) return;
            // chargePower is fetched once, after the main player is ready; until then Update exits
            // early.
            if (!initialised) Initialise();
            
            switch (chargePower.currentPower)
            {
                case EntityComponentChargePower.Power.None:
                    break;
                case EntityComponentChargePower.Power.Blue:
                    inputCount++;
                    inputSum += blue;
                    break;
                case EntityComponentChargePower.Power.Red:
                    inputCount++;
                    inputSum += red;
                    break;
                case EntityComponentChargePower.Power.Purple:
                    inputCount++;
                    inputSum += purple;
                    break;
            }

            if (inputCount > 0)
            {
                // Example: a cursor at the origin, localRadius 7 and one Blue input give a target
                // of about (-6.06, -3.5), length 7. Two inputs double the offset, and the clamp
                // pulls the target back onto the radius-7 circle. The Vector2 cast drops z, and
                // writing a Vector2 back sets local z to 0.
                Vector2 target = Vector2.ClampMagnitude((Vector2)cursor.localPosition + localRadius * inputSum, localRadius);
                cursor.localPosition = Vector2.MoveTowards(cursor.localPosition, target, speed * Time.deltaTime);
            }
            inputCount = 0;
            inputSum.x = inputSum.y = 0;
        }

        /// <summary>
        /// Several calls in one frame add up, so repeated colours push the target further out.
        /// </summary>
        public void AddColour(Colour colour)
        {
            inputCount++;
            inputSum += ColourToVector(colour);
        }

        public Vector2 ColourToVector(Colour colour)
        {
            switch (colour)
            {
                case Colour.None:
                    return Vector2.zero;
                case Colour.Yellow:
                    return yellow;
                case Colour.Orange:
                    return orange;
                case Colour.Red:
                    return red;
                case Colour.Purple:
                    return purple;
                case Colour.Blue:
                    return blue;
                case Colour.Green:
                    return green;
            }

            return Vector2.zero;
        }

        public Material ColourToMaterial(Colour colour)
        {
            switch (colour)
            {
                case Colour.None:
                    return defaultMat;
                case Colour.Yellow:
                    return yellowMat;
                case Colour.Orange:
                    return orangeMat;
                case Colour.Red:
                    return redMat;
                case Colour.Purple:
                    return purpleMat;
                case Colour.Blue:
                    return blueMat;
                case Colour.Green:
                    return greenMat;
            }

            return defaultMat;
        }

        /// <summary>
        /// For the Blue, Red and Purple powers this is true exactly when the held power's default
        /// direction has a negative dot product with the colour's; for example, Blue against Orange
        /// gives -1. Purple has no such power, so it falls through to false.
        /// </summary>
        public bool OppositeDirHeld(Colour colour)
        {
            switch (colour)
            {
                case Colour.None:
                    return false;
                case Colour.Yellow:
                    return chargePower.currentPower != EntityComponentChargePower.Power.None;
                case Colour.Orange:
                    return chargePower.currentPower == EntityComponentChargePower.Power.Blue || chargePower.currentPower == EntityComponentChargePower.Power.Purple;
                case Colour.Red:
                    return chargePower.currentPower == EntityComponentChargePower.Power.Blue;
                case Colour.Blue:
                    return chargePower.currentPower == EntityComponentChargePower.Power.Red;
                case Colour.Green:
                    return chargePower.currentPower == EntityComponentChargePower.Power.Red || chargePower.currentPower == EntityComponentChargePower.Power.Purple;
            }

            return false;
        }
    }
}
