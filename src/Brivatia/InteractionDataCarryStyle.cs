/*
 * Inspector tuning for carried items, with no logic: how far the item moves vertically and
 * separate rates for moving up and down.
 */
using UnityEngine;
using Brivatia;

/*
 *	Contains the support tables for carried items
 */
namespace brivatia
{

public class InteractionDataCarryStyle : InteractionData
{
	[Header("How much the item moves up and down")]
	public float verticalCarryRange = 0.5f;
	
	[Header("How fast we move item up and down")]
	public float verticalCarryRateUp = 0.5f;
	public float verticalCarryRateDown = 1.0f;
}

}
