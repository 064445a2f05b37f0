/*
 * Emits particles from random MeshRenderers in a list, in one of two modes chosen by test. Normal
 * mode switches the shape module of this system, or of ps_Child, to MeshRenderer. Each frame with
 * probability emitChance, it points that shape at a random renderer and emits emitAmount
 * particles. Test mode instead runs a coroutine that moves the emitter from a start point toward
 * one of the six renderers nearest to it over lerpDuration with emission on; Update does the
 * movement.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ParticleSetRandomSpawnerMesh : MonoBehaviour
{
	ParticleSystem ps;
	ParticleSystem.MainModule mainModule;
	public MeshRenderer[] meshRenderers;
	ParticleSystem.ShapeModule shape;
	ParticleSystem.Particle[] particles;

	ParticleSystem.EmissionModule emis;

	public ParticleSystem ps_Child;
	ParticleSystem.ShapeModule shape_Child;

	public bool test;

	[Range(0f, 1f)]
	public float emitChance = 1f;
	public int emitAmount = 1;
	
	public float delayTime = 1f;
	public float lerpDuration = 1f;

	float timeElapsed;

	Vector3 startPos;
	Vector3 endPos;

	bool startMoving;

	public Transform staticPos;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
		
		// Shapes are only configured in normal mode; test mode moves the emitter instead.
		if (ps_Child && !test)
		{
			shape_Child = ps_Child.shape;
			shape_Child.shapeType = ParticleSystemShapeType.MeshRenderer;
		}

		mainModule = ps.main;
		emis = ps.emission;

		if (!test)
		{
			shape = ps.shape;
			shape.shapeType = ParticleSystemShapeType.MeshRenderer;
		}

		if (test)
		{
			StartCoroutine(RandomPosOverTime());
		}
	}

	IEnumerator RandomPosOverTime()
	{
		while (test)
		{
			if (Random.Range(0f, 1f) < emitChance)
			{
				if (staticPos)
				{
					startPos = staticPos.position;
				}
				else
				{
					startPos = meshRenderers[Random.Range(0, meshRenderers.Length)].transform.position;
				}

				transform.position = startPos;

				// The sorted result replaces the field, so later random picks also use this
				// distance order.
				meshRenderers = meshRenderers.OrderBy(x => Vector3.Distance(x.transform.position, transform.position))
					.ToArray();
				// Random.Range with ints excludes the maximum, so this picks index 0 to 5 and
				// needs at least six renderers; index 0 is usually the start renderer itself.
				endPos = meshRenderers[Random.Range(0, 6)].transform.position;

				// The wait is 0.05 to 0.2 times delayTime.
				yield return new WaitForSeconds(Random.Range(0.05f, 0.2f) * delayTime);

				// The timer is reset before startMoving is raised, so Update's lerp begins at
				// startPos.
				timeElapsed = 0f;
				emis.enabled = true;
				startMoving = true;

				yield return new WaitForSeconds(lerpDuration);

				// Update stops before t reaches 1, so the final position is set here.
				transform.position = endPos;
			}

			// The 0.5 s pause also runs on rounds that skip emission, before emission and movement
			// are switched off.
			yield return new WaitForSeconds(0.5f);

			emis.enabled = false;
			startMoving = false;
		}
	}


	void Update()
	{
		if (startMoving)
		{
			if (timeElapsed < lerpDuration)
			{
				// Example: with lerpDuration 1, after 0.25 s the emitter is a quarter of the way.
				transform.position = Vector3.Lerp(startPos, endPos, timeElapsed / lerpDuration);
				timeElapsed += Time.deltaTime;
			}
		}

		if (!test)
		{
			if (Random.Range(0f, 1f) < emitChance)
			{
				{
					var target = meshRenderers[Random.Range(0, meshRenderers.Length)];
					if (ps_Child)
					{
						// With a child system, this system moves to the target and the child's
						// shape points at it.
						ps.transform.position = target.transform.position;
						shape_Child.meshRenderer = target;
					}
					else
					{
						shape.meshRenderer = target;
					}
				}

				ps.Emit(emitAmount);
			}
		}
	}

	/// <summary>
	/// Returns {closest, secondClosest}; secondClosest is the entry that was closest just before
	/// the final closest was found in array order, or null if the first entry stayed closest.
	/// </summary>
	Transform[] FindSecondClosestTransform(MeshRenderer[] positions)
	{
		Transform closest = null;
		Transform secondClosest = null;
		var minDist = Mathf.Infinity;
		var currentPos = transform.position;

		foreach (var t in positions)
		{
			var dist = Vector3.Distance(t.transform.position, currentPos);

			if (dist < minDist)
			{
				secondClosest = closest;
				closest = t.transform;
				minDist = dist;
			}
		}

		return new[] {closest, secondClosest};
	}
}
