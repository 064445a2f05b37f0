/*
 * Animates a sediment clog that melts from a top blob into a bottom blob and reforms. Each public
 * step advances by Time.deltaTime, so callers invoke it once per frame. Every step scales the
 * blobs by meltSpeed times frame time on all axes, sets the two dribble emission rates, and
 * toggles the shot object. Melt and Reform move volume between the blobs, MeltButDontReform
 * shrinks both in place, ResetStuff restores the start layout, and ReformAroundRock regrows the
 * top and then swaps in the coated rock.
 */
using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class SedimentClogDrain_Test : MonoBehaviour
    {
        [SerializeField] private float meltSpeed = 0.5f;
        [SerializeField] private Transform blobTop, blobBottom, core;
        [SerializeField] private Transform blobBottomFinalRestingPlace;
        [SerializeField] private Transform coreFinalDestination;
        [SerializeField] private GameObject rockCoatedInSediment;
        [SerializeField] private GameObject shot;
        [SerializeField] private GameObject oldRock;
        [SerializeField] private ParticleSystem topDribble, bottomDribble;
        [SerializeField] private Light coreLight;
        [SerializeField] private eMode mode;
        [SerializeField, ConditionalHide ("mode", (int) eMode.slope)] private float speed = 1;
        [SerializeField] private bool neverMoveCore;

        private Color originalColor;
        private float elapsedTime = 0;
        /// <summary>
        /// Seconds Melt waits before the bottom blob grows; ResetStuff lowers it from 2 to 1.
        /// </summary>
        private float timer = 2;

        private void Start ()
        {
            if (coreLight)
                originalColor = coreLight.color;
        }

        public void Melt (bool moveCore)
        {
            // With meltSpeed 0.5 at 60 fps, each axis changes by about 0.0083 per call, so a blob
            // of scale 1 takes about 2 seconds of calls to vanish.
            Vector3 delta = Vector3.one * Time.deltaTime * meltSpeed;
            ParticleSystem.EmissionModule topDribbleEmission = topDribble.emission;
            ParticleSystem.EmissionModule bottomDribbleEmission = bottomDribble.emission;

            // Only x is tested because all axes change together, and the last step can leave the
            // scale slightly below zero.
            if (blobTop.localScale.x > 0)
            {
                blobTop.localScale -= delta;
                topDribbleEmission.rateOverTime = 10;
                bottomDribbleEmission.rateOverTime = 0;
                shot.SetActive (false);
            }
            else
            {
                topDribbleEmission.rateOverTime = 0;
                shot.SetActive (true);
            }

            if (blobBottom.localScale.x < 1)
            {
                // elapsedTime only grows here and is only reset by ResetStuff, so the delay
                // applies once per reset.
                if (elapsedTime < timer)
                {
                    elapsedTime += Time.deltaTime;
                }
                else
                    blobBottom.localScale += delta;
            }

            // The core follows the bottom blob at speed units per second unless neverMoveCore is
            // set.
            if (moveCore && !neverMoveCore)
                core.position = Vector3.MoveTowards (core.position, blobBottom.position, speed * Time.deltaTime);
        }

        public void MeltButDontReform ()
        {
            Vector3 delta = Vector3.one * Time.deltaTime * meltSpeed;
            ParticleSystem.EmissionModule topDribbleEmission = topDribble.emission;
            ParticleSystem.EmissionModule bottomDribbleEmission = bottomDribble.emission;

            blobTop.position = blobBottom.position;
            topDribble.transform.position = blobTop.position;

            if (blobBottom.localScale.x > 0)
            {
                blobTop.localScale -= delta;
                blobBottom.localScale -= delta;

                topDribbleEmission.rateOverTime = 10;
                bottomDribbleEmission.rateOverTime = 0;
            }
            else
                topDribbleEmission.rateOverTime = 0;

            shot.SetActive (false);
        }

        public void ResetStuff ()
        {
            elapsedTime = 0;
            blobTop.localScale = Vector3.one;
            blobBottom.localScale = Vector3.zero;
            // Order matters here: the top blob and top dribble take the bottom blob's old position
            // before the bottom blob moves to its resting place.
            blobTop.position = blobBottom.position;
            topDribble.transform.position = blobBottom.position;
            blobBottom.position = blobBottomFinalRestingPlace.position;
            timer = 1;
        }

        public void Reform ()
        {
            Vector3 delta = Vector3.one * Time.deltaTime * meltSpeed;
            ParticleSystem.EmissionModule bottomDribbleEmission = bottomDribble.emission;
            ParticleSystem.EmissionModule topDribbleEmission = topDribble.emission;

            // While the bottom shrinks, the top grows by the same amount and the core light is
            // red. Once the bottom is gone, the light color is restored and shot is shown.
            if (blobBottom.localScale.x > 0)
            {
                blobBottom.localScale -= delta;
                blobTop.localScale += delta;
                bottomDribbleEmission.rateOverTime = 10;
                topDribbleEmission.rateOverTime = 0;

                if (coreLight)
                    coreLight.color = Color.red;
            }
            else
            {
                bottomDribbleEmission.rateOverTime = 0;

                if (coreLight)
                    coreLight.color = originalColor;

                shot.SetActive (true);
            }
        }

        /// <summary>
        /// Makes the core placement and physics release in ReformAroundRock happen only once.
        /// </summary>
        private bool addedForce;

        public void ReformAroundRock ()
        {
            Vector3 delta = Vector3.one * Time.deltaTime * meltSpeed;
            blobTop.GetComponent<Collider> ().enabled = false;
            shot.SetActive (false);
            Rigidbody rb = core.GetComponent<Rigidbody> ();

            // The top blob first grows back to scale 1; after that, every call hides the blobs and
            // dribbles and shows the coated rock.
            if (blobTop.localScale.x < 1)
                blobTop.localScale += delta;
            else
            {
                oldRock.SetActive (false);
                rockCoatedInSediment.SetActive (true);
                blobBottom.gameObject.SetActive (false);
                blobTop.gameObject.SetActive (false);
                bottomDribble.gameObject.SetActive (false);
                topDribble.gameObject.SetActive (false);

                if (!addedForce)
                {
                    if (!neverMoveCore)
                        core.position = coreFinalDestination.position;

                    // Clearing isKinematic hands the core to physics from its final position.
                    rb.isKinematic = false;
                    addedForce = true;
                }
            }
        }

        private enum eMode
        {
            vertical,
            slope
        }
    }
}
