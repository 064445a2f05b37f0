/*
 * Drives an in-game debug panel that lets the user step through every entity the entity manager
 * reports, shows the chosen entity's debug text, and can point a follow camera at it. Update does
 * most of the work: it refreshes the status line, applies key presses and clicks that were queued
 * as a relative step in nextEntityWanted, rebuilds the per-entity button grid whenever the entity
 * count changes, and picks a starting entity on first use. The selection is held in currentIndex
 * and selectedEntity, which must stay in step. OnUpdateSelected then recolours the buttons,
 * publishes the selection to the app manager singleton and saves it to editor settings, so the
 * next session's start-up search can restore it. Past the status line, nothing runs until the game
 * reports ready.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class DebugEntityUI : MonoBehaviour
    {
        public Text titleTextUI;
        public Text mainBodyTextUI;
        public Button cameraButton;
        public Image cameraButtonImage;
        public Button aiButton;
        public Image aiButtonImage;
        public CinemachineVirtualCamera debugCamera;
        public Text otherTextUI;

        public Button mainPlayerButton;
        public GameObject showSelectedEntity;

        /// <summary>
        /// -1 means nothing is chosen yet; while it is -1, Update runs the automatic start-up
        /// selection, and clicks on entity buttons are dropped.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Pending relative move, applied and reset to 0 in Update: +1 from Next, -1 from Previous,
        /// or the target index minus currentIndex from a button click.
        /// </summary>
        private int nextEntityWanted = 0;
        private bool debugCameraWanted = false;
        /// <summary>
        /// Orbit angle in degrees around world up; the secondary horizontal input turns it at up to
        /// 180 degrees per second.
        /// </summary>
        private float followYaw = 180f;
        private float followHeight = 2f;
        /// <summary>
        /// Positive values are the camera's distance from the target; below zero the distance stays
        /// at 0.5 and the magnitude is added to followHeight instead, so one input axis both zooms
        /// and lifts.
        /// </summary>
        private float followDistanceOrHeight = 8f;
        private EntityBase selectedEntity =null;
        /// <summary>
        /// Entity whose nav debug flag this panel switched on, kept so the flag can be switched off
        /// when the selection moves or the panel is disabled.
        /// </summary>
        private EntityBase entityWithDebugModified = null;
        /// <summary>
        /// Entity count the button grid was last built for; starting at 0 means the grid is first
        /// built as soon as any entity exists.
        /// </summary>
        private int runtimeEntityUITotal;

        /// <summary>
        /// One duplicated button per entity, in the entity manager's list order, so list index,
        /// button index and currentIndex all line up.
        /// </summary>
        private List<Button> runtimeSpawned = new List<Button>();
        public Vector2 _mainBodyTextOffset = new Vector2(9, 108);
        public Color cameraColourOn = Color.green;
        public Color cameraColourOff = Color.grey;
        public Color entitySelectedColour = Color.green;
        public Color entityNotSelectedColour = Color.grey;
        public Vector3 buttonSpacingX = new Vector3(32, 0, 0);
        public Vector3 buttonSpacingY = new Vector3(0, 32, 0);
        public int maxPerLine=16;
        public KeyCode keyForNext = KeyCode.Keypad6;
        public KeyCode keyForPrevious = KeyCode.Keypad4;
        public KeyCode keyForCamera = KeyCode.Keypad5;
        public KeyCode keyForTitle = KeyCode.Keypad8;
        //Time left from spawn before we grab the "locked" selected, which allows
        //for smoething else to be selected instead
        private int useRunnerUpCountdown = 100;


        /// <summary>
        /// Undoes what the panel switched on: the follow camera, the nav debug flag (passing null
        /// makes UpdateEntityOtherDebug clear the tracked entity) and the singleton's active debug
        /// entity.
        /// </summary>
        private void OnDisable()
        {
            if (debugCamera)
            {
                debugCamera.enabled = false;
            }
            UpdateEntityOtherDebug(null);
            if (AppManagerSomerville.singleton)
                AppManagerSomerville.singleton._ActiveDebugEntity = null;
        }

        //--- Callbacks ---  
        public void OnClickPrevious()
        {
            // Only queues the step; Update applies it after the game is ready and wraps it around
            // the list.
            nextEntityWanted = -1;
        }
        public void OnClickNext()
        {
            nextEntityWanted = 1;
        }
        public void OnClickToggleCameraOn()
        {
            // Only flips the wish; UpdateInfo applies it to the camera on the next frame that has
            // a selected entity.
            debugCameraWanted = !debugCameraWanted;
        }

        public void OnClickReposition()
        {
        }

        public void OnClickClose()
        {
            HelperEditorSettings.DebugShowEntityDebug = false;
            // Hides the mouse again; UpdateInfo makes it visible every frame that it runs with an
            // entity selected.
            AppManager.SetMouseVisibility(false);
        }
        public void OnClickTitle()
        {
        }
        public void OnClickAI()
        {
            if (selectedEntity)
            {
                // Only animated entities have debug visuals to toggle; other entity types are
                // ignored.
                var enemy = selectedEntity as EntityAnimated;
                if (enemy)
                {
                    enemy.ToggleDebugVisuals();
                }
            }
        }

        public void OnClickChooseJohn() { }
        public void OnClickChooseSarah() { }
        public void OnClickChooseErik() { }
        public void OnClickChooseBento() { }
        public void OnClickChooseDrone() { }
        public void OnClickChooseStalker() { }

        public void OnClickChooseOther() { }

        //--- Other Functions ---

        private void UpdateButtonActiveInfo(List<EntityBase> all_entities)
        {
            //Highlight the names of inactive entities
            for (int i = 0; i < runtimeSpawned.Count; i++)
            {
                // Buttons beyond the current entity count are left untouched rather than indexing
                // past the list.
                if (i < all_entities.Count)
                {
                    Text button_text = runtimeSpawned[i] ? runtimeSpawned[i].GetComponentInChildren<Text>() : null;
                    if (button_text)
                    {
                        // Entities inactive in the hierarchy get red labels, active ones white.
                        button_text.color = all_entities[i].gameObject.activeInHierarchy ?  Color.white : Color.red;
                    }
                }
            }
        }

        private void OnUpdateSelected()
        {
            //Update highlights
            for (int i =0;i < runtimeSpawned.Count;i++)
            {
                Image img = runtimeSpawned[i] ? runtimeSpawned[i].GetComponent<Image>() : null;
                if (img)
                {
                    // Only the button at currentIndex gets the selected colour; with currentIndex
                    // -1 none do.
                    img.color = currentIndex == i ? entitySelectedColour : entityNotSelectedColour;
                }

            }
            // Published even when null, so the singleton's active entity is cleared along with the
            // selection.
            if (AppManagerSomerville.singleton)
                AppManagerSomerville.singleton._ActiveDebugEntity = selectedEntity;

            if (!selectedEntity)
                return;
            HelperEditorSettings editorSettings = HelperEditorSettings.GetEditorSettings();
            if (editorSettings)
            {
                // The start-up search in Update matches against these: the asset tag alone for a
                // runner-up, the tag plus the name for an exact match.
                editorSettings.lastEntityDebugShownName = selectedEntity.name;
                editorSettings.lastEntityDebugType = selectedEntity.assetTagID;
            }
        }
        //Called on start and if then number of entities does not match teh last time it was initialised
        //(Support for NG+ is required)
        private void InitialiseRuntimeEntityUI()
        {
            // Without the template there is nothing to duplicate; runtimeEntityUITotal stays
            // unchanged, so Update calls this again every frame.
            if (!mainPlayerButton)
                return;

            var all = AppManagerSomerville.singleton.gameStatus.entityManager.GetAll();
            if (all.Count == 0)
                return;
            //Hide the template button (spawned are duplicates)
            Utils.EnsureActive(mainPlayerButton.gameObject, false);

            //Destroy any old
            for (int i = 0; i < runtimeSpawned.Count; i++)
            {
                // Old buttons are destroyed before rebuilding, so the list again holds one entry
                // per entity in the current order.
                Destroy(runtimeSpawned[i].gameObject);
            }
            runtimeSpawned.Clear();

            for (int i = 0; i < all.Count; i++)
            {
                var entity = all[i];

                //Spawn/Duplocate
                Button runtime_button = GameObject.Instantiate(mainPlayerButton, mainPlayerButton.transform.parent);
                runtime_button.name = string.Format("runtimeButton_{0}", i);

                runtimeSpawned.Add(runtime_button);

                //Update placement
                runtime_button.transform.localPosition += (float)(i % maxPerLine) * buttonSpacingX;
                // Column is i modulo maxPerLine and row is i divided by it, offset from the
                // template's position: with 16 per line and 32-unit spacing, entity 20 sits in
                // column 4, row 1, so x grows by 128 and y drops by 32.
                runtime_button.transform.localPosition -= (float)(i / maxPerLine) * buttonSpacingY;
                //Update name
                Text text = runtime_button.GetComponentInChildren<Text>();
                if (text)
                {
                    // Label is the two characters starting at index 6 of the asset tag's name, or
                    // "-" for a null entry.
                    string label = string.Format("{0}", entity ? entity.assetTagID.name.Substring(6,2) : "-");
                    text.text = label;
                }

                //It's own callback (lambda frankenstein - C# version of a closure, doesn't behave how it USEd to)
                int local_index = i;
                // The lambda captures local_index, a fresh copy per iteration; capturing the loop
                // variable i itself would give every listener the loop's final value.
                runtime_button.onClick.AddListener(() =>
                {
                    OnSelectEntity(local_index);

                });
                Utils.EnsureActive(runtime_button.gameObject, true);

            }
            // Recorded so Update rebuilds only when the count differs.
            runtimeEntityUITotal = all.Count;

            //Reposition the main text label so it stops after the last row
            Vector2 offset = _mainBodyTextOffset;
            // Moves the body text down one spacing per full row of buttons: with 20 entities,
            // 20/16 = 1, so y goes from 108 to 76.
            offset.y += -buttonSpacingY.y * (float)(all.Count/maxPerLine) ;
            mainBodyTextUI.rectTransform.anchoredPosition = offset;

            // Applies the highlight colours to the freshly spawned buttons.
            OnUpdateSelected();
        }

        /// <summary>
        /// Turns an absolute button index into the relative step Update expects; for example,
        /// currentIndex 3 and button 7 queue +4. Before any selection exists (currentIndex -1) the
        /// click is dropped.
        /// </summary>
        private void OnSelectEntity(int index)
        {
            //The first selection will only be rejected if the "useRunnerUp"
            //Happens with a delay after spawn...
            if (currentIndex != -1)
            {
                //We manage the change in the Update funciton
                nextEntityWanted = index - currentIndex;
            }
        }
        //--- Monobehaviour Functions ---  
        void Update()
        {
            float frame_time = Time.deltaTime;


            // The status text is built before the readiness check, so it keeps updating while the
            // game is still getting ready.
            if (AppManagerSomerville.singleton  && otherTextUI)
            {

                string reload_point = AppManagerSomerville.singleton.GetActiveReloadPointName();
                reload_point = string.IsNullOrEmpty(reload_point) ? "no_reload_set" : UnityUtils.AddRichTextColourTag(reload_point, Color.green);
                reload_point = string.Format("Reload Point:{0}", reload_point);

                GameSaveDataAndSettings data = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData();
                if (data != null)
                {
                    reload_point += string.Format("\nSave Progress:{0}", UnityUtils.AddRichTextColourTag(data.furthestCheckpointName, Color.red));
                }

                int a,i,d;
                float t;
                if (LinearGameplayLogicManager.GetDebug(out a, out i, out d, out t))
                {
                    // Total is the sum of the three counts returned through the out parameters.
                    reload_point += string.Format("\nLGL {0} Active:{1} Idle:{2} Finished:{3}" ,a+i+d,a,i,d);
                }

                otherTextUI.text = reload_point;
            }
            //Add a "wait for environment etc
            if (!AppManagerSomerville.IsGameReady)
                return;

            //Manage keys
            if(keyForNext!=KeyCode.None && Input.GetKeyDown(keyForNext))
            {
                // Keys go through the same callbacks as the on-screen buttons, so they also only
                // queue changes.
                OnClickNext();
            }
            if (keyForPrevious!=KeyCode.None && Input.GetKeyDown(keyForPrevious))
            {
                OnClickPrevious();
            }
            if (keyForCamera !=KeyCode.None && Input.GetKeyDown(keyForCamera))
            {
                OnClickToggleCameraOn();
            }
            if (keyForTitle!=KeyCode.None && Input.GetKeyDown(keyForTitle))
            {
                OnClickTitle();
            }
            var all_entities = AppManagerSomerville.singleton.gameStatus.entityManager.GetAll();
            // Rebuilds the grid whenever the entity count differs from the last build, for example
            // after entities spawn or are removed.
            if (runtimeEntityUITotal!=all_entities.Count)
            {
                InitialiseRuntimeEntityUI();
            }
            if (all_entities.Count==0)
                return;
            //Auto update - start the gameplay on its first found entity
            if(currentIndex==-1)
            {
                bool found_same_as_last_used = false;
                // Index 0 is the fallback, replaced by the first entity whose name contains the
                // starter substring.
                currentIndex = 0;
                //The game's normal starter entity is john
                for (int i=0;i < all_entities.Count;i++)
                {
                    if (all_entities[i].name.Contains("john"))
                    {
                        currentIndex = i;
                        break;
                    }
                }
                selectedEntity = all_entities[currentIndex];

                //Can look to the past State to see if there was a last used entity
                HelperEditorSettings editor_settings = HelperEditorSettings.GetEditorSettings();
                if (editor_settings)
                {
                    // found is an entity matching both the saved asset tag and the saved name;
                    // runner_up is the last entity matching the saved tag alone.
                    int found = -1;
                    int runner_up = -1;
                    if (!string.IsNullOrEmpty(editor_settings.lastEntityDebugShownName))
                    {
                        for (int i = 0; i < all_entities.Count; i++)
                        {
                            //This testing must be very liberal - but also consider bultin clones
                            if (all_entities[i].assetTagID == editor_settings.lastEntityDebugType)
                            {
                                runner_up = i;

                                if (all_entities[i].name.Equals(editor_settings.lastEntityDebugShownName))
                                {
                                    found = i;
                                }
                            }
                       }
                    }
                    if (found!=-1)
                    {
                        found_same_as_last_used = true;
                        currentIndex = found;
                        selectedEntity = all_entities[currentIndex];
                    } else if (runner_up!=-1)
                    {
                        //exact instance unavailable - but a clone of the type appears
                        currentIndex = runner_up;
                        selectedEntity = all_entities[currentIndex];
                    }
                    // Unless the exact saved entity was found, the pick is thrown away and retried
                    // the next frame until useRunnerUpCountdown reaches 0. Starting from 100, the
                    // first 99 tries are discarded and the 100th keeps the runner-up or the
                    // fallback.
                    if (!found_same_as_last_used)
                    {
                        //We could rface with the awake of the player, so wait until the player is probably ok.
                        if (AppManagerSomerville.IsGameReady)
                        {
                            useRunnerUpCountdown--;
                        }
                        if (useRunnerUpCountdown > 0)
                        {
                            currentIndex = -1;
                            selectedEntity = null;
                        }
                    }
                }

                OnUpdateSelected();
            }

            if (nextEntityWanted!=0)
            {
                // With 5 entities, Previous from index 0 gives -1 and wraps to 4, and Next from 4
                // gives 5 and wraps to 0. A step queued during start-up retries starts from -1, so
                // Next selects index 0 and ends the retries.
                currentIndex += nextEntityWanted;
                nextEntityWanted = 0;
                if (currentIndex < 0)
                {
                    currentIndex = all_entities.Count - 1;
                }
                if (currentIndex >= all_entities.Count)
                {
                    currentIndex = 0;
                }

                selectedEntity = all_entities[currentIndex];
                OnUpdateSelected();
            }

            //Ignore the editor for now, and cover editing the live version
            if (debugCamera && debugCameraWanted)
            {
                // Only a transposer body is steered; other camera setups are left as they are.
                var transposer = debugCamera.GetCinemachineComponent<CinemachineTransposer>();
                if (transposer)
                {
                    //Get some input
                    float hor;
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out hor, InputControllerSomerville.eTrigger.OnHeld);
                    float ver;
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out ver, InputControllerSomerville.eTrigger.OnHeld);

                    float secondaryHor;
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out secondaryHor, InputControllerSomerville.eTrigger.OnHeld);
                    float secondaryVer;
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out secondaryVer, InputControllerSomerville.eTrigger.OnHeld);


                    // Rates scale by frame time: a full sideways input turns 180 degrees per
                    // second, and a full forward input changes the distance by 16 units per
                    // second.
                    followYaw += frame_time*(180f*secondaryHor);
                    followDistanceOrHeight += frame_time * (16f * secondaryVer);

                    float height = followHeight;
                    // For example, followDistanceOrHeight -3 gives distance 0.5 and height 2 + 3 =
                    // 5, while 8 gives distance 8 and height 2.
                    float distance = Mathf.Max(followDistanceOrHeight, 0.5f);
                    if (followDistanceOrHeight<0f)
                    {
                        height += Mathf.Abs(followDistanceOrHeight);
                    }
                    // The base offset (0, height, distance) is rotated about world up by
                    // followYaw; at the default 180 degrees it becomes roughly (0, 2, -8).
                    transposer.m_FollowOffset = Quaternion.AngleAxis(followYaw, Vector3.up) * new Vector3(0f, height, distance);

                }
            }

            if (selectedEntity)
            {
                UpdateInfo(all_entities);
            }

            // Runs even with no selection, so label colours keep tracking entity activity.
            UpdateButtonActiveInfo(all_entities);

        }



        /// <summary>
        /// Keeps the nav debug flag on at most one entity. A change of selection takes two calls:
        /// the first clears the old entity and returns, the next sets the new one, so with
        /// UpdateInfo calling this each frame the switch lands one frame later. Passing null only
        /// clears.
        /// </summary>
        void UpdateEntityOtherDebug(EntityBase selected)
        {
            //Update debug if changed control to another entity 
            if (entityWithDebugModified && entityWithDebugModified != selected)
            {
                entityWithDebugModified.EditorOnly_ShowNavDebug = false;
                entityWithDebugModified = null;
                return;
            }
            //Use this function for other Entity Specific Debug Setup
            if (entityWithDebugModified==null && selected)
            {
                entityWithDebugModified = selected;
                entityWithDebugModified.EditorOnly_ShowNavDebug = true;
            }
        }

        void UpdateInfo(List<EntityBase> all_entities)
        {
            if (showSelectedEntity)
            {
                // The marker is shown only while an entity is selected, and it is moved to that
                // entity's world position.
                Utils.EnsureActive(showSelectedEntity, selectedEntity != null);
                if (selectedEntity)
                {
                    showSelectedEntity.transform.position = selectedEntity.WorldPosition;
                }
            }
            UpdateEntityOtherDebug(selectedEntity);

            if (!selectedEntity)
                return;
            AppManager.SetMouseVisibility(true);

            if (debugCamera)
            {
                // Reapplied every frame, so the camera's on state always follows the wish, and it
                // both follows and looks at the selected entity's transform.
                debugCamera.enabled = debugCameraWanted;
                debugCamera.Follow = selectedEntity.transform;
                debugCamera.LookAt = selectedEntity.transform;
            }
            if (cameraButtonImage)
            {
                cameraButtonImage.color = debugCameraWanted ? cameraColourOn : cameraColourOff;
            }

            //Calc Summary
            string index_text = string.Format("[{0}/{1}]", currentIndex + 1, all_entities.Count);
            // The index is shown 1-based, so currentIndex 2 of 10 entities reads "[3/10]" in blue
            // after the name.
            string title = string.Format("{0} {1}", selectedEntity.name, UnityUtils.AddRichTextColourTag(index_text,Color.blue));

            if (titleTextUI)
            {
                titleTextUI.text = title;
            }


            // The body is replaced each frame with whatever the entity reports as its full debug
            // text.
            string main_text = selectedEntity.GetAllEntityDebug();

            if (mainBodyTextUI)
            {

                mainBodyTextUI.text = main_text;
            }

        }
    }
}
