/*
 * Base class for parts of an entity. An owner hands itself in through OnOwnerInitialised, and the
 * virtual per-frame and event hooks do nothing here, so a subclass overrides only the ones it
 * needs. In the editor, OnValidate gives an unnamed object a name built from its type and then
 * runs DoValidate.
 */
using UnityEngine;


namespace brivatia {

	[AddComponentMenu("brivatia/Entity/EntityComponent")]
	public class EntityComponent : MonoBehaviour {

		/// <summary>
		/// Null until OnOwnerInitialised runs; OwnerPositionTracker reads it without a check, so it
		/// cannot be used before then.
		/// </summary>
		protected  EntityBase	owner;

		void OnValidate()
		{
      // early out in play mode
			if (!UnityUtils.CanValidateObjectNow(gameObject)) return;

			// automatically set the gameobjects name to sensible value
			if(string.IsNullOrEmpty(name) || name == "GameObject" ) {
				// Turns a type such as brivatia.EntityComponentFoo into the name EC_Foo.
				string newName = string.Format("{0}", GetType().ToString().Replace("brivatia.EntityComponent", "EC_"));
				name = newName;
			}

			// Runs after any automatic rename, so subclass validation sees the final name.
			DoValidate();
		}

		protected virtual void DoValidate()
		{
		}

		public EntityBase	GetOwner(){ return owner ;}

		public virtual void OnOwnerInitialised( EntityBase _owner ){ 
			owner = _owner;
		}
		public virtual void OnOwnerComponentsInitialised()
		{
		}
		public virtual void OnOwnerDestroyed() { }
		public Transform OwnerPositionTracker { get { return owner.PositionTracker; } }
		public virtual void OnReset() { }
		public virtual void OnUpdate( float elapsed ) { }
		
		public virtual bool EnableOnFixedUpate { get { return false; } }
		public virtual void OnFixedUpdate( float elapsed ) {  }
		public virtual void OnCharacterControllerColliderHit( ControllerColliderHit hit ){}
		public virtual void OnPreLateUpdate( float elapsed ) { }
		public virtual void OnLateUpdate( float  elapsed ) { }
		public virtual void OnCameraPreRender() { }
		public virtual void OnDebugUpdate( float elapsed ) { }
		public virtual void OnOwnerTeleported(bool isNavLinkTeleport = false) { }
		public virtual void DoEditorOnlyDebugRender() { }
		/// <summary>
		/// The default reports no debug text and returns false.
		/// </summary>
		public virtual bool GetDebug(out string text)
		{
			text = "";
			return false;
		}
		/// <summary>
		/// A missing owner gives false before the player comparison is made.
		/// </summary>
		public bool		WeAreTheActivePlayer { get { return owner && AppManagerSomerville.Helper_PlayerEntity == owner; } }


	};
};
