/*
 * Runs an object preview scene: Start collects the direct children of itemParent as preview items,
 * and Update reads keyboard and mouse input. Per-frame flags move and tilt followObj in fixed
 * steps. The animation key raycasts from the mouse to step a PreviewObject's animation speed, and
 * a left mouse press on a collider starts a drag whose torque FixedUpdate applies to the Rigidbody
 * that was hit. Update also writes a status line from the current item and camera indices and yaws
 * viewingPosition at a steady rate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class DebugObjectViewer : MonoBehaviour
    {
        //
        // Params
        //
        public GameObject itemParent;
        public GameObject followObj;
        public List<GameObject> cameras;

        public UnityEngine.Transform viewingPosition;
        public Text textUI;
        public string textFormat = "{0} of {1}";

        [Range(-1f, 1f)]
        public float setMovementParameter = 1.0f;

        [Range(-60f, 60f)]
        public float yawRotation = 0f;

        public KeyCode leftKey = KeyCode.Keypad4;
        public KeyCode rightKey = KeyCode.Keypad6;
        public KeyCode indKey = KeyCode.Keypad8;
        public KeyCode outKey = KeyCode.Keypad2;
        public KeyCode upKey = KeyCode.Keypad9;
        public KeyCode downKey = KeyCode.Keypad3;
        public KeyCode rotUpKey = KeyCode.Keypad7;
        public KeyCode rotDwKey = KeyCode.Keypad1;
        public KeyCode focusKey = KeyCode.Keypad5;
        public KeyCode animKey = KeyCode.Space;
        public KeyCode cameraKey = KeyCode.C;

        //
        // State
        //
        bool moveLeft;
        bool moveRight;
        bool moveInd;
        bool moveOut;

        bool moveUp;
        bool moveDown;
        bool rotUp;
        bool rotDown;

        bool mDragging = false;
        int currentItemIndex;
        int currentCameraIndex;
        float animTimer;

        private float rotationSpeed = 50;
        Rigidbody rb;

        Vector3 mPosDelta = Vector3.zero;
        Vector3 mPrevPos = Vector3.zero;
        Vector3 rotSpeedV = new Vector3(5f, 5f, 5f);

        List<Transform> items = new List<Transform>();




        void Start()
        {
            Cursor.visible = true;

            // grab all the prefab preview items
            if (itemParent)
            {
                // GetComponentsInChildren also returns itemParent itself and deeper descendants,
                // so the parent check keeps only direct children, in hierarchy order.
                Transform[] itemTransforms = itemParent.GetComponentsInChildren<Transform>();
                foreach (var itemTransform in itemTransforms)
                {
                    if (itemTransform.parent == itemParent.transform)
                    {
                        items.Add(itemTransform);
                    }
                }
            }
        }

        void Update()
        {
            var elapsed = Time.deltaTime;
            RaycastHit hit;

            if (Input.GetKeyDown(animKey))
            {
                // The ray reaches 100 units; a hit on a PreviewObject adds 0.5 to its animation
                // speed, which that component wraps back to 0 once above 1.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100))
                {
                    Debug.Log(hit.transform.gameObject.name);
                    PreviewObject selObj = hit.transform.gameObject.GetComponent<PreviewObject>();
                    if (selObj)
                    {
                        selObj.SetSpeed(0.5f);
                    }
                }
            }

            // Movement Controls
            if (moveRight)
            {
                followObj.transform.position += new Vector3(0.1f,0f, 0f);
            }

            if (moveLeft)
            {
                followObj.transform.position += new Vector3(-0.1f, 0f, 0f);
            }

            if (moveUp)
            {
                followObj.transform.position += new Vector3(0f, 0.05f, 0f);
            }

            if (moveDown)
            {
                followObj.transform.position += new Vector3(0f, -0.05f, 0f);
            }

            if (moveInd)
            {
                followObj.transform.position += new Vector3(0f, 0f, 0.1f);
            }

            if (moveOut)
            {
                followObj.transform.position += new Vector3(0f, 0f, -0.1f);
            }

            if (rotUp)
            {
                followObj.transform.eulerAngles += new Vector3(-0.5f, 0f, 0f);
            }

            if (rotDown)
            {
                followObj.transform.eulerAngles += new Vector3(0.5f, 0f, 0f);
            }


            for (int i = 0; i < items.Count; i++)
            {
                // Each item needs at least one child, since GetChild(0) throws on a childless
                // item; that first child is pinned back to the item's origin every frame.
                if (items[i])
                {
                    items[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
                }
            }



            // NEW ROTATION
            // Stop the rotation as soon as you are not holding the mouse
            if (Input.GetMouseButtonUp(0))
            {
                mDragging = false;
            }

            // Start the rotation using the mouse press on the player
            // Hold mouse press to rotate player, let go of mouse to stop rotation
            if (Input.GetMouseButtonDown(0))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100))
                {
                    // rb is whatever Rigidbody the hit object carries, and FixedUpdate uses it for
                    // as long as mDragging stays true, so draggable objects need a Rigidbody.
                    mDragging = true;
                    rb = hit.transform.gameObject.GetComponent<Rigidbody>();
                }
            }

            // Update the position
            mPrevPos = Input.mousePosition;



            // The bounds check guards the index against an empty item list; cameras must be
            // assigned because its Count is read.
            if (textUI && currentItemIndex < items.Count && items[currentItemIndex])
            {
                // textFormat may use five placeholders: {0} item name, {1} 1-based item number,
                // {2} item count, {3} 1-based camera number, {4} camera count.
                textUI.text = string.Format(textFormat, items[currentItemIndex].gameObject.name,
                    currentItemIndex + 1, items.Count, currentCameraIndex + 1, cameras.Count);
            }

            if (yawRotation != 0f)
            {
                // yawRotation is degrees per second, e.g. 30 over a 0.5 s frame turns 15 degrees;
                // multiplying on the left applies the turn about the parent's up axis.
                viewingPosition.localRotation = Quaternion.AngleAxis(yawRotation * elapsed, Vector3.up) * viewingPosition.localRotation;
            }

            animTimer += elapsed;
        }

        private void FixedUpdate()
        {
            if (mDragging)
            {
                // Torque comes from this physics step's reading of the horizontal mouse axis,
                // scaled by rotationSpeed, and acts only about world y.
                rb.AddTorque(new Vector3(0, -Input.GetAxis("Mouse X") * rotationSpeed, 0));
            }
        }

    }
}
