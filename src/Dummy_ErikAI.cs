/*
 * Makes a chosen transform face and approach the player on the ground plane, driving its Animator
 * through parameters. Once the game and main player are ready, the first frame caches the player
 * transform and the target's Animator. Every later frame, ComputeTargetVector fills the shared
 * distance and direction fields, and then Look and Move act on them. Within lookDistance the
 * target turns toward the player. Between stopDistance and lookDistance it gets a Speed value with
 * Sit set to false; otherwise it gets Speed 0 with Sit set to true.
 */
using UnityEngine;
using brivatia;

public class Dummy_ErikAI : MonoBehaviour
{
    [SerializeField] Transform erikTransform;
    [SerializeField] LayerMask mask = 65792;
    Vector3 poiPos;
    Vector3 dirTowardsTarget;
    [SerializeField] float lookDistance = 6;
    [SerializeField] float stopDistance = 2;
    float distFromTarget;
    [SerializeField][Range(0.1f, 5f)] float turnSpeed = 1.5f;
    float speedMultiplier;

    bool initialized;
    Animator erikAnimator;
    Transform playerTransform;

    void Initialize()
    {
        playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        erikAnimator = erikTransform.GetComponent<Animator>();
        initialized = true;
    }

    void Update()
    {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;

        if (!initialized)
        {
            Initialize();
            return;
        }

        // Get Target Values
        ComputeTargetVector(playerTransform);

        // Apply Look Behaviour
        Look();

        // Apply Move Behaviour
        Move();
    }

    void Look()
    {
        // Inside the range, poiPos sits one unit above the player along the player's up axis.
        // Outside it, poiPos is projected lookDistance ahead toward the player. It is only read by
        // the gizmos.
        if (distFromTarget < lookDistance)
        {
            Quaternion lookOnLook = Quaternion.LookRotation(dirTowardsTarget);
            // Slerp by turnSpeed * deltaTime eases the rotation. At 1.5 and 60 fps, each frame
            // covers about 2.5% of the remaining angle.
            erikTransform.rotation = Quaternion.Slerp(erikTransform.rotation, lookOnLook, turnSpeed * Time.deltaTime);
            poiPos = playerTransform.position + playerTransform.up;
        }
        else
            poiPos = erikTransform.position + (dirTowardsTarget * lookDistance);
    }

    void Move()
    {
        if (distFromTarget > stopDistance && distFromTarget < lookDistance)
        {
            // Speed follows distance up to the 2.5 cap. At 3 units it is 2.5, and at 2.2 units it
            // is 2.2. With the default stopDistance of 2, the lower clamp of 1 is never reached.
            speedMultiplier = Mathf.Clamp(distFromTarget, 1, 2.5f);
            erikAnimator.SetFloat("Speed", speedMultiplier);
            erikAnimator.SetBool("Sit", false);
        }
        else
        {
            speedMultiplier = 0;
            erikAnimator.SetFloat("Speed", 0);
            erikAnimator.SetBool("Sit", true);
        }
    }

    void ComputeTargetVector(Transform target)
    {
        Vector3 targetPos = target.position;
        // Matching the target's height makes the distance and direction horizontal, so the look
        // rotation has no pitch.
        targetPos.y = erikTransform.position.y;

        Vector3 vectorTowardsTarget = targetPos - erikTransform.position;
        distFromTarget = vectorTowardsTarget.magnitude;
        dirTowardsTarget = vectorTowardsTarget.normalized;
    }


    void OnDrawGizmos()
    {
        // Green, yellow and red mark the three zones: inside stopDistance, inside lookDistance,
        // and out of range. The blue sphere marks the point ahead of the target's facing at the
        // current distance, or at lookDistance when out of range.
        if (Application.isPlaying)
        {
            // Green
            if (distFromTarget < stopDistance)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(erikTransform.position, erikTransform.position + dirTowardsTarget * speedMultiplier);
                DrawCircle(distFromTarget, erikTransform);
                DrawCircle(stopDistance, erikTransform);
                Gizmos.DrawSphere(poiPos, 0.1f);
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(erikTransform.position + erikTransform.forward * distFromTarget, 0.1f);
            }
            // Yellow
            else if (distFromTarget < lookDistance)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(erikTransform.position, erikTransform.position + dirTowardsTarget * speedMultiplier);
                DrawCircle(distFromTarget, erikTransform);
                DrawCircle(stopDistance, erikTransform);
                Gizmos.DrawSphere(poiPos, 0.1f);
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(erikTransform.position + erikTransform.forward * distFromTarget, 0.1f);
            }
            // Red
            else
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(erikTransform.position, erikTransform.position + dirTowardsTarget * speedMultiplier);
                DrawCircle(lookDistance, erikTransform);
                DrawCircle(stopDistance, erikTransform);
                Gizmos.DrawSphere(poiPos, 0.1f);
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(erikTransform.position + erikTransform.forward * lookDistance, 0.1f);
            }

        }
    }

    /// <summary>
    /// Approximates a flat circle of the given radius around t at t's height, using 15 line
    /// segments.
    /// </summary>
    void DrawCircle(float radius, Transform t)
    {
        float size = 15f;
        float sizeValue = (2.0f * Mathf.PI) / size;

        for (int i = 1; i <= size; i++)
        {
            float theta = sizeValue * i;
            float curTheta = sizeValue * (i + 1);

            Vector3 startPos = new Vector3(Mathf.Cos(theta) * radius, 0, Mathf.Sin(theta) * radius) + t.position;
            Vector3 nextPos = new Vector3(Mathf.Cos(curTheta) * radius, 0, Mathf.Sin(curTheta) * radius) + t.position;

            Gizmos.DrawLine(startPos, nextPos);
        }
    }
}
