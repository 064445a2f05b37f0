/*
 * Adjusts this object's CharacterController from its collision hits. While enableCollision is off,
 * steep hits are ignored and remembered, and Update re-enables them once it is back on. A hit on a
 * "Player"-tagged collider whose bottom lies over 0.8 above this object shrinks the controller to
 * a crouch for about two seconds, after which Update restores the standing shape.
 */
using UnityEngine;

namespace brivatia
{
public class CharacterCollision : MonoBehaviour
{
    public bool enableCollision = true;

    private System.Collections.Generic.List<Collider> tempDeactivatedColliders = new System.Collections.Generic.List<Collider>();


    CharacterController _controller;
    float timer;


    void Start()
    {
        _controller = GetComponent<CharacterController>();
    }

    // Update is called once per frame
    void Update()
    {
        // Restoring ignored pairs runs every frame, before the timer check can return early.
        if (_controller != null)
        {
            if(enableCollision)
            {
                if(tempDeactivatedColliders.Count > 0)
                {
                    foreach (Collider col in tempDeactivatedColliders)
                    {
                        if (col != null)
                        {
                            Physics.IgnoreCollision(col, _controller, false);
                        }
                    }

                    tempDeactivatedColliders.Clear();
                }
            }

            // While the crouch timer runs, Update returns here. After it drops below zero, the
            // next frame restores the standing shape; e.g. 0.01 minus a 0.016 frame leaves -0.006,
            // and the frame after that resets height and centre.
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return;
            }

            if (timer < 0)
            {
                _controller.height = 1.8f;
                _controller.center = new Vector3(0, 1, 0);
                timer = 0;
            }
        }
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
       
        if (enableCollision == false)
        {
            // 0.707 is about cos 45°, so only surfaces steeper than 45° are ignored, not floors.
            if (hit.normal.y < 0.707)
            {
                Physics.IgnoreCollision(hit.collider, _controller, true);

                tempDeactivatedColliders.Add(hit.collider);
            }
        }

        if (hit.collider.tag == "Player")
        {
            //Hit the player controller
            if (hit.collider.bounds.min.y - this.transform.position.y > 0.8f)
            {

                Debug.Log("Crouch");
                Debug.Log(hit.collider.bounds);
                _controller.height = 0.5f;
                _controller.center = new Vector3(0, 0.3f, 0);
                timer = 2;
                return;
            }

            _controller.height = 1.8f;
            _controller.center = new Vector3(0, 1, 0);
            // This case only logs; nothing here acts on it.
            if (hit.collider.bounds.max.y - this.transform.position.y < 1.5f)
            {
                Debug.Log("Vaultable");
            }
        }
    }
}
}
