/*
 * Lays out a ring of element prefabs along an arc around ringCentre. Every frame, a fill amount,
 * optionally passed through a curve, decides how many elements show visualIndex while the rest
 * fall back to visual 0. Elements are created on the first update and again whenever their count
 * no longer matches totalElements. externalTest replaces the values passed to SetFillAmount with
 * the inspector values.
 */
using System.Collections.Generic;
using UnityEngine;
using brivatia;

namespace brivatia
{
	public class PrototypeKidRingVisualElement : MonoBehaviour
	{
		public List<GameObject> visualsToToggle;

		/// <summary>
		/// Starts at -1 so that the first SetVisual(0) still switches the children; any index
		/// outside the list turns every child off.
		/// </summary>
		public int currentVisual = -1;

		public void SetVisual( int visual )
		{
			if (visual != currentVisual)
			{
				currentVisual = visual;

				for (int i = 0; i < visualsToToggle.Count; ++i)
				{
					visualsToToggle[i].EnsureActive( i == currentVisual );
				}
			}
		}
	}

	public class PrototypeKidRingVisuals : MonoBehaviour
	{
		public enum eFillStyle
		{
			Ring,
			BothEndsToMiddle,
		}

		public enum eMode
		{
			None,
			FillUp,
			ClearOut,
		}

		public bool useFillCurve = false;
		public AnimationCurve fillCurve;

		public bool externalTest = false;
		[Range( 0, 1 )] public float externalTestValue = 0f;
		public int externalTestIndex = 1;
		public bool externalTestReverseFillDirection = false;

		public Transform ringCentre;
		public eFillStyle fillStyle = eFillStyle.BothEndsToMiddle;
		public int totalElements = 32;
		public float radius = 20;
		public float angleOfArc = 358;
		private float arcOffset;

		public PrototypeKidRingVisualElement elementPrefab;

		[System.NonSerialized] private List<PrototypeKidRingVisualElement> elements;
		private float fillAmount;
		private int visualIndex;
		private bool reverseFillDirection;

		private void Update()
		{
			float elapsed = Time.deltaTime;

			DoUpdate( elapsed );
		}

		public void SetFillAmount(int _visualIndex, float value, bool reverseFill = false )
		{
			visualIndex = _visualIndex;
			fillAmount = value;
			reverseFillDirection = reverseFill;
		}

		private void DoUpdate( float elapsed )
		{
			if( elements == null || elements.Count != totalElements )
			{
				// Centres the arc's gap: angleOfArc 358 gives (360 - 358) × 0.5 + 180 = 181, so
				// elements span from 181° round to 539°.
				arcOffset = (360f - angleOfArc) * 0.5f + 180f;

				DoCreate();
			}

			if (externalTest)
			{
				fillAmount = externalTestValue;
				visualIndex = externalTestIndex;
				reverseFillDirection = externalTestReverseFillDirection;
			}

			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			float fillAmt = useFillCurve ? fillCurve.Evaluate( fillAmount ) : fillAmount;
			// A fill of 0.5 with 32 elements gives 16 lit elements in Ring style, or 8 per side
			// from half = 16 in BothEndsToMiddle style.
			int activeElements = (int) ((fillAmt) * totalElements);

			int half = totalElements / 2;

			if (fillStyle == eFillStyle.BothEndsToMiddle)
			{
				activeElements = (int) ((fillAmt) * half);
			}

			for (int i = 0; i < elements.Count; ++i)
			{
				int realIndex;

				if (fillStyle == eFillStyle.BothEndsToMiddle)
				{
					if (i < half)
					{
						// The first half counts up from element 0 and the second half counts down
						// from the last element, so the lit parts grow from both ends and meet in
						// the middle; when reversed, both grow outward from the middle. With 32
						// elements and 8 active, elements 0–7 and 24–31 show the visual.
						int index = reverseFillDirection ? (half - i - 1) : i;
						realIndex = (index) < activeElements ? visualIndex : 0;
					}
					else
					{
						int index = reverseFillDirection ? (i - half) : (totalElements - i - 1);
						realIndex = (index) < activeElements ? visualIndex : 0;
					}
				}
				else
				{
					int index = reverseFillDirection ? (totalElements - i - 1) : i;
					realIndex = (index) < activeElements ? visualIndex : 0;
				}

				elements[i].SetVisual( realIndex );
			}
		}

		private Vector3 CalcLocalPosition( int index )
		{
			// Steps angleOfArc / (totalElements - 1) per element so the first and last elements
			// land on the arc ends; 32 elements over 358° are about 11.55° apart. Needs at least
			// two elements.
			return Quaternion.AngleAxis( index * angleOfArc / (totalElements - 1) + arcOffset, ringCentre.up ) * new Vector3( 0, 0, radius );
		}

		private void DoCreate()
		{
			elements = new List<PrototypeKidRingVisualElement>();

			for (int i = 0; i < totalElements; ++i)
			{
				PrototypeKidRingVisualElement newElement = Instantiate( elementPrefab, ringCentre.transform );
				newElement.SetVisual( 0 );

				newElement.transform.localPosition = CalcLocalPosition( i );
				newElement.transform.rotation = ringCentre.rotation;

				elements.Add( newElement );
			}

			// Hides the template after copies are made, if the template sits in the scene.
			if (UnityUtils.IsObjectInScene(elementPrefab.gameObject))
			{
				elementPrefab.gameObject.EnsureActive( false );
			}
		}
	}
}
