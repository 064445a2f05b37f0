/*
 * Each frame, moves the assigned CharacterController along this object's forward at speed units
 * per second, and does nothing when none is assigned.
 */
namespace brivatia
{
	using UnityEngine;

	public class TestCharacterController : MonoBehaviour
	{
		public CharacterController controller;
		
		[Range(0.0f, 4.0f)]
		public float speed = 1.0f;

		private void Update()
		{
			float deltaTime = Time.deltaTime;

			if (controller)
			{
				controller.Move(transform.forward * speed * deltaTime);
			}
		}

	}
}
