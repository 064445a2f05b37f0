/*
 * Makes an object flee between scene points once the player, holding red charge power, enters its
 * zone. While calm, each frame it records up to numClosestPoints of the nearest points it hasn't
 * already reached. When triggered, it hides its grab point and zone and runs among that recorded
 * set while calmDownRate drains its speed. When speed reaches zero it restores its speed, grab
 * point and zone and becomes calm again.
 */
using System.Collections.Generic;
using brivatia;
using UnityEngine;

namespace brivatia
{
    public class ScurryingBlob : MonoBehaviour
    {

        [SerializeField]
        private float speed = 20;

        [SerializeField]
        private float calmDownRate = 1f;

        [SerializeField]
        private ZoneBase zone;
        
        [SerializeField]
        private int numClosestPoints = 5;

        [SerializeField]
        private GameObject grabPoint;
        
        [SerializeField]
        private Transform[] scurryPoints;
        
        private List<Transform> activePoints = new List<Transform>();

        private Transform targetPoint;

        private List<Transform> usedPoints = new List<Transform>();

        private float minDistToTarget = 0.1f;

        private float originalSpeed;

        private bool scurrying;
        // Start is called before the first frame update
        void Start()
        {
            // The first scurry point is the first target, so the array must not be empty.
            targetPoint = scurryPoints[0];
            originalSpeed = speed;
        }

        // Update is called once per frame
        void Update()
        {
            // Because && short-circuits, the player lookup runs only while calm and holding red
            // charge above zero.
            if (ProtoChargePower.currentRedChargePower > 0 && !scurrying && zone.IsInside(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position))
            {
                grabPoint.SetActive(false);
                zone.gameObject.SetActive(false);
                scurrying = true;
            }

            if (!scurrying)
            {
                activePoints.Clear();
                // Each round picks the nearest point that is neither reached nor already picked,
                // so the set holds distinct points in order of distance.
                for (int i = 0; i < numClosestPoints; i++)
                {
                    Transform closestPoint = null;
                    float closestDist = Mathf.Infinity;
                    foreach (var point in scurryPoints)
                    {
                        if(usedPoints.Contains(point))
                            continue;
                        
                        if(activePoints.Contains(point))
                            continue;
                        
                        if ((transform.position - point.position).magnitude < closestDist)
                        {
                            closestPoint = point;
                            closestDist = (transform.position - point.position).magnitude;
                        }
                    }

                    // This stays null once fewer candidates remain than rounds, so the set can
                    // come out shorter than numClosestPoints.
                    if (closestPoint != null)
                    {
                        activePoints.Add(closestPoint);
                    }
                    closestDist = Mathf.Infinity;
                }
            }
            else
            {
                Scurry();
            }
        }

        void Scurry()
        {
            // A new target is chosen only on arrival within 0.1 units and while more than two
            // active points remain; otherwise the current target is kept.
            if ((transform.position - targetPoint.position).magnitude < minDistToTarget && activePoints.Count>2)
            {
                SetNextTargetPoint();
                if(!usedPoints.Contains(targetPoint))
                    usedPoints.Add(targetPoint);
            }
            
            if (speed > 0)
            {
                // With the defaults, a speed of 20 drains at 1 per second, so a scurry lasts about
                // 20 seconds.
                speed -= Time.deltaTime * calmDownRate;
            }
            else
            {
                speed = originalSpeed;
                grabPoint.SetActive(true);
                zone.gameObject.SetActive(true);
                scurrying = false;
            }

            transform.position = Vector3.MoveTowards(transform.position, targetPoint.position, speed * Time.deltaTime);
        }

        void SetNextTargetPoint()
        {
            var prevTarget = targetPoint;
            targetPoint = activePoints[Random.Range(0, activePoints.Count - 1)];
            // Draws again, recursively, until the pick differs from the previous target.
            if (targetPoint == prevTarget)
            {
                SetNextTargetPoint();
            }
        }
    }
}
