/*
 * Base asset for a single step of gameplay logic, polled through DoneExecuting until it reports
 * that it has finished. A command can refer to objects in other scenes through GuidReference
 * entries. ValidateCrossSceneObjects rebuilds m_CrossSceneObjects from those entries, index for
 * index, and sets _LogicCommandReady once every GUID resolves during play. Subclasses opt into
 * cross-scene data by overriding CSRDataStyle and its accessors; EnsureRuntimeDataIsValid then
 * fills null fields from the resolved objects. The check and list-naming helpers support
 * validation and debug text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using brivatia;
namespace brivatia
{
	public class LogicCommand : ScriptableObject
	{
		/// <summary>
		/// Given a new value in the constructor, so every instance created gets a fresh one.
		/// </summary>
		public System.Guid GUID { get; set; }
		public bool _LogicCommandReady { get; set; }
		
		public LogicCommand()
		{
			this.GUID = System.Guid.NewGuid();
		}

		[HideInInspector]
		public List<GameObject> m_CrossSceneObjects = new List<GameObject>();
		[HideInInspector]
		public List<GuidReference> m_CrossSceneObjectGUIDs = new List<GuidReference>();

		public enum eCSRDataStyle { None, ObjectArray, SingleComponent };
		protected virtual eCSRDataStyle CSRDataStyle { get { return eCSRDataStyle.None; } }
		protected virtual UnityEngine.Object[] CSRDataArray { get { return null; } }
		protected virtual Component GetCSRDataComponent() { return null; }
		protected virtual void SetCSRDataComponent(Component component) { }
		public bool IsCSRCapable { get { return CSRDataStyle != eCSRDataStyle.None; } }

		/// <summary>
		/// References are resolved first so that the fill from cross-scene objects that follows can
		/// use them.
		/// </summary>
		public virtual void OnEnable()
		{
			this.ValidateCrossSceneObjects();
			this.EnsureRuntimeDataIsValid();
		}
		/// <summary>
		/// The base command finishes immediately. It refreshes cross-scene objects on every poll,
		/// so a scene that loads later is picked up.
		/// </summary>
		public virtual bool DoneExecuting()
		{
			this.ValidateCrossSceneObjects();
			return true;
		}
		public virtual void EndState()
		{
		}
		public virtual void Reset()
		{
		}

		public enum eResult { NullObject, ValidLocalSceneObject, ValidCSRObject, InvalidCSRObject }

		/// <summary>
		/// An object counts as local only when it is a GameObject in the owner's scene. A Component
		/// never matches, because the cast to GameObject yields null for it. Anything else is
		/// treated as cross-scene and is valid only if a GUID reference exists at the same
		/// arrayIndex.
		/// </summary>
		public LogicCommand.eResult CheckRuntimeDataItemIsCorrect(LinearGameplayLogicBase owner, UnityEngine.Object runtimeItem, int arrayIndex = 0)
		{
			if (runtimeItem == null)
			{
				return eResult.NullObject;
			}

			bool isCSRPersistentData = false;
			GameObject gameObject = runtimeItem as GameObject;
			if (gameObject && owner)
			{
				if (gameObject.scene == owner.gameObject.scene)
				{
					return eResult.ValidLocalSceneObject;
				}
			}

			if (!isCSRPersistentData)
			{
				if ((m_CrossSceneObjectGUIDs.Count <= arrayIndex) || m_CrossSceneObjectGUIDs[arrayIndex] == null)
				{
					return eResult.InvalidCSRObject;
				}
			}
			return eResult.ValidCSRObject;
		}

		/// <summary>
		/// A null array passes. Example: three entries, one null and one cross-scene object with no
		/// GUID at its index, give totalCSRFound 1 and a result of false.
		/// </summary>
		public bool CheckRuntimeDataArrayIsCorrect(LinearGameplayLogicBase owner, UnityEngine.Object[] runtimeArray, out int totalCSRFound)
		{
			if (runtimeArray == null)
			{
				totalCSRFound = 0;
				return true;
			}
			totalCSRFound = 0;
			int nullCount = 0;
			int invalidCSRObjects = 0;
			for (int i = 0; i < runtimeArray.Length; i++)
			{
				switch(CheckRuntimeDataItemIsCorrect(owner, runtimeArray[i], i))
				{
					case eResult.NullObject: { nullCount++; break; }
					case eResult.ValidCSRObject: { totalCSRFound++; break; }
					case eResult.InvalidCSRObject: { totalCSRFound++; invalidCSRObjects++; break; }
				}
			}

			if (invalidCSRObjects > 0 || nullCount > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Prefers the resolved object list, falling back to the GUID reference's gameObject when
		/// that slot is empty or missing.
		/// </summary>
		private GameObject TryGetCSRAtIndex(int index)
		{
			if (m_CrossSceneObjects.Count > index && m_CrossSceneObjects[index])
			{
				return m_CrossSceneObjects[index];
			}
			else if (m_CrossSceneObjectGUIDs.Count > index && m_CrossSceneObjectGUIDs[index] != null)
			{
				return m_CrossSceneObjectGUIDs[index].gameObject;
			}
			return null;
		}

		/// <summary>
		/// Only index 0 is consulted, and a field that is already set is left alone. Returns true
		/// only when a null field was filled.
		/// </summary>
		public bool IfNullUpdateFromCrossSceneComponent<T>(ref T ourData) where T : UnityEngine.Component
		{
			bool result = false;
			if (ourData == null)
			{
				GameObject gameObject = this.TryGetCSRAtIndex(0);
				if (gameObject)
				{
					ourData = gameObject.GetComponent<T>();
					if (ourData != null)
					{
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fills each null slot from the cross-scene object at the same index, writing into the
		/// caller's array in place.
		/// </summary>
		public bool IfNullUpdateFromCrossSceneComponent(UnityEngine.Object[] targets)
		{
			bool result = false;
			for (int i = 0; i < targets.Length; i++)
			{
				if (targets[i] == null)
				{
					targets[i] = this.TryGetCSRAtIndex(i);
					if (targets[i] != null)
					{
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only in the object-array case when a slot was filled. The single-component
		/// path writes back through SetCSRDataComponent but still returns false.
		/// </summary>
		protected bool EnsureRuntimeDataIsValid()
		{
			if (this.CSRDataStyle == eCSRDataStyle.ObjectArray)
			{
				var csrArray = this.CSRDataArray;
				if (csrArray != null)
				{
					return this.IfNullUpdateFromCrossSceneComponent(csrArray);
				}
			}
			if (this.CSRDataStyle == eCSRDataStyle.SingleComponent)
			{
				var component = this.GetCSRDataComponent();
				if (this.IfNullUpdateFromCrossSceneComponent(ref component))
				{
					this.SetCSRDataComponent(component);
				}
			}
			return false;
		}

		public enum eErrorReport { None, AllDataLocalButHasCSRData, ContainsNullItems, MissingCSRData, ObjectListIsEmpty }

		/// <summary>
		/// Example with finalSeparator " and ": [A, B, C] gives "A, B and C", each name
		/// colour-tagged for rich text, and null items appear as "null". A null or empty list gives
		/// a red [EMPTY] marker.
		/// </summary>
		public string ListObjectNames(UnityEngine.Object[] list, string finalSeparator)
		{
			string str = "";
			if (list == null)
			{
				return "<color=red>[EMPTY]</color>";
			}

			int listLength = list.Length;
			if(listLength == 0)
			{
				return "<color=red>[EMPTY]</color>";
			}
			for (int i = 0; i < listLength; i++)
			{
				string itemName = list[i] ? list[i].name : "null";
				str += $"<color=yellow>{itemName}</color>";
				if (listLength > 1)
				{
					if (i == listLength-2)
					{
						str += finalSeparator;
					}
					else if (i < (listLength-2))
					{
						str += ", ";
					}
				}
			}
			return str;
		}
		/// <summary>
		/// The type name with the LogicCommand_ prefix removed, so LogicCommand_AIControlBox
		/// becomes AIControlBox.
		/// </summary>
		public string MyDebugName => this.GetType().Name.Replace("LogicCommand_", "");

		string GetMyDebugId() { return $"{LinearGameplayLogic.DebugCurrentActive()}:{MyDebugName}"; }

		public virtual string DebugTextInfo()
		{
			return $"<color=yellow>{MyDebugName}</color>";
		}

		int reportCounter = 0;
		/// <summary>
		/// Number of failed resolution passes, counted only while streaming is idle, before the
		/// stall error is logged once.
		/// </summary>
		const int showDebugAfterRetries = 1000;
		bool reportShown = false;
		void ValidateCrossSceneObjects()
		{
			// During play, nothing is resolved until the game is ready, so the list keeps its
			// previous contents.
			if(Application.isPlaying && !AppManagerSomerville.IsGameReady)
			{
				return;
			}
			bool hasUnresolvedReference = false;
			// Rebuilt on each call so both lists stay index-aligned. An empty or zero GUID slot
			// becomes a null entry without counting as unresolved.
			m_CrossSceneObjects.Clear();
			for (int i = 0; i < m_CrossSceneObjectGUIDs.Count; i++)
			{
				bool isGUIDReference = m_CrossSceneObjectGUIDs[i] != null && m_CrossSceneObjectGUIDs[i].GetGUID != System.Guid.Empty;
				GameObject gameObject = null;
				if (isGUIDReference)
				{
					gameObject = m_CrossSceneObjectGUIDs[i].gameObject;
					if (gameObject == null)
					{
						hasUnresolvedReference = true;
					}
				}
				m_CrossSceneObjects.Add(gameObject);
			}

			// Debug event to warn people when attention is required debugging - issue occurs when commands linked to another scene that does not exist or is not loaded in the level context the commands are being run
			if (Application.isPlaying)
			{
				if (hasUnresolvedReference)
				{
					bool shouldAlert = true;
					if(AppManagerSomerville.singleton.streamManager.IsBusy())
					{
						shouldAlert = false;
					}
					if (shouldAlert && !reportShown)
					{
						reportCounter++;
						if (reportCounter >= showDebugAfterRetries)
						{
							reportShown = true;
							Debug.LogError($"LogicCommand {GetMyDebugId()} has been waiting x{reportCounter} frames for objects and has probably stalled game logic now ... ");
						}
					}
				}
				else
				{
					// Set only when every GUID resolves; this method never clears it.
					_LogicCommandReady = true;
				}
			}
		}

		/// <summary>
		/// Matches by resolved GameObject, so two references to the same object count as equal.
		/// </summary>
		private bool ContainsReference(GuidReference guidRef)
		{
			for (int i = 0; i < m_CrossSceneObjectGUIDs.Count; i++)
			{
				if (m_CrossSceneObjectGUIDs[i] != null && m_CrossSceneObjectGUIDs[i].gameObject && (m_CrossSceneObjectGUIDs[i].gameObject).Equals(guidRef.gameObject))
				{
					return true;
				}
			}
			return false;
		}
	}
}
