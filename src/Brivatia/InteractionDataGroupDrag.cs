using System.Collections.Generic;
using UnityEngine;
using Brivatia;

/*
 *	Group Drag Items
 */
namespace brivatia
{

/// <summary>
/// Use this data to combine multiple items to form an interactable
/// that can move as one unit.
/// </summary>
public class InteractionDataGroupDrag : InteractionData
{
	[Header("This is the item that is actually dragged")]
	public Transform parentDragItem = null;

	[Header("What interactions are involved - set array to 0 to autofill from items under parentDragItem")]   
	public List<CharacterItemInteractionBase> interactionsInvolved;				// which other interactions are involved in the dragging...
	
	[Header("Does every interaction need to be filled to drag item? 0 = all")]   
	public int minimumInteractionsRequired;										// when this number of items are in use drag activates 
	
	[Header("NPC can interact but will not drag anything")]   
	public bool onlyAllowMainPlayerToDrag=true;
	
	public Vector3 offsetAppliedWhenCarried;
	public Transform applyOffsetHere;	// if unassigned similar to reference transform will use the overlapped item		
		
	public float offsetOnPeriod = 0.2f;
	public float offsetOffPeriod = 0.2f;
	
	/// <summary>
	/// A player user always wins and returns at once; otherwise, if non-main users may drag, the
	/// first other user found leads. Returns -1 when there is no lead.
	/// </summary>
	int GetLeadUsersInteractionIndex()
	{
		int index=-1;

		for(int i=0; i < interactionsInvolved.Count; i++)
		{
			if(!interactionsInvolved[i])
				continue;
			// the client will control who is the lead user...
			// Ideally people should let go the same time but if there are differences then
			// In a client context the main player takes priority
			if(interactionsInvolved[i].IsInUseByPlayer)									
				return i;			
			else if (!onlyAllowMainPlayerToDrag && (index==-1) && (interactionsInvolved[i].IsInUse))  // if the dragged item does not have to support a player then set as user
				index = i;
		}

		return index;
	}

    public bool AreMinimumInteractionsUsed()
    {
        // 0 means every listed interaction, e.g. 3 listed and 0 required needs all 3 fully in use.
        int minNumberInteractions = minimumInteractionsRequired==0 ? interactionsInvolved.Count : minimumInteractionsRequired;
        int numInteractionsInUse=0;
		
		for(int i=0; i < interactionsInvolved.Count; i++)
		{	
			// Null entries are skipped, and only fully used items count.
			if(interactionsInvolved[i] && interactionsInvolved[i].ItemFullyInUse)
            {
				numInteractionsInUse++;		
                // Returns as soon as enough are found; an empty list with 0 required returns
                // false.
                if(numInteractionsInUse >= minNumberInteractions)
                    return true;
            }
		}

        return false;
    }
	
    public bool AmILeadUser(EntityBase user)
	{
		int leadUser = GetLeadUsersInteractionIndex();
		
		if(leadUser!=-1)
		{
			// False when no lead exists or the lead slot is held by someone else.
			return interactionsInvolved[leadUser].InUseBy(user);
		}
			
		return false;
	}

    /// <summary>
    /// Called in the editor mode when values change, or the asset is reimported.
    /// </summary>
    void OnValidate()
    {
        // Autofill only when the list exists and is empty, so a hand-set list is never
        // overwritten.
        if (parentDragItem && interactionsInvolved != null && interactionsInvolved.Count == 0)
        {
            var interactionsFound = parentDragItem.GetComponentsInChildren<CharacterItemInteractionBase>();

            if (interactionsFound != null)
            {
                for (int i = 0; i < interactionsFound.Length; i++)
                {
                    if (interactionsFound[i])
                    {
                        interactionsInvolved.Add(interactionsFound[i]);
                    }
                }
            }
        }
    }

    public CharacterItemInteractionDragPoint owner { get; set; }
}
}
