/*
 * Each frame, once the game and main player are ready, counts how many members of a group are
 * inside or outside triggerZone and switches two object lists on the result. Members are the
 * player if included, the members of a HiveMindGroupMonitor resolved from group, and any extra
 * objects, all addressed by one flat index through TryGetMember. The counts are compared under the
 * chosen test, and every frame the result either sets activateObjects active and disableObjects
 * inactive, or the reverse.
 */
using UnityEngine;
using System.Collections.Generic;
using BrivaTiaComponentExtensions;
using UnityEngine.Assertions;

namespace brivatia
{
	public class ZoneBasedGroupActivator : MonoBehaviour
	{
		//see if a group of HiveMind components are parrt of a zone
		[Header("Group can be a HiveMindGroupMonitor or an EntityGroupManager")]
		public Object group;
		[Header("Should we include the player as a member of the group?")]
		public bool includePlayerInTheTest = true;
		[Header("Explicity include entity,spawner or simple gameObjects?")]
		public List<Object> optionalGameObjectMembers;
		[Space]
		[Header("Optional zone - no zone means all members are inside")]
		public ZoneBase triggerZone;
		[Space]
		public eTest test = eTest.AllMembersInside;
		[ConditionalHide("test", ConditionalHideAttribute.Comparer.GreaterThan, 2)]
		public int optionalTestValue = -1;
		[Header("And what objects will be affected")]
		public List<GameObject> activateObjects;
		public List<GameObject> disableObjects;


		HiveMindGroupMonitor hiveMindGroup;

		protected void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}
			if (!hiveMindGroup)
			{
				// Resolution is attempted only while the monitor is null, so it is retried each
				// frame until it succeeds.
				hiveMindGroup = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<HiveMindGroupMonitor>(group);
			}


			int groupSize = 0;
			int insideCount = 0;
            int outsideCount = 0;

			Vector3 memberPosition;
			// Members are enumerated by index up to the total member count. A null or unresolved
			// optional member is skipped, so later members are still counted.
			int memberCount = (includePlayerInTheTest ? 1 : 0) + (hiveMindGroup ? hiveMindGroup.CurrentMembers.Count : 0) + (optionalGameObjectMembers != null ? optionalGameObjectMembers.Count : 0);
			for (int index = 0; index < memberCount; index++)
			{
				if (!TryGetMember(index, out memberPosition))
				{
					continue;
				}
				groupSize++;


				if (IsInside(memberPosition))
				{
                    insideCount++;
				}
				else
				{
                    outsideCount++;
                }
			}

			
			bool testPassed = false;
			// An empty group, or the None test, always fails. With the default optionalTestValue
			// of -1, a GreaterOrEqual test passes for any non-empty group, while SpecificNumber
			// and LessOrEqual tests never pass.
			if (groupSize > 0)
			{
				switch (test)
				{
					case eTest.AllMembersInside:
                        testPassed = insideCount == groupSize;
                        break;

					case eTest.AllMembersOutside:
                        testPassed = outsideCount == groupSize;
                        break;

					case eTest.SpecificNumberInside:
						testPassed = insideCount == optionalTestValue;
						break;

					case eTest.GreaterOrEqualInside:
						testPassed = insideCount >= optionalTestValue;
						break;

					case eTest.LessOrEqualInside:
                        testPassed = insideCount <= optionalTestValue;
                        break;

					case eTest.SpecificNumberOutside:
						testPassed = outsideCount == optionalTestValue;
						break;

					case eTest.GreaterOrEqualOutside:
                        testPassed = outsideCount >= optionalTestValue;
                        break;

					case eTest.LessOrEqualOutside:
                        testPassed = outsideCount <= optionalTestValue;
                        break;
                }
			}

			SetItemsWanted(testPassed);
		}


        public enum eTest
        {
			None,
			AllMembersInside,
			AllMembersOutside,
			SpecificNumberInside,
			GreaterOrEqualInside,
			LessOrEqualInside,
			SpecificNumberOutside,
			GreaterOrEqualOutside,
            LessOrEqualOutside,
        }

		/// <summary>
		/// Maps a flat index onto the three member sources in order. With the player included, 2
		/// hive members and 3 extras, index 0 is the player, 1 and 2 are the hive members, and 3
		/// becomes 3-1-2 = 0, the first extra object. Returns false for a null or unresolvable
		/// extra.
		/// </summary>
		private bool TryGetMember(int index, out Vector3 position)
		{
			//1 - are we including the player?
			if (includePlayerInTheTest)
			{ 
				index--;

				if (index == -1)
				{
					position = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
					return true;
				}
			}
			//2 consider HiveMindGroup Members
			if (hiveMindGroup)
			{
				if (hiveMindGroup.CurrentMembers.Count > index)
				{
					position = hiveMindGroup.CurrentMembers[index].OwnerPositionTracker.position;
                    return true;
				}
				index -= hiveMindGroup.CurrentMembers.Count;
			}
			//3 consider GameObjects assigned to group
			if (optionalGameObjectMembers != null)
            {
				if (index < optionalGameObjectMembers.Count)
				{
					if (optionalGameObjectMembers[index])
					{
						Transform transform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(optionalGameObjectMembers[index]);
						if (transform)
						{
							position = transform.position;
							return true;
						}
					}
				}
				index -= optionalGameObjectMembers.Count;
            }



			position = Vector3.zero;
			return false;
		}

		private bool IsInside(Vector3 position)
		{
			// Without a zone, every member counts as inside.
			if (!triggerZone)
			{
				return true;
			}

			return triggerZone.IsInside(position);
		}

		void SetItemsWanted(bool testPassed)
		{
			// Applied every frame in both directions, so the lists follow the test as it changes.
			foreach (GameObject item in activateObjects)
			{
				item.EnsureActive(testPassed);
			}
			foreach (GameObject item in disableObjects)
			{
				item.EnsureActive(!testPassed);
			}
		}
	}
}
