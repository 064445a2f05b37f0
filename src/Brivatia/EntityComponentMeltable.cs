/*
 * Melts an animated entity's mesh while blue light reaches its colliders, and eases it back once
 * the light leaves. OnOwnerInitialised saves the renderer's original materials. SetMaterial builds
 * one melt material for every slot, and it has to run before the first lit update. OnUpdate swaps
 * that material in, lerps it between the sediment and dissolved looks over meltTime, and puts the
 * saved materials back on reset.
 */
using UnityEngine;

namespace brivatia
{

public class EntityComponentMeltable : EntityComponent
{
	public Material sedimentMat;
	public Material dissolvedMat;
	public float meltTime = 0.7f;
	private bool melting;
	private bool melted;
	private float timer;
	Collider[] col;
	Material currentMat;
	Material[] defaultMats;
	Material[] meltMats;
	int length;
	SkinnedMeshRenderer meshRenderer;

	public override void OnOwnerInitialised(EntityBase _owner)
	{
		base.OnOwnerInitialised(_owner);
		meshRenderer = (owner as EntityAnimated).SpawnedAnimatorInstance.GetComponentInChildren<SkinnedMeshRenderer>();
		col = owner.GetComponentsInChildren<Collider>();
		defaultMats = meshRenderer.sharedMaterials.Clone() as Material[];
		length = defaultMats.Length;
	}

	public void SetMaterial()
	{
		// One instance is copied from sedimentMat and placed in every slot, so a single Lerp on
		// currentMat recolours the whole mesh.
		currentMat = new Material(sedimentMat);
		meltMats = new Material[length];
		for (int i = 0; i < length; i++)
		{
			meltMats[i] = currentMat;
		}
	}

	public override void OnUpdate(float deltaTime)
	{
		// Need a boolean to prevent this from triggering multiple times whilst the melt is in progress.
		bool beingLit = ChargeLightManager.GetLightValue(col).blue > 0f ? true : false;

		// Timer Reset if no longer lit
		if (!beingLit)
		{
			// If the light is lost part-way through a melt, the original materials return at once
			// with no easing back.
			if (melting)
			{
				timer = 0f;
				melting = false;
				meshRenderer.sharedMaterials = defaultMats;
			}

			if (melted)
			{
				// The unmelt runs from the dissolved look back to sediment. The timer was set to
				// zero when the melt finished, so with meltTime 0.7 it takes about 0.7 seconds.
				float lerp = Mathf.Clamp01(timer / meltTime);
				currentMat.Lerp(dissolvedMat, sedimentMat, lerp);
				if (lerp >= 1f)
				{
					meshRenderer.sharedMaterials = defaultMats;
					melted = false;
				}
				timer += deltaTime;
			}			
		}
		else
		{
			if (!melting && !melted)
			{
				timer = 0f;
				meshRenderer.sharedMaterials = meltMats;
				melting = true;
			}

			if (!melted)
			{
				// If lit, start the melting!
				float lerp = Mathf.Clamp01(timer / meltTime);
				currentMat.Lerp(sedimentMat, dissolvedMat, lerp);
				if (lerp >= 1f)
				{
					melted = true;
					melting = false;
					timer = 0f;
					return;
				}
				timer += deltaTime;				
			}
		}
	}
}


} // namespace brivatia
