/*
 * Once the owner's components are initialised, finds the first Animator under the owner and adds
 * an EventSender to that Animator's GameObject if it has none.
 */
using UnityEngine;

namespace brivatia
{			
	public class EntityComponentAnimatorEventSender : EntityComponent
	{		
		Animator _animator;

		EventSender _eventSender;

		override public void OnOwnerComponentsInitialised()
		{
			base.OnOwnerComponentsInitialised();

			_animator = owner.GetComponentInChildren<Animator>();

			if(_animator)
			{
				_eventSender = _animator.gameObject.GetComponent<EventSender>();

				if(_eventSender == null)
					_animator.gameObject.AddComponent<EventSender>();
			}
		}
	}
}
