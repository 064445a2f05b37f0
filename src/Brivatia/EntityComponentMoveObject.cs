/*
 * Base for objects that move while listed agents are inside an interaction zone. Each update, once
 * the game and main player are ready, it turns the named references into agent transforms. It then
 * works out whether any agent is in physicsInteractionZone, and only then calls MoveObject, which
 * subclasses override.
 */
using System;
using System.Collections.Generic;
using Brivatia;
using Brivatia.Helper;
using UnityEngine;

namespace brivatia
{
public abstract class EntityComponentMoveObject : EntityComponent
{
	public Transform transformToChange;
	[Tooltip("This is the zone where other entities may interact with this object.")]
	public ZoneBase physicsInteractionZone; 
	[Tooltip("These are all the other entities which can interact with this object.")]
	public List<NamedReference> interactingEntityRefs;
	protected List<Transform> interactingAgents = null;
	protected bool agentCanInteract = false;

	public override void OnUpdate(float elapsed)
	{
		base.OnUpdate(elapsed); 

        if (AppManagerSomerville.IsGameAndMainPlayerReady)
        {
        	InitializeInteractingAgents();
            CheckIfBeingInteractedWith(elapsed);
            if( agentCanInteract )
            {
                MoveObject(elapsed);
            }
        }
    }
    public virtual void InitializeInteractingAgents()
    {
		if(null == transformToChange) {
			// With no transform assigned, the component moves its own transform.
			transformToChange = transform;
    	}

		if(null == interactingAgents) {
			interactingAgents = new List<Transform>();
		}

		// References are resolved again on every update, so one that gives null now is tried again
		// later. The list only grows and never drops an agent.
		foreach( NamedReference namedRef in interactingEntityRefs )
        {
            Transform possible = namedRef.GetComponentOnInstance<Transform>();
			if(
				null != possible &&
				!(interactingAgents.Contains( possible ))
			) {
				interactingAgents.Add(possible);
			} 
        }
    }

    public virtual void CheckIfBeingInteractedWith(float elapsed)
    {
		if(null != interactingAgents) {
			// The flag is cleared first so it reflects only this update's agent positions.
			agentCanInteract = false;
			foreach ( Transform entity in interactingAgents ) {
				// Any agent inside the zone sets the flag, so the object can be moved
				// while at least one listed agent is inside.
				agentCanInteract = agentCanInteract || (null != entity && physicsInteractionZone.IsInside( entity.position ));
			}
		}       
	}

    /// <summary>
    /// This is empty here, and it is called only in updates where agentCanInteract is true.
    /// </summary>
    public virtual void MoveObject(float elapsed)
    {

	 }

}
} // namespace brivatia
