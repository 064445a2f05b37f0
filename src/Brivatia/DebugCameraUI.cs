/*
 * Builds a rich-text readout of the camera system and writes it into two UI Text fields every
 * frame. Update reads mostly static lists on GlobalCameraMixer, plus CameraManager and the first
 * Cinemachine brain, and appends one section after another to a single string. Helper methods
 * format a virtual camera, a 3D zone, a 2D path, or a mixer path's bridges. The title is refreshed
 * every frame, but the body only while the application is playing. Bridges between
 * CameraMixerPaths are read as mutual links, and pressing C adds the missing reverse bridge to a
 * neighbour.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using static brivatia.HelperEditorSettings;

namespace brivatia
{
    public class DebugCameraUI : MonoBehaviour
    {
        public Text titleTextUI;
        public Text mainBodyTextUI;

        /// <summary>
        /// Refreshed in Update only when the game and main player are ready, so it otherwise keeps
        /// the last known position (a zero vector before the first update). CameraZoneBlends3DZone
        /// tests zones against it.
        /// </summary>
        Vector3 LastPlayerPosition;

        /// <summary>
        /// Close handler: clears the debug setting and hides the mouse cursor.
        /// </summary>
        public void OnClickClose()
        {
            HelperEditorSettings.DebugShowCameraDebug = false;
            AppManager.SetMouseVisibility(false);
        }

        string GetFormattedVCamDebug(CinemachineVirtualCamera vcam)
        {
            if (vcam == null)
            {
                return UnityUtils.AddRichTextColourTag("null_vcam", Color.red);
            }

            var micState = string.Format("{0}", UnityUtils.AddRichTextColourTag(vcam.name, Color.cyan));

            CinemachineBasicMultiChannelPerlin noise = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            if (noise)
            {                
                micState += string.Format("+{0}", UnityUtils.AddRichTextColourTag(noise.m_NoiseProfile ? noise.m_NoiseProfile.name : "[no-noise-profile]", Color.yellow));

                // The "0" format rounds to a whole number, e.g. 12.6 seconds prints as 13.
                micState += string.Format(" @{0:0}s", noise.GetCurrentNoiseTime());
            }
            return micState;
        }

        void Update()
        {
            var cameraMixer = GlobalCameraMixer.Instance;

            var mainTitle = string.Format("Cameras [3D:x{0} 2D:x{1}]", GlobalCameraMixer.m_Active3DCameraZones.Count, GlobalCameraMixer.m_Active2DCameraZones.Count);
            titleTextUI.text = string.Format("{0}", mainTitle);

            string mainBody = "";

            // PathManager
            if (PathManager.pathManagerInstance)
            {
                mainBody += string.Format("{0}\n", PathManager.pathManagerInstance.GetDebugCamInfo());
            }

            // FIRST, we need to show the currently selected camera path
            if (cameraMixer)
            {
                // Opens a line "ActivePath:<name>:x<count>[" that the loop and the "]" below
                // complete with every registered path name, showing "null" for empty entries.
                mainBody += string.Format("ActivePath:{0}:x{1}[", GlobalCameraMixer.m_Active2DPath ? UnityUtils.AddRichTextColourTag(GlobalCameraMixer.m_Active2DPath.name, Color.yellow) : UnityUtils.AddRichTextColourTag("null", Color.red), GlobalCameraMixer.m_2DCameraPaths.Count);

                for (int i = 0; i < GlobalCameraMixer.m_2DCameraPaths.Count; i++)
                {
                    mainBody += string.Format(" {0}", UnityUtils.AddRichTextColourTag(GlobalCameraMixer.m_2DCameraPaths[i] ? GlobalCameraMixer.m_2DCameraPaths[i].name : "null", Color.cyan));
                }

                if (cameraMixer.ActiveBridgeBlend)
                {
                    mainBody += " !ActiveBridgeBlend!";
                }
                mainBody += "]\n";
            }


            //
            // What is the state of our Virtual Cameras?
            // 
            {
                // Cameras are numbered from 1 in the listing.
                List<CinemachineVirtualCamera> vcams = GlobalCameraMixer.GetActiveCameras();
                
                mainBody += string.Format("Active vCams: x{0}\n", vcams.Count);

                for (int i = 0; i < vcams.Count; i++)
                {
                    CinemachineVirtualCamera vcam = vcams[i];
                    mainBody += string.Format("{0}.{1}\n", i + 1, GetFormattedVCamDebug(vcam));
                }
            }
            mainBody += string.Format("=======================\n");
            

            if (CameraManager.Instance)
            {
                mainBody += CameraManager.Instance.GetDebugForUI();
            }
            if (GlobalCameraMixer.Instance)
            {
                mainBody = mainBody + GlobalCameraMixer.Instance.GetBridgeDebug() + "\n";
            }

            //
            // Run through the volumes
            //
            int num3DCams = 0;
            int nonValid3DCams = 0;

            int num2DPaths = 0;
            int nonValid2DPaths = 0;

            // A Unity object tests false both when the reference is null and when the object is
            // destroyed, so the second counters catch stale list entries.
            for (int i = 0; i < GlobalCameraMixer.m_3DCameraZones.Count; i++)
            {
                if (GlobalCameraMixer.m_3DCameraZones[i])
                {
                    num3DCams++;
                }
                else
                {
                    nonValid3DCams++;
                }
            }

            for (int i = 0; i < GlobalCameraMixer.m_2DCameraPaths.Count; i++)
            {
                if (GlobalCameraMixer.m_2DCameraPaths[i])
                {
                    num2DPaths++;
                }
                else
                {
                    nonValid2DPaths++;
                }
            }

            // Before we get into our Zones, let's list our CameraMixerPath's and their neighbours...
            for (int i = 0; i < GlobalCameraMixer.m_2DCameraPaths.Count; i++) 
            {
                CameraMixerPath cmp = GlobalCameraMixer.m_2DCameraPaths[i];
                
                if (cmp)
                {
                    string cmpInfo = string.Format("CMP {0}:", cmp.name);  
                    // Not read-only: while C is pressed, this call can add bridges to other paths.
                    cmpInfo += ShowCameraMixerPathDebug(cmp);
                    mainBody = mainBody + cmpInfo + "\n";
                }
            }

            // E.g. "3DCameraZones 4 & 1" means four live zones and one null or destroyed entry.
            mainBody += string.Format("3DCameraZones {0} & {1}\n2DCameraPaths {2} & {3}\n", num3DCams, nonValid3DCams, num2DPaths, nonValid2DPaths);

            CameraManager cm = CameraManager.Instance;

            // Now move onto the details of our Active Zones
            if (Application.isPlaying)
            {
                cameraMixer = GlobalCameraMixer.Instance;

                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    LastPlayerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                }

                if (cameraMixer == null)
                {
                    // Replaces everything gathered so far with this single message.
                    mainBody = "GlobalCameraMixer Instance not found!";
                }
                else
                {
                    // also show the main camera
                    CinemachineBrain cinemachineBrain = null;
                    // Only the brain at index 0 is shown, even when several exist.
                    if (CinemachineCore.Instance != null && CinemachineCore.Instance.BrainCount > 0)
                    {
                        cinemachineBrain = CinemachineCore.Instance.GetActiveBrain(0);
                    }

                    if (cinemachineBrain && cinemachineBrain.ActiveVirtualCamera != null)
                    {
                        mainBody += string.Format("Active: {0}{1}\n", cinemachineBrain.ActiveVirtualCamera.Name, cinemachineBrain.IsBlending ? " [Blending]" : "");
                    }

                    for (int i = 0; i < GlobalCameraMixer.m_Active3DCameraZones.Count; i++)
                    {
                        string overlappingCams = CameraZoneBlends3DZone(cameraMixer, GlobalCameraMixer.m_Active3DCameraZones[i]);
                        mainBody += overlappingCams;
                        mainBody += "\n";
                    }

                    for (int i = 0; i < GlobalCameraMixer.m_Active2DCameraZones.Count; i++)
                    {
                        // Null 2D entries are skipped, whereas a null 3D entry above still prints
                        // a "null" line.
                        if (GlobalCameraMixer.m_Active2DCameraZones[i] == null)
                        {
                            continue;
                        }

                        string overlappingCams = CameraPath2DBlends(cameraMixer, GlobalCameraMixer.m_Active2DCameraZones[i]);
                        mainBody += overlappingCams;
                        mainBody += "\n";
                    }
                }

                if (cm)
                {
                    mainBody += string.Format("x{0} CinemachineDollyTracker\n", cm.DollyCameras.Count);
                    for (int i = 0; i < cm.DollyCameras.Count; i++)
                    {
                        CinemachineDollyTracker dolly = cm.DollyCameras[i];
                        RestrictCameraOrientation rco = dolly.GetComponent<RestrictCameraOrientation>();

                        UnityEngine.Color color = Color.cyan;
                        // Green marks a dolly that was active last frame; the "00" format pads the
                        // index, e.g. "01".
                        if (dolly.WasActiveLastFrame)
                        {
                            color = Color.green;
                        }
                        mainBody += string.Format("{0:00} {1} [{2}]", i + 1, UnityUtils.AddRichTextColourTag(dolly.name, color), dolly.DebugInfo);
                        if (rco)
                        {
                            mainBody += string.Format(UnityUtils.AddRichTextColourTag("[RCO]", Color.red));
                        }
                        if (dolly.PlayerWasInside)
                        {
                            mainBody += string.Format("[PlayerInZone]");
                        }

                        mainBody += "\n";
                    }
                }

                // Outside play mode the body text keeps its previous content.
                mainBodyTextUI.text = mainBody;
            }
        }

        /// <summary>
        /// Lists one 3D zone: a header in the zone's own colour, then one line for each blend entry
        /// whose GUID still resolves to a GameObject. Entries that no longer resolve are dropped
        /// without a line.
        /// </summary>
        string CameraZoneBlends3DZone(GlobalCameraMixer mixer, CameraZone3D cameraZone3D)
        {
            if (cameraZone3D == null)
            {
                return "null";
            }
            else
            {
                string r = "";

                r = string.Format("3D:{0}\n", UnityUtils.AddRichTextColourTag(cameraZone3D.name, cameraZone3D.m_ZoneColour));


                foreach (KeyValuePair<Guid, GlobalCameraMixer.BlendData> pair in cameraZone3D.BlendZones)
                {
                    GameObject go = global::GuidManager.ResolveGuid(pair.Key);
                    if (go != null)
                    {
                        GlobalCameraMixer.BlendData data = pair.Value;
                        var col = Color.white;
                        CameraZone3D cz = go.GetComponent<CameraZone3D>();                        
                        if(cz)
                        {
                            // Green shows that the player's last known position lies inside that
                            // neighbouring zone.
                            if (cz.IsInside(LastPlayerPosition))
                            {
                                col = Color.green;
                            }
                        }
                        
                        // The speed uses two decimals, e.g. 1.5 prints as 1.50, and "[+Retain]" is
                        // appended when RetainCamera is set.
                        r += string.Format("__[{0} {1} {2:0.00}{3}]\n", UnityUtils.AddRichTextColourTag(go.name, col), data.Type.ToString(), data.Speed, data.RetainCamera ? " [+Retain]" : "");
                    }
                }

                return r;
            }
        }

        /// <summary>
        /// Returns the index of the neighbour's first bridge that points back at ourselves, or -1
        /// when the link is one-sided.
        /// </summary>
        private static int FindOurBridgeInNeighbour(CameraMixerPath ourselves, CameraMixerPath _neighbour)
        {
            for(int i = 0; i < _neighbour.m_BridgeData.Count; i++)
            {
                if(_neighbour.m_BridgeData[i].GetNeighbourPath() == ourselves)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Appends to cmp a mirror of otherBridgeData. Node indices are swapped: a bridge from
        /// local node 2 to neighbour node 5 becomes local 5 to neighbour 2. The neighbour GUID is
        /// otherCMP's, DrawUI is inverted, and blend speed and type are copied.
        /// </summary>
        public static void AddNeighbour(CameraMixerPath cmp, CameraMixerPath otherCMP, CameraMixerPath.BridgeData otherBridgeData)
        {
            var newBridgeData = new CameraMixerPath.BridgeData(otherBridgeData.NeighbourNodeIndex, otherBridgeData.LocalNodeIndex, otherCMP.GUID.ToByteArray(), !otherBridgeData.DrawUI);
            newBridgeData.BlendSpeed = otherBridgeData.BlendSpeed;
            newBridgeData.BlendType = otherBridgeData.BlendType;
               
            cmp.m_BridgeData.Add(newBridgeData);
        }

        // returns a list of bridgeIndexes that are missing their NeighbourBridgeData on our neighbour
        public static List<int> FindBridgesWithMissingNeighbours(CameraMixerPath cmp)
        {
            List<int> missingBridges = new List<int>();

            for (int i = 0; i < cmp.m_BridgeData.Count; i++)
            {
                var bridgeData = cmp.m_BridgeData[i];
                CameraMixerPath neighbour = bridgeData.GetNeighbourPath();
                // Bridges whose neighbour does not resolve are neither checked nor reported as
                // missing.
                if (neighbour == null)
                {                    
                    continue;
                }

                // do we have the data? if not, list as missing...
                int foundBridgeIndex = FindOurBridgeInNeighbour(cmp, neighbour);
                if(foundBridgeIndex == -1)
                {
                    missingBridges.Add(i);
                }
            }

            return missingBridges;
        }

        /// <summary>
        /// Produces either " [no bridges]" or one indented line per bridge,
        /// "index.Zone&lt;-&gt;NeighbourZone:BlendType". A bridge gets a red marker when the
        /// neighbour has no bridge back, and a null neighbour gets an inline warning.
        /// </summary>
        string ShowCameraMixerPathDebug(CameraMixerPath cmp)
        {
            string r = "";

            if (cmp)
            {
                if(cmp.m_BridgeData.Count == 0)
                {
                    r += string.Format(UnityUtils.AddRichTextColourTag(" [no bridges]", Color.yellow));
                }
                else
                {
                    for (int i = 0; i < cmp.m_BridgeData.Count; i++)
                    {
                        var bridgeData = cmp.m_BridgeData[i];
                        CameraMixerPath neighbour = bridgeData.GetNeighbourPath();
                        if (neighbour == null)
                        {
                            r += string.Format(" [{0}.{1} NULL NEIGHBOUR!]", i + 1, cmp.ZoneName);
                            continue;
                        }

                        string json = UnityUtils.AddRichTextColourTag(string.Format("{0}<->{1}", cmp.ZoneName, neighbour.ZoneName), Color.cyan);
                        r += string.Format("\n    [{0}.{1}:{2}]", i + 1, json, bridgeData.BlendType.ToString());

                        int neighbourIndex = FindOurBridgeInNeighbour(cmp, neighbour);
                        if (neighbourIndex == -1)
                        {
                            r += string.Format("{0}", UnityUtils.AddRichTextColourTag("UnknownToNeighbour", Color.red));
                            
                            // GetKeyDown is true only in the frame the key goes down, so one press
                            // adds one reverse bridge. Update walks every path, so each one-sided
                            // bridge shown in that frame is mirrored. Next frame
                            // FindOurBridgeInNeighbour finds the new bridge and the marker
                            // disappears.
                            if (Input.GetKeyDown(KeyCode.C))
                            {
                                AddNeighbour(neighbour, cmp, bridgeData);
                            }
                        }
                    }
                }
            }

            return r;
        }
        /// <summary>
        /// Same layout as CameraZoneBlends3DZone, but without colouring; unresolved GUIDs are again
        /// dropped.
        /// </summary>
        string CameraPath2DBlends(GlobalCameraMixer mixer, CameraMixerPathCamera camMixPath)
        {
            if (camMixPath == null)
            {
                return "null";
            }
            else
            {
                string r = "";

                r = string.Format("2D:{0}\n", camMixPath.name);

                foreach (KeyValuePair<Guid, GlobalCameraMixer.BlendData> pair in camMixPath.BlendZones)
                {
                    GameObject go = global::GuidManager.ResolveGuid(pair.Key);
                    if (go != null)
                    {
                        GlobalCameraMixer.BlendData data = pair.Value;
                        r += string.Format("__[{0} {1} {2:0.00}{3}]\n", go.name, data.Type.ToString(), data.Speed, data.RetainCamera ? " [+Retain]" : "");
                    }
                }

                return r;
            }
        }

    }
}
