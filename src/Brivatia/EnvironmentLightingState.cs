/*
 * Captures, copies, blends and applies a lighting snapshot made of an ambient colour, one key
 * light with its HDRP extra data, and a set of skybox material parameters. CreateFrom and
 * SetFromLight read values from scene objects, and Duplicate makes copies whose objects and arrays
 * are separate from the source. Blend writes an interpolation of two states into the receiving
 * instance, and ApplyToLight and SkyBoxState.ApplyToScene push the result back into a Light and
 * into RenderSettings.skybox. Skybox values live in arrays whose slot i matches the name at slot i
 * of the parameter lists held by GlobalEnvironmentalLightingManager.Instance, so those lists must
 * not change between capturing a state and applying it.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using System.Collections.Generic;

namespace brivatia
{
	/// <summary>
	/// Snapshot of scene lighting; CreateFrom fills a fresh instance, and Blend overwrites
	/// ambientLight and updates keyLight and skyboxState in place.
	/// </summary>
	public class EnvironmentLightingState
	{
		/// <summary>
		/// Hard and Soft both count as enabled; only LightShadows.None counts as off.
		/// </summary>
		public static bool AreShadowsEnabled( Light target )
		{
			return target.shadows != LightShadows.None;
		}

		public static void SetShadowsEnabled( Light target, bool enabled )
		{
			// Enabling always selects Hard, so a Soft light that is read with AreShadowsEnabled
			// and written back through this method comes out with Hard shadows.
			target.shadows = enabled ? LightShadows.Hard : LightShadows.None;
		}

		public Color ambientLight = Color.white;
		public LightState keyLight = new LightState();
		/// <summary>
		/// Built with a null material: when a WorldEnvironmentSystem instance exists this gives a
		/// disabled state with default-filled arrays sized from the manager lists; otherwise
		/// enabled stays false and the arrays stay null.
		/// </summary>
		public SkyBoxState skyboxState = new SkyBoxState( null );

		/// <summary>
		/// Creates a duplicate instance of this 'state'
		/// </summary>
		public EnvironmentLightingState Duplicate()
		{
			// ambientLight is a struct and is copied by value, and keyLight and skyboxState are
			// duplicated, so blending into the copy does not touch this instance's light or skybox
			// objects.
			return new EnvironmentLightingState() { ambientLight = this.ambientLight, keyLight = this.keyLight.Duplicate(), skyboxState = this.skyboxState.Duplicate() };
		}

		/// <summary>
		/// Creates an instance of this state using the provided asset as a reference
		/// </summary>
		public static EnvironmentLightingState CreateFrom( EnvironmentalLightingAsset settings )
		{
			EnvironmentLightingState ret = new EnvironmentLightingState();
			// hdrp is dereferenced directly below, so the key light must already carry
			// HDAdditionalLightData; EnvironmentalLightingAsset.Start adds that component to
			// active lights on its object and its children.
			var hdrp = settings.keyLight.GetComponent<HDAdditionalLightData>();
			// Intensity here comes from the Light itself, whereas SetFromLight takes the HDRP
			// component's intensity when one exists; the stored direction is the light's forward
			// vector.
			ret.keyLight = new LightState( settings.keyLight.color, settings.keyLight.transform.forward, settings.keyLight.intensity, settings.keyLight.useColorTemperature, settings.keyLight.colorTemperature, settings.keyLight.shadowStrength, settings.keyLight.shadowBias, settings.keyLight.shadowNormalBias,
				settings.keyLight.shadowNearPlane, AreShadowsEnabled( settings.keyLight ), hdrp.angularDiameter, hdrp.jsSpecularBands, hdrp.jsDiffuseBands, hdrp.jsDiffuseWiden, hdrp.jsSpecLerpToStepped,
				hdrp.jsSpecLobeFocus, hdrp.jsSpecLobeBloom, hdrp.jsSpecMultiplier, hdrp.jsShadowCut, hdrp.jsShadowCutWidth, hdrp.interactsWithSky,
				hdrp.flareSize, hdrp.flareFalloff, hdrp.flareTint, hdrp.surfaceTexture, hdrp.surfaceTint, hdrp.distance, hdrp.affectsVolumetric, hdrp.volumetricShadowDimmer,
				hdrp.volumetricDimmer, hdrp.shadowResolution, hdrp.slopeBias, hdrp.normalBias, hdrp.shadowDimmer, hdrp.shadowTint, hdrp.penumbraTint );

			// A null skybox material gives a disabled SkyBoxState whose arrays keep default
			// values.
			ret.skyboxState = new SkyBoxState( settings.skybox );

			return ret;
		}

		/// <summary>
		/// Blend this data using the two provided 'end points'
		/// </summary>
		/// <param name="anim">0 would result in the first point being copied and 1 would result in the second point being copied</param>
		public void Blend( EnvironmentLightingState start, EnvironmentLightingState end, float anim )
		{
			// Color.Lerp clamps anim to 0..1; for example, black to white at anim 0.25 gives
			// (0.25, 0.25, 0.25, 1).
			ambientLight = Color.Lerp( start.ambientLight, end.ambientLight, anim );
			// keyLight and skyboxState are updated in place rather than replaced, so any other
			// holder of those objects sees the blended values too.
			keyLight.Blend( start.keyLight, end.keyLight, anim );
			skyboxState.Blend( start.skyboxState, end.skyboxState, anim );
		}

		public void ApplyToActiveScene()
		{
		}

		/// <summary>
		/// Holds a Light's built-in settings together with its HDAdditionalLightData settings; the
		/// parameterless constructor keeps the field defaults below, and the constructor,
		/// Duplicate, Blend, ApplyToLight and SetFromLight each handle the full field list.
		/// </summary>
		public class LightState
		{
			//Light
			public Color colour = Color.white;
			/// <summary>
			/// This field and the other private fields can be changed from outside only through the
			/// constructor, Blend or SetFromLight.
			/// </summary>
			private bool useColourTemperature;
			private float colourTemperature = 8000;
			public Vector3 direction = Vector3.down;
			public float intensity = 0.5f;
			public float shadowStrength = 0.5f;
			public float shadowBias = 0.05f;
			public float shadowNormalBias = 0.4f;
			public float shadowNearPlane = 0.2f;
			public bool shadowsEnabled = true;

			//HDRPData
			public float angularDiameter = 0.5f;
			public int jsSpecularBands = 1;
			public int jsDiffuseBands = 0;
			public float jsDiffuseWiden { get; set; } = 1f;
			public float jsSpecLerpToStepped { get; set; } = 1;
			public float jsSpecLobeFocus { get; set; } = 1;
			public float jsSpecLobeBloom { get; set; } = 1;
			public float jsSpecMultiplier { get; set; } = 1;
			public float jsShadowCut { get; set; } = 1f;
			public int jsShadowCutWidth { get; set; } = 28;
			public bool interactsWithSky { get; set; } = true;
			public float flareSize { get; set; } = 2f;
			public float flareFalloff { get; set; } = 4f;
			public Color flareTint { get; set; } = Color.white;
			public Texture2D surfaceTexture { get; set; } = null;
			public Color surfaceTint { get; set; } = Color.white;
			public float distance { get; set; } = 150000000000;
			public bool affectsVolumetric { get; set; } = true;
			public float volumetricShadowDimmer { get; set; } = 1f;
			public float volumetricDimmer { get; set; } = 1f;
			/// <summary>
			/// Held as an object and filled through CopyTo, so each LightState keeps its own
			/// instance instead of sharing one with a Light or with another state.
			/// </summary>
			private IntScalableSettingValue shadowResolution = new IntScalableSettingValue();
			private float slopeBias { get; set; } = 0.5f;
			private float normalBias { get; set; } = 0.75f;
			private float shadowDimmer { get; set; } = 1f;
			private Color shadowTint { get; set; } = Color.black;
			private bool penumbraTint { get; set; }

			public LightState() { }

			/// <summary>
			/// The argument order must match the calls in CreateFrom and Duplicate exactly, because
			/// many neighbouring parameters share a type and a swapped pair would still compile.
			/// </summary>
			public LightState( Color _colour, Vector3 _direction, float _intensity, bool _useColourTemperature, float _colourTemperature, float _shadowStrength, float _shadowBias, float _shadowNormalBias,
				float _shadowNearPlane, bool _shadowsEnabled, float _angularDiameter, int _jsSpecularBands, int _jsDiffuseBands, float _jsDiffuseWiden, float _jsSpecLerpToStepped,
				float _jsSpecLobeFocus, float _jsSpecLobeBloom, float _jsSpecMultiplier, float _jsShadowCut, int _jsShadowCutWidth, bool _interactsWithSky,
				float _flareSize, float _flareFalloff, Color _flareTint, Texture2D _surfaceTexture, Color _surfaceTint, float _distance, bool _affectsVolumetric,
				float _volumetricShadowDimmer, float _volumetricDimmer, IntScalableSettingValue _shadowResolution, float _slopeBias, float _normalBias, float _shadowDimmer,
				Color _shadowTint, bool _penumbraTint
			)
			{
				colour = _colour;
				direction = _direction;
				intensity = _intensity;

				useColourTemperature = _useColourTemperature;
				colourTemperature = _colourTemperature;
				shadowStrength = _shadowStrength;
				shadowBias = _shadowBias;
				shadowNormalBias = _shadowNormalBias;
				shadowNearPlane = _shadowNearPlane;
				shadowsEnabled = _shadowsEnabled;

				angularDiameter = _angularDiameter;
				jsSpecularBands = _jsSpecularBands;
				jsDiffuseBands = _jsDiffuseBands;
				jsDiffuseWiden = _jsDiffuseWiden;
				jsSpecLerpToStepped = _jsSpecLerpToStepped;
				jsSpecLobeFocus = _jsSpecLobeFocus;
				jsSpecLobeBloom = _jsSpecLobeBloom;
				jsSpecMultiplier = _jsSpecMultiplier;
				jsShadowCut = _jsShadowCut;
				jsShadowCutWidth = _jsShadowCutWidth;
				interactsWithSky = _interactsWithSky;
				flareSize = _flareSize;
				flareFalloff = _flareFalloff;
				flareTint = _flareTint;
				surfaceTexture = _surfaceTexture;
				surfaceTint = _surfaceTint;
				distance = _distance;
				affectsVolumetric = _affectsVolumetric;
				volumetricShadowDimmer = _volumetricShadowDimmer;
				volumetricDimmer = _volumetricDimmer;
				// Copies into this state's own object, so later changes to the passed value do not
				// reach this state.
				_shadowResolution.CopyTo( shadowResolution );
				slopeBias = _slopeBias;
				normalBias = _normalBias;
				shadowDimmer = _shadowDimmer;
				shadowTint = _shadowTint;
				penumbraTint = _penumbraTint;
			}

			/// <summary>
			/// Creates a duplicate instance of this 'state'
			/// </summary>
			public LightState Duplicate()
			{
				// surfaceTexture is a reference, so the copy shares the same texture object, while
				// the constructor gives the copy its own shadowResolution.
				return new LightState( colour, direction, intensity, useColourTemperature, colourTemperature, shadowStrength, shadowBias, shadowNormalBias,
				shadowNearPlane, shadowsEnabled, angularDiameter, jsSpecularBands, jsDiffuseBands, jsDiffuseWiden, jsSpecLerpToStepped,
				jsSpecLobeFocus, jsSpecLobeBloom, jsSpecMultiplier, jsShadowCut, jsShadowCutWidth, interactsWithSky,
				flareSize, flareFalloff, flareTint, surfaceTexture, surfaceTint, distance, affectsVolumetric, volumetricShadowDimmer,
				volumetricDimmer, shadowResolution, slopeBias, normalBias, shadowDimmer, shadowTint, penumbraTint );
			}

			/// <summary>
			/// Float fields map anim from the range 0..1 onto a..b through Utils.RangeToRange; the
			/// int overload below uses the integer variant, so band counts and widths move in whole
			/// steps.
			/// </summary>
			private float DoBlend( float anim, float a, float b )
			{
				return Utils.RangeToRange( anim, 0, 1, a, b );
			}

			private int DoBlend( float anim, int a, int b )
			{
				return Utils.RangeToRangeInt( anim, 0, 1, a, b );
			}

			/// <summary>
			/// Booleans cannot be interpolated, so they switch at the midpoint: anim 0.49 keeps a,
			/// and anim 0.5 already gives b.
			/// </summary>
			private bool DoBlend( float anim, bool a, bool b )
			{
				if( anim < 0.5f ) return a;
				return b;
			}

			/// <summary>
			/// Color.Lerp clamps anim, so values outside 0..1 still give one of the two end
			/// colours.
			/// </summary>
			private Color DoBlend( float anim, Color a, Color b )
			{
				return Color.Lerp( a, b, anim );
			}

			/// <summary>
			/// Slerp turns between the two directions instead of cutting straight across, so unit
			/// vectors stay unit length; Vector3.down to Vector3.forward at anim 0.5 gives about
			/// (0, -0.707, 0.707).
			/// </summary>
			private Vector3 DoBlend( float anim, Vector3 a, Vector3 b )
			{
				return Vector3.Slerp( a, b, anim );
			}

			/// <summary>
			/// Textures switch at the same midpoint as booleans, whereas SkyBoxState.Blend switches
			/// textures as soon as anim is above 0.
			/// </summary>
			private Texture2D DoBlend( float anim, Texture2D a, Texture2D b )
			{
				if( anim < 0.5f ) return a;
				return b;
			}

			/// <summary>
			/// Blend this data using the two provided 'end points'
			/// </summary>
			/// <param name="anim">0 would result in the first point being copied and 1 would result in the second point being copied</param>
			public void Blend( LightState start, LightState end, float anim )
			{
				colour = DoBlend( anim, start.colour, end.colour );
				direction = DoBlend( anim, start.direction, end.direction );
				intensity = DoBlend( anim, start.intensity, end.intensity );

				useColourTemperature = DoBlend( anim, start.useColourTemperature, end.useColourTemperature );
				colourTemperature = DoBlend( anim, start.colourTemperature, end.colourTemperature );
				shadowStrength = DoBlend( anim, start.shadowStrength, end.shadowStrength );
				shadowBias = DoBlend( anim, start.shadowBias, end.shadowBias );
				shadowNormalBias = DoBlend( anim, start.shadowNormalBias, end.shadowNormalBias );
				shadowNearPlane = DoBlend( anim, start.shadowNearPlane, end.shadowNearPlane );
				shadowsEnabled = DoBlend( anim, start.shadowsEnabled, end.shadowsEnabled );

				angularDiameter = DoBlend( anim, start.angularDiameter, end.angularDiameter );
				jsSpecularBands = DoBlend( anim, start.jsSpecularBands, end.jsSpecularBands );
				jsDiffuseBands = DoBlend( anim, start.jsDiffuseBands, end.jsDiffuseBands );
				jsDiffuseWiden = DoBlend( anim, start.jsDiffuseWiden, end.jsDiffuseWiden );
				jsSpecLerpToStepped = DoBlend( anim, start.jsSpecLerpToStepped, end.jsSpecLerpToStepped );
				jsSpecLobeFocus = DoBlend( anim, start.jsSpecLobeFocus, end.jsSpecLobeFocus );
				jsSpecLobeBloom = DoBlend( anim, start.jsSpecLobeBloom, end.jsSpecLobeBloom );
				jsSpecMultiplier = DoBlend( anim, start.jsSpecMultiplier, end.jsSpecMultiplier );
				jsShadowCut = DoBlend( anim, start.jsShadowCut, end.jsShadowCut );
				jsShadowCutWidth = DoBlend( anim, start.jsShadowCutWidth, end.jsShadowCutWidth );
				interactsWithSky = DoBlend( anim, start.interactsWithSky, end.interactsWithSky );
				flareSize = DoBlend( anim, start.flareSize, end.flareSize );
				flareFalloff = DoBlend( anim, start.flareFalloff, end.flareFalloff );
				flareTint = DoBlend( anim, start.flareTint, end.flareTint );
				surfaceTexture = DoBlend( anim, start.surfaceTexture, end.surfaceTexture );
				surfaceTint = DoBlend( anim, start.surfaceTint, end.surfaceTint );
				distance = DoBlend( anim, start.distance, end.distance );
				affectsVolumetric = DoBlend( anim, start.affectsVolumetric, end.affectsVolumetric );
				volumetricShadowDimmer = DoBlend( anim, start.volumetricShadowDimmer, end.volumetricShadowDimmer );
				volumetricDimmer = DoBlend( anim, start.volumetricDimmer, end.volumetricDimmer );
				// shadowResolution is an object, so the chosen end is copied into this state's own
				// instance; like the booleans, it switches at anim 0.5.
				if( anim < 0.5f )
				{
					start.shadowResolution.CopyTo( shadowResolution );
				}
				else
				{
					end.shadowResolution.CopyTo( shadowResolution );
				}
				slopeBias = DoBlend( anim, start.slopeBias, end.slopeBias );
				normalBias = DoBlend( anim, start.normalBias, end.normalBias );
				shadowDimmer = DoBlend( anim, start.shadowDimmer, end.shadowDimmer );
				shadowTint = DoBlend( anim, start.shadowTint, end.shadowTint );
				penumbraTint = DoBlend( anim, start.penumbraTint, end.penumbraTint );
			}

			public void ApplyToLight( Light target )
			{
				// FromToRotation turns the light's forward axis onto direction, matching
				// SetFromLight, which stores transform.forward; only the pointing is restored, and
				// any roll around that axis is not kept.
				target.transform.rotation = Quaternion.FromToRotation( Vector3.forward, direction );
				target.intensity = intensity;
				target.color = colour;
				target.useColorTemperature = useColourTemperature;
				target.colorTemperature = colourTemperature;
				target.shadowStrength = shadowStrength;
				target.shadowBias = shadowBias;
				target.shadowNormalBias = shadowNormalBias;
				target.shadowNearPlane = shadowNearPlane;
				// Uses the shared helper, so a true shadowsEnabled always becomes Hard shadows.
				EnvironmentLightingState.SetShadowsEnabled( target, shadowsEnabled );
				// When the light has no HDAdditionalLightData, the HDRP block is skipped and only
				// the built-in Light settings above are written.
				var hdrp = GetHDRPData( target );
				if( hdrp )
				{
					// Intensity is written to both components so the HDRP value, which
					// SetFromLight reads in preference, agrees with the Light's value.
					hdrp.intensity = intensity;
					hdrp.angularDiameter = angularDiameter;
					hdrp.jsSpecularBands = jsSpecularBands;
					hdrp.jsDiffuseBands = jsDiffuseBands;
					hdrp.jsDiffuseWiden = jsDiffuseWiden;
					hdrp.jsSpecLerpToStepped = jsSpecLerpToStepped;
					hdrp.jsSpecLobeFocus = jsSpecLobeFocus;
					hdrp.jsSpecLobeBloom = jsSpecLobeBloom;
					hdrp.jsSpecMultiplier = jsSpecMultiplier;
					hdrp.jsShadowCut = jsShadowCut;
					hdrp.jsShadowCutWidth = jsShadowCutWidth;
					hdrp.interactsWithSky = interactsWithSky;
					hdrp.flareSize = flareSize;
					hdrp.flareFalloff = flareFalloff;
					hdrp.flareTint = flareTint;
					hdrp.surfaceTexture = surfaceTexture;
					hdrp.surfaceTint = surfaceTint;
					hdrp.distance = distance;
					hdrp.affectsVolumetric = affectsVolumetric;
					hdrp.volumetricShadowDimmer = volumetricShadowDimmer;
					hdrp.volumetricDimmer = volumetricDimmer;
					// Copied into the HDRP component's existing object instead of replacing it.
					shadowResolution.CopyTo( hdrp.shadowResolution );
					hdrp.slopeBias = slopeBias;
					hdrp.normalBias = normalBias;
					hdrp.shadowDimmer = shadowDimmer;
					hdrp.shadowTint = shadowTint;
					hdrp.penumbraTint = penumbraTint;
				}
			}
			private HDAdditionalLightData GetHDRPData( Light target )
			{
				return target.gameObject.GetComponent<HDAdditionalLightData>();
			}

			/// <summary>
			/// Reverse of ApplyToLight; without an HDRP component, the HDRP-only fields keep
			/// whatever values this state already held.
			/// </summary>
			public void SetFromLight( Light source )
			{
				direction = source.transform.forward;
				intensity = source.intensity;
				colour = source.color;
				colourTemperature = source.colorTemperature;
				useColourTemperature = source.useColorTemperature;
				shadowStrength = source.shadowStrength;
				shadowBias = source.shadowBias;
				shadowNormalBias = source.shadowNormalBias;
				shadowNearPlane = source.shadowNearPlane;
				shadowsEnabled = EnvironmentLightingState.AreShadowsEnabled( source );
				var hdrp = GetHDRPData( source );
				if( hdrp )
				{
					// Overwrites the Light intensity read above, so when the HDRP component is
					// present the stored intensity is the HDRP one.
					intensity = hdrp.intensity;
					angularDiameter = hdrp.angularDiameter;
					jsSpecularBands = hdrp.jsSpecularBands;
					jsDiffuseBands = hdrp.jsDiffuseBands;
					jsDiffuseWiden = hdrp.jsDiffuseWiden;
					jsSpecLerpToStepped = hdrp.jsSpecLerpToStepped;
					jsSpecLobeFocus = hdrp.jsSpecLobeFocus;
					jsSpecLobeBloom = hdrp.jsSpecLobeBloom;
					jsSpecMultiplier = hdrp.jsSpecMultiplier;
					jsShadowCut = hdrp.jsShadowCut;
					jsShadowCutWidth = hdrp.jsShadowCutWidth;
					interactsWithSky = hdrp.interactsWithSky;
					flareSize = hdrp.flareSize;
					flareFalloff = hdrp.flareFalloff;
					flareTint = hdrp.flareTint;
					surfaceTexture = hdrp.surfaceTexture;
					surfaceTint = hdrp.surfaceTint;
					distance = hdrp.distance;
					affectsVolumetric = hdrp.affectsVolumetric;
					volumetricShadowDimmer = hdrp.volumetricShadowDimmer;
					volumetricDimmer = hdrp.volumetricDimmer;
					hdrp.shadowResolution.CopyTo( shadowResolution );
					slopeBias = hdrp.slopeBias;
					normalBias = hdrp.normalBias;
					shadowDimmer = hdrp.shadowDimmer;
					shadowTint = hdrp.shadowTint;
					penumbraTint = hdrp.penumbraTint;
				}
			}
		}

		/// <summary>
		/// Utility class for storing Material Texture Properties
		/// </summary>
		public class TextureState
		{
			/// <summary>
			/// Offset and scale are the material's per-texture values, read with GetTextureOffset
			/// and GetTextureScale and written back with the matching setters.
			/// </summary>
			public Texture texture;
			public Vector2 offset;
			public Vector2 scale;

			public TextureState()
			{
			}

		}

		/// <summary>
		/// Class for storing the 'state' of a skybox
		/// </summary>
		public class SkyBoxState
		{
			/// <summary>
			/// These lists are fetched from the manager on every access, and their order gives each
			/// array slot its meaning: floats[i] holds the value named SkyBoxFloatParameters[i],
			/// and the other arrays follow the same pattern.
			/// </summary>
			private static List<string> SkyBoxFloatParameters => GlobalEnvironmentalLightingManager.Instance.SkyBoxFloatParameters;
			private static List<string> SkyBoxColourParameters => GlobalEnvironmentalLightingManager.Instance.SkyBoxColourParameters;
			private static List<string> SkyBoxVectorParameters => GlobalEnvironmentalLightingManager.Instance.SkyBoxVectorParameters;
			private static List<string> SkyBoxRangeParameters => GlobalEnvironmentalLightingManager.Instance.SkyBoxRangeParameters;
			private static List<string> SkyBoxTextureParameters => GlobalEnvironmentalLightingManager.Instance.SkyBoxTextureParameters;

			/// <summary>
			/// Blend uses this flag to decide whether a blend toward or away from this state may
			/// run.
			/// </summary>
			public bool enabled = false;
			public float[] floats;
			public Color[] colours;
			public Vector4[] vectors;
			public float[] ranges;
			public TextureState[] textures;

			/// <summary>
			/// Creates a new instance of this class. If skybox is null then it creates a default defined instance
			/// </summary>
			public SkyBoxState( Material skybox )
			{
				// Without a WorldEnvironmentSystem instance the constructor stops here, leaving
				// enabled false and every array null.
				if( WorldEnvironmentSystem.Instance == null ) return;

				enabled = skybox != null;
				floats = new float[SkyBoxFloatParameters.Count];
				colours = new Color[SkyBoxColourParameters.Count];
				vectors = new Vector4[SkyBoxVectorParameters.Count];
				ranges = new float[SkyBoxRangeParameters.Count];
				textures = new TextureState[SkyBoxTextureParameters.Count];

				// With no material, the value arrays keep defaults and every textures entry stays
				// null; ApplyToScene skips null entries, and Blend creates them when needed.
				if( skybox )
				{
					for( int i = 0; i < floats.Length; i++ )
					{
						floats[i] = skybox.GetFloat( SkyBoxFloatParameters[i] );
					}

					for( int i = 0; i < colours.Length; i++ )
					{
						colours[i] = skybox.GetColor( SkyBoxColourParameters[i] );
					}

					for( int i = 0; i < vectors.Length; i++ )
					{
						vectors[i] = skybox.GetVector( SkyBoxVectorParameters[i] );
					}

					for( int i = 0; i < ranges.Length; i++ )
					{
						// Range parameters are stored as plain floats and read with GetFloat, the
						// same as the float list.
						ranges[i] = skybox.GetFloat( SkyBoxRangeParameters[i] );
					}

					for( int i = 0; i < textures.Length; i++ )
					{
						textures[i] = new TextureState();
						textures[i].texture = skybox.GetTexture( SkyBoxTextureParameters[i] );
						textures[i].offset = skybox.GetTextureOffset( SkyBoxTextureParameters[i] );
						textures[i].scale = skybox.GetTextureScale( SkyBoxTextureParameters[i] );
					}
				}
			}

			/// <summary>
			/// Creates a new instance of this class from the provided 'state'
			/// </summary>
			public SkyBoxState( bool _enabled, float[] _floats, Color[] _colours, Vector4[] _vectors, float[] _ranges, TextureState[] _textures )
			{
				enabled = _enabled;
				// A null source array leaves the matching field null; a non-null array is copied,
				// so the new state does not share it.
				if( _floats != null )
				{
					floats = new float[_floats.Length];
					_floats.CopyTo( floats, 0 );
				}
				if( _colours != null )
				{
					colours = new Color[_colours.Length];
					_colours.CopyTo( colours, 0 );
				}
				if( _vectors != null )
				{
					vectors = new Vector4[_vectors.Length];
					_vectors.CopyTo( vectors, 0 );
				}
				if( _ranges != null )
				{
					ranges = new float[_ranges.Length];
					_ranges.CopyTo( ranges, 0 );
				}
				if( _textures != null )
				{
					textures = new TextureState[_textures.Length];
					for( int i = 0; i < _textures.Length; i++ )
					{
						// TextureState entries are copied into new instances, so a duplicate does not
						// share them with its source. Blend creates new entries only where an entry is null.
						textures[i] = _textures[i] == null ? null : new TextureState() { texture = _textures[i].texture, offset = _textures[i].offset, scale = _textures[i].scale };
					}
				}
			}

			/// <summary>
			/// Creates a duplicate instance of this 'state'
			/// </summary>
			public SkyBoxState Duplicate()
			{
				// The constructor copies the arrays and TextureState entries, but the Texture
				// objects inside those entries are shared.
				return new SkyBoxState( enabled, floats, colours, vectors, ranges, textures );
			}

			/// <summary>
			/// Blend this data using the two provided 'end points'
			/// </summary>
			/// <param name="anim">0 would result in the first point being copied and 1 would result in the second point being copied</param>
			public void Blend( EnvironmentLightingState.SkyBoxState start, EnvironmentLightingState.SkyBoxState end, float anim )
			{
				// This method only ever sets enabled to true, so a state blended toward an enabled
				// end stays enabled even when the method returns early below.
				if( end.enabled == true ) enabled = true;
				// At the exact ends only that end must be enabled, and in between both must be;
				// for example, with start disabled and end enabled, anim 1 goes on to blend but
				// anim 0.5 returns and leaves the values as they were.
				if( anim == 0 )
				{
					if( start.enabled == false ) return;
				}
				else
				if( anim == 1 )
				{
					if( end.enabled == false ) return;
				}
				else
				{
					if( start.enabled == false || end.enabled == false ) return;
				}

				// The loops run over this instance's array lengths and index start and end with
				// the same i, so all three states must have been built from the same parameter
				// lists.
				for( int i = 0; i < floats.Length; i++ )
				{
					floats[i] = Utils.RangeToRange( anim, 0, 1, start.floats[i], end.floats[i] );
				}

				for( int i = 0; i < colours.Length; i++ )
				{
					colours[i] = Color.Lerp( start.colours[i], end.colours[i], anim );
				}

				for( int i = 0; i < vectors.Length; i++ )
				{
					vectors[i] = Vector4.Lerp( start.vectors[i], end.vectors[i], anim );
				}

				for( int i = 0; i < ranges.Length; i++ )
				{
					ranges[i] = Utils.RangeToRange( anim, 0, 1, start.ranges[i], end.ranges[i] );
				}

				for( int i = 0; i < textures.Length; i++ )
				{
					// Entries left null by a constructor that had no material are created here
					// before they are written.
					if( textures[i] == null ) textures[i] = new TextureState();
					bool blendOverFlag = anim > 0;//Out of a whole bunch of good choices, we like this one
					// The texture reference jumps to end's as soon as anim is above 0; only anim 0
					// keeps start's texture.
					textures[i].texture = blendOverFlag ? end.textures[i].texture : start.textures[i].texture;
					// When one end has no entry, the other end is used on both sides, so offset
					// and scale take that end's values; otherwise they lerp, so offsets (0,0) and
					// (1,0) at anim 0.25 give (0.25,0).
					TextureState fromTexture = start.textures[i] ?? end.textures[i];
					TextureState toTexture = end.textures[i] ?? start.textures[i];
					textures[i].offset = Vector2.Lerp( fromTexture.offset, toTexture.offset, anim );
					textures[i].scale = Vector2.Lerp( fromTexture.scale, toTexture.scale, anim );
				}
			}

			/// <summary>
			/// Applies this 'state' of the skybox to the active scene
			/// </summary>
			public void ApplyToScene()
			{
				// Same guard as the material constructor: without a WorldEnvironmentSystem
				// instance, nothing is written.
				if( WorldEnvironmentSystem.Instance == null ) return;

				List<string> shaderProperties = new List<string>();

				for( int i = 0; i < RenderSettings.skybox.shader.GetPropertyCount(); i++ )
				{
					shaderProperties.Add( RenderSettings.skybox.shader.GetPropertyName( i ) );
				}
				// Values are written directly into the material assigned to RenderSettings.skybox,
				// so every user of that material sees them; slot i of each array pairs with the
				// name at slot i of its manager list.
				for( int i = 0; i < floats.Length; i++ )
				{
					RenderSettings.skybox.SetFloat( SkyBoxFloatParameters[i], floats[i] );
				}

				for( int i = 0; i < colours.Length; i++ )
				{
					RenderSettings.skybox.SetColor( SkyBoxColourParameters[i], colours[i] );
				}

				for( int i = 0; i < ranges.Length; i++ )
				{
					RenderSettings.skybox.SetFloat( SkyBoxRangeParameters[i], ranges[i] );
				}

				for( int i = 0; i < vectors.Length; i++ )
				{
					RenderSettings.skybox.SetVector( SkyBoxVectorParameters[i], vectors[i] );
				}

				for( int i = 0; i < textures.Length; i++ )
				{
					// A null entry leaves the material's current texture, offset and scale in
					// place.
					if( textures[i] != null )
					{
						RenderSettings.skybox.SetTexture( SkyBoxTextureParameters[i], textures[i].texture );
						RenderSettings.skybox.SetTextureOffset( SkyBoxTextureParameters[i], textures[i].offset );
						RenderSettings.skybox.SetTextureScale( SkyBoxTextureParameters[i], textures[i].scale );
					}
				}
			}
		}
	}
}
