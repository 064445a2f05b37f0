using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Keeps the list of every registered object of type T, for the one manager of that type to run
	/// queries over. The objects step themselves (see RegisteredObject); the manager's own OnUpdate is
	/// for work over the whole list and runs from its Unity Update (a caller may also drive it, as
	/// WorldManager does for the POI manager).
	///
	/// The list is kept per T rather than per manager, so objects registered while no manager exists,
	/// or before a replacement manager wakes, are still listed. A manager that wakes is handed every
	/// object already listed through OnAdd.
	/// </summary>
	public abstract class RegisteredObjectManagerSingleton<T> : MonoBehaviour where T : RegisteredObject
	{
		/// <summary>
		/// The manager of this type that woke last; one it replaced stays idle until destroyed.
		/// </summary>
		protected static RegisteredObjectManagerSingleton<T> instance;

		public static RegisteredObjectManagerSingleton<T> Instance
		{
			get { return instance; }
		}

		static readonly List<T> activeItems = new List<T>();

		/// <summary>
		/// Registered objects in the order they joined. A destroyed object whose subclass hid the
		/// unregister messages can stay in the list, so callers test each item before use.
		/// </summary>
		public List<T> ActiveItems
		{
			get { return activeItems; }
		}

		/// <summary>
		/// Adds or removes the item, whether or not a manager exists yet (a manager that wakes later
		/// gets OnAdd for it then). Adding a listed item or removing an unlisted one changes nothing.
		/// Always succeeds.
		/// </summary>
		public static bool Register(T item, bool register)
		{
			if (register)
			{
				if (!activeItems.Contains(item))
				{
					activeItems.Add(item);
					if (instance)
					{
						instance.OnAdd(item);
					}
				}
			}
			else
			{
				if (activeItems.Remove(item) && instance)
				{
					instance.OnRemove(item);
				}
			}

			return true;
		}

		/// <summary>
		/// The manager that wakes last serves: a new game's managers may wake before the last game's
		/// are gone (a destroy lands at the end of the frame), so the new one does not wait for them.
		/// </summary>
		void Awake()
		{
			instance = this;
			for (int i = 0; i < activeItems.Count; i++)
			{
				OnAdd(activeItems[i]);
			}
		}

		void Start()
		{
			if (instance == this)
			{
				OnStart();
			}
		}

		void Update()
		{
			if (instance == this)
			{
				OnUpdate(Time.deltaTime);
			}
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		public virtual void OnStart()
		{
		}

		/// <summary>
		/// Called once a frame with the scaled frame time, so it is 0 while the game is paused.
		/// </summary>
		public virtual void OnUpdate(float elapsed)
		{
		}

		/// <summary>
		/// Called when an item joins the list, or for each listed item when the manager wakes.
		/// </summary>
		public virtual void OnAdd(T item)
		{
		}

		public virtual void OnRemove(T item)
		{
		}
	}
}
