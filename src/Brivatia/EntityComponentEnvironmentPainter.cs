/*
 * Paints footstep marks into per-character mask textures that the character's materials sample.
 * Awake copies the three materials and creates the render textures, clearing both masks to black.
 * It must therefore run before OnOwnerInitialised binds mask 0 as _MaskTexture and mask 1 as
 * _MudMaskTexture on each skinned renderer. Each footstep on a paintable surface material draws
 * into mask 0 with that material's main colour. It also draws into mask 1 with a mud colour when
 * the ground's tag matches a connected mud material. OnOwnerDestroyed unsubscribes the handler and
 * releases the textures.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;


namespace brivatia
{
	public class EntityComponentEnvironmentPainter : EntityComponent
	{
		public enum EffectSet
		{
			Human,
			Dog
		}

		[Header("Effect Selection")]
		public EffectSet effectSet;

		EntityComponentFootstepDetector m_entityComponentFootstepDetector;
		EntityComponentHandDetector m_entityComponentHandDetector;

		EntityComponentMasterPlayerController m_masterPlayerController;

		/// <summary>
		/// Every render texture created here is 1024 × 1024 with no depth buffer.
		/// </summary>
		const int TEXTURE_SIZE = 1024;
		public float extendsIslandOffset = 1;

		private RenderTexture extendIslandsRenderTexture;
		private RenderTexture uvIslandsRenderTexture;
		/// <summary>
		/// Must hold at least two entries: index 0 is the general mask and index 1 is the mud
		/// colour mask.
		/// </summary>
		public RenderTexture[] maskRenderTextures;
		private RenderTexture supportTexture;

		public SkinnedMeshRenderer[] meshRenderers;

		public Material paintMaterialMask;
		public Material paintMaterialMudColor;
		public Material extendMaterial;

		private int maskTextureID = Shader.PropertyToID("_MaskTexture");
		private int _MudMaskTexture = Shader.PropertyToID("_MudMaskTexture");
		private int prepareUVID = Shader.PropertyToID("_PrepareUV");
		private int positionID = Shader.PropertyToID("_PainterPosition");
		private int hardnessID = Shader.PropertyToID("_Hardness");
		private int strengthID = Shader.PropertyToID("_Strength");
		private int radiusID = Shader.PropertyToID("_Radius");
		private int colorID = Shader.PropertyToID("_PainterColor");
		private int textureID = Shader.PropertyToID("_MainTex");
		private int uvOffsetID = Shader.PropertyToID("_OffsetUV");
		private int uvIslandsID = Shader.PropertyToID("_UVIslands");

		public float legPaintRadius = 0.4f;
		public float handPaintRadius = 0.4f;

		private void Awake()
		{
			// Copies are made so the per-call SetFloat and SetTexture changes stay on this entity
			// and do not alter the shared material assets.
			paintMaterialMask = new Material(paintMaterialMask);
			paintMaterialMudColor = new Material(paintMaterialMudColor);
			extendMaterial = new Material(extendMaterial);

			maskRenderTextures[0] = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 0);
			maskRenderTextures[0].filterMode = FilterMode.Bilinear;
			maskRenderTextures[1] = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 0);
			maskRenderTextures[1].filterMode = FilterMode.Bilinear;

			// Each mask is cleared to black once so painting starts from an empty mask; the active
			// target is reset to null afterwards.
			RenderTexture.active = maskRenderTextures[0];
			GL.Clear(true, true, Color.black);
			RenderTexture.active = null;
			RenderTexture.active = maskRenderTextures[1];
			GL.Clear(true, true, Color.black);
			RenderTexture.active = null;


			extendIslandsRenderTexture = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 0);
			extendIslandsRenderTexture.filterMode = FilterMode.Bilinear;
			uvIslandsRenderTexture = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 0);
			uvIslandsRenderTexture.filterMode = FilterMode.Bilinear;
			supportTexture = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, 0);
			supportTexture.filterMode = FilterMode.Bilinear;
		}

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			if (_owner is EntityAnimated)
			{
				meshRenderers = (_owner as EntityAnimated).SpawnedAnimatorInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
			}

			for (int i = 0; i < meshRenderers.Length; i++)
			{
				meshRenderers[i].material.SetTexture(maskTextureID, maskRenderTextures[0]);
				meshRenderers[i].material.SetTexture(_MudMaskTexture, maskRenderTextures[1]);
			}

			m_entityComponentFootstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
			// Only the Human effect set looks up a hand detector; for Dog it stays null.
			if (effectSet == EffectSet.Human)
			{
				m_entityComponentHandDetector = _owner.GetEntityComponent<EntityComponentHandDetector>();
			}

			if (m_entityComponentFootstepDetector)
			{
				m_entityComponentFootstepDetector.footstepDetectedEvent += OnFootstepDetectedEvent;
			}

			m_masterPlayerController = _owner.GetEntityComponent<EntityComponentMasterPlayerController>();
		}

		public override void OnOwnerDestroyed()
		{
			if (m_entityComponentFootstepDetector)
			{
				m_entityComponentFootstepDetector.footstepDetectedEvent -= OnFootstepDetectedEvent;
			}

			// Each texture is released and destroyed, then nulled so nothing refers to it after
			// the owner is gone.
			for (int i = 0; i < maskRenderTextures.Length; i++)
			{
				maskRenderTextures[i].Release();
				Destroy(maskRenderTextures[i]);
				maskRenderTextures[i] = null;
			}

			uvIslandsRenderTexture.Release();
			Destroy(uvIslandsRenderTexture);
			uvIslandsRenderTexture = null;

			extendIslandsRenderTexture.Release();
			Destroy(extendIslandsRenderTexture);
			extendIslandsRenderTexture = null;

			supportTexture.Release();
			Destroy(supportTexture);
			supportTexture = null;

			base.OnOwnerDestroyed();
		}

		void OnFootstepDetectedEvent(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
		{
			SurfaceMaterialAsset materialAsset = footInfo.surfaceMaterial;
			if (materialAsset && materialAsset.canPaintCharacter)
			{
				// Paints through the first skinned renderer only, with hardness 0.1, strength 0.5
				// and radius legPaintRadius.
				paint(meshRenderers[0], paintMaterialMask, 0, footInfo.impactPosition, legPaintRadius, 0.1f, 0.5f, materialAsset.mainMaskColor);

				if (materialAsset.mudMaterialsConnected.Length > 0)
				{
					for (int i = 0; i < materialAsset.mudMaterialsConnected.Length; i++)
					{
						// mudMaterialsConnected and mudColorsToPaint are parallel arrays. The
						// colour at the matching index is painted into mask 1 at full hardness and
						// strength.
						if (footInfo.groundCollider.GetComponent<SurfaceMaterialTag>().materialRead == materialAsset.mudMaterialsConnected[i])
						{
							paint(meshRenderers[0], paintMaterialMudColor, 1, footInfo.impactPosition, legPaintRadius, 1, 1, materialAsset.mudColorsToPaint[i]);
						}

					}
				}
			}
		}

		public void paint(SkinnedMeshRenderer meshRenderer, Material paintMat, int currentRenderTex, Vector3 pos, float radius, float hardness, float strength, Color color)
		{
			// A new command buffer is built on each call, executed at once, then cleared.
			CommandBuffer commandBuffer = new CommandBuffer() { name = "CommmandBuffer - " + gameObject.name };

			paintMat.SetFloat(prepareUVID, 0);
			paintMat.SetVector(positionID, pos);
			paintMat.SetFloat(hardnessID, hardness);
			paintMat.SetFloat(strengthID, strength);
			paintMat.SetFloat(radiusID, radius);
			paintMat.SetTexture(textureID, supportTexture);
			extendMaterial.SetFloat(uvOffsetID, extendsIslandOffset);
			extendMaterial.SetTexture(uvIslandsID, uvIslandsRenderTexture);
			paintMat.SetColor(colorID, color);


			// The current mask is first copied into supportTexture, which the paint material
			// receives as _MainTex before the mesh is drawn.
			commandBuffer.SetRenderTarget(supportTexture);
			commandBuffer.Blit(maskRenderTextures[currentRenderTex], supportTexture);

			commandBuffer.SetRenderTarget(extendIslandsRenderTexture);
			commandBuffer.SetRenderTarget(maskRenderTextures[currentRenderTex]);
			// Draws the character mesh with the paint material's first pass into the current mask.
			commandBuffer.DrawRenderer(meshRenderer, paintMat, 0);
			commandBuffer.SetRenderTarget(supportTexture);
			commandBuffer.Blit(maskRenderTextures[currentRenderTex], supportTexture);

			// The updated mask is passed through extendMaterial into extendIslandsRenderTexture,
			// with extendsIslandOffset set as _OffsetUV.
			commandBuffer.Blit(maskRenderTextures[currentRenderTex], extendIslandsRenderTexture, extendMaterial);
			Graphics.ExecuteCommandBuffer(commandBuffer);
			commandBuffer.Clear();
		}

		void Update()
		{

		}

	}
}
