/*
 * Stores interaction locations around a dragged item, indexed by side. GetInteractionLocation
 * returns one of them, CalcClientLocation turns its offset and yaw into a world pose, and the
 * editor gizmo draws an arrow for each valid location.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

/*
 *	Drag style support functionality
 */
namespace brivatia
{

/// <summary>
/// Contains the data for the drag style interactions
/// </summary>
public class InteractionDataDragStyle : InteractionData
{
	[System.Serializable]
	public class InteractionLocation 
	{							
		public bool valid  = false;
		public Vector3 offset = Vector3.zero;			
		public float yaw = 0;
		public bool allow180;								
		
		/// <summary>
		/// The offset is rotated into the parent's frame before the centre is added: a parent yaw
		/// of 90 and an offset of (0,0,1) give the centre plus (1,0,0), with the facing set to the
		/// parent rotation followed by yaw about up.
		/// </summary>
		public void CalcClientLocation(Vector3 parentCentre, Quaternion parentRotation, out Vector3 position, out Quaternion rotation)
		{				
			// offset calculation				
			position = parentRotation * offset + parentCentre;	
			rotation = parentRotation * Quaternion.AngleAxis(yaw, Vector3.up);
		}
	};
	
	[Header("Here you can specify interaction locations for NESW")]
	public List<InteractionLocation> locations;

    public InteractionLocation GetInteractionLocation(int side)
    {
        // A null list, or an index below 0 or at or past Count, returns null, so callers must
        // check the result.
        if (locations != null && (side >= 0 && side < locations.Count))
        {
            return locations[side];
        }
        return null;
    }
	
    public void OnStart( CharacterItemInteractionDragAround owner )
	{

	}

    void OnDrawGizmosSelected()
    {
		if(locations == null)
		{
			return;
		}

		for (var x = 0; x < locations.Count; x++)								
		{						
			var interactionLocation_ = locations[ x ];											
			
			if( interactionLocation_ == null )
			{
				continue;
			}
			
			if( interactionLocation_.valid )
			{
				// offset calculation				
				Vector3 offsetWorld = transform.rotation * interactionLocation_.offset + transform.position;													
				Vector3 dirWorld = transform.rotation 
								 * Quaternion.AngleAxis( interactionLocation_.yaw, Vector3.up ) 
								 * Vector3.forward;
								
				DebugManager.DrawArrow( offsetWorld, dirWorld + offsetWorld, Color.green );
			}
		}
    }
}

}
