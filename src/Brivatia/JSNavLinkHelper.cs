using Brivatia;
using brivatia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace brivatia
{
// this is a HACK helper script for using the unity auto gen nav mesh link elements when the patching elements have not yet been imported!
public class JSNavLinkHelper : MonoBehaviour
{
    // when this scene is fully loaded, the nav link patches will be ready to use
    // if set to null the checks will test if streaming is busy (i.e. in most cases this element will NOT use the nav link gen)
    public StreamableScene enableWhenThisSceneIsFullyLoaded;

    [Header("When all else fails set this ...")]
    public bool enableSuperBodge;
    /// <summary>
    /// Distance band in metres, with x as the minimum and y as the maximum, where the link toggle
    /// may happen. It is checked every 30 frames.
    /// </summary>
    public Vector2 _onlyBodgeWhenPlayerInThisRange = new Vector2(2f, 10f);

    int superBodgeCounter = 0;
    bool bodgeDisabled = false;

    // internal
    List<NavMeshLink> links = new List<NavMeshLink>();

    // Start is called before the first frame update
    void Start()
    {
        // Links start disabled, so agents cannot use them until the scene condition below is met.
        links = new List<NavMeshLink>(GetComponents<NavMeshLink>());

        for (int i = 0; i < links.Count; ++i)
        {
            links[i].enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (AppManagerSomerville.IsGameAndMainPlayerReady)
        {
            if (enableSuperBodge)
            {
                // Alternates between disabling every 30 frames while the player is within the band
                // and re-enabling on the next frame, forcing the links to refresh. This branch
                // never disables the component.
                if (bodgeDisabled)
                {
                    EnableLinks(true);
                    bodgeDisabled = false;
                }
                else
                {
                    superBodgeCounter--;
                    if (superBodgeCounter <= 0)
                    {
                        superBodgeCounter = 30;

                        Vector3 diff = AppManagerSomerville.Helper_PlayerEntity.WorldPosition - this.transform.position;
                        float dist = diff.magnitude;

                        if (dist < _onlyBodgeWhenPlayerInThisRange.x || dist > _onlyBodgeWhenPlayerInThisRange.y)
                        {
                            return;
                        }

                        EnableLinks(false);
                        bodgeDisabled = true;
                    }
                    
                }
                return;
            }

            // With a scene set, waits for that scene to finish loading. Otherwise it waits until
            // the stream manager is idle. After enabling once, the component turns itself off.
            if (enableWhenThisSceneIsFullyLoaded ? AppManagerSomerville.singleton.streamManager.IsSceneFullyLoaded(enableWhenThisSceneIsFullyLoaded, true) : !AppManagerSomerville.singleton.streamManager.IsBusy())
            {
                // no more failures
                EnableLinks();

                enabled = false;
            }
        }
    }

    void EnableLinks(bool _enable = true)
    {
        for (int i = 0; i < links.Count; ++i)
        {
            links[i].enabled = _enable;
        }
    }
}
}
