/*
 * Plots the floats of every ReflectedVariable on the same GameObject as scrolling line graphs.
 * OnUpdate samples each variable (GetAsFloat times scale) into its own list, which keeps only the
 * newest rangeX values. OnDraw, called from the manager's camera pre-render hook, draws the frame,
 * axes and lines in world space in front of the main camera. OnGUI writes each variable's display
 * name in the matching colour. Histories, colours and labels are tied together by GetComponents
 * index, and screenArea is shared state that DrawFrame and OnGUI each rebuild in their own
 * coordinate systems.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
	/// <summary>
	/// This is interesting. A graph of a ReflectedVariable.
	/// A ReflectedVariableGraph component looks for one or more ReflectedVariable components on its GameObject.
	/// It then plots these variables in world space over time.
	///
	/// It is useful to make sure your values are not larger than either Min or Max Y range
	/// </summary>

	public class ReflectedVariableGraph : RegisteredObject
	{
		public bool show = true;
		public int rangeX = 100;
		public float maxY = 1f;
		public float minY = -1f;
		public bool clampValues = false;

		[Header("Visual Style")]
		public bool showParameterNames = true;
		public int parameterFontSize = 12;
		List<Color> parameterColours = new List<Color>();
		public bool showCrossAtDataPoints = true;
		public bool showFrameAndAxis = true;
		public Color colourAxis = Color.white;
		public Color colourFrame = Color.black;

		//Set the area of the screen that takes up x/y/width/height as ratios to the width/height of the screen
		//width = 0.5f means 50% of the screen width for example
		public Rect screenRatio = new Rect( 0.1f, 0.1f, 0.4f, 0.4f);
		Rect screenArea;
		public float crossSize = 0.01f;
		float zPosition = 10f; //What distances the 'screen' from the eye.
		public int parameterLineOffset = 0;

		/// <summary>
		/// Holds one history list per ReflectedVariable, in GetComponents order. It stays null
		/// until the first OnUpdate that finds a variable.
		/// </summary>
		List<List<float>> dataArray = null;

		public override bool DoRegister(bool register)
		{
			return RegisteredObjectManagerSingleton<ReflectedVariableGraph>.Register(this, register);
		}

		bool Show
		{
			get { return show && HelperEditorSettings.DebugShowGraphs;}
		}

		void Start()
		{
			parameterColours.Add(Color.red);
			parameterColours.Add(Color.blue);
			parameterColours.Add(Color.green);
			parameterColours.Add(Color.cyan);
			parameterColours.Add(Color.magenta);
			parameterColours.Add(Color.yellow);
		}

		public override void OnUpdate(float elapsed)
		{
			var recordVariables = GetComponents<ReflectedVariable>();
			if(recordVariables.Length == 0) return;

			// Any change in the number of variables throws away every history and starts over with
			// empty lists.
			if(dataArray == null || dataArray.Count != recordVariables.Length)
			{
				dataArray = new List<List<float>>();
				for(int i = 0; i < recordVariables.Length; i++)
				{
					dataArray.Add(new List<float>());
				}
			}

			for(int i = 0; i < recordVariables.Length; i++)
			{
				// A null entry records 0, so indices stay aligned with colours and labels.
				float value = recordVariables[i] != null ? recordVariables[i].GetAsFloat() * recordVariables[i].scale : 0f;
				Add(i, value);
			}
		}

		void Add(int index, float value)
		{
			dataArray[index].Add(value);

			// Oldest first: with rangeX 100, the 101st sample removes element 0, so the list is a
			// sliding window.
			while(dataArray[index].Count > rangeX)
			{
				dataArray[index].RemoveAt(0);
			}
		}

		float NormaliseValue(float value)
		{
			//We use the minY and maxY as hard constraints to remove the need to scan over range each frame

			float r = maxY - minY;
			// Maps minY..maxY onto 0..1. With minY -1 and maxY 1, a value of 0 becomes 0.5 and 1
			// becomes 1. Values outside the range land outside the graph area.
			value = (value - minY) / r;
			return value;
		}

		Vector3 CalcScreenPositionFromCentredNormalised(float x, float y)
		{
			// Inputs are offsets from the graph centre in -0.5..0.5. Adding 0.5 turns them into
			// fractions of screenArea, so -0.5 lands on its left or bottom edge.
			x += 0.5f;
			y += 0.5f;
			var vec = new Vector3(x * screenArea.width, y * screenArea.height, 0);
			vec.x += screenArea.x;
			vec.y += screenArea.y;
			vec.z = zPosition;
			return AppManager.MainCamera.ScreenToWorldPoint(vec);
		}
		Vector3 CalcGUIPosition(int index, float value)
		{
			// Samples are spaced width/rangeX apart: with rangeX 100 and a 400-pixel area, sample
			// 50 sits 200 pixels right of screenArea.x.
			var vec = new Vector3(index * screenArea.width / rangeX, NormaliseValue(value) * screenArea.height);
			vec.x += screenArea.x;
			vec.y += screenArea.y;
			vec.z = zPosition;
			return AppManager.MainCamera.ScreenToWorldPoint(vec);
		}

		void AddLabel(string text, int lineIndex, int fontSize, Color colour)
		{
			// screenArea here holds OnGUI's top-left-origin rectangle, so subtracting its height
			// reaches the graph's top edge, and each line index steps down by fontSize pixels.
			var area = new Rect(screenArea);
			area.y += fontSize * lineIndex;
			area.y -= screenArea.height;

			GUIStyle style = new GUIStyle();
			style.fontSize = fontSize;
			style.normal.textColor = colour;
			GUI.Label(area, text, style);
		}

		Color ParameterColor(int idx)
		{
			Color color = Color.green;
			if(parameterColours != null && parameterColours.Count > 0)
			{
				// Colours cycle: with the six added in Start, index 7 uses 7 % 6 = 1, which is
				// blue. Before Start fills the list, every index gets green.
				color = parameterColours[idx % parameterColours.Count];
			}
			return color;
		}

		void OnGUI()
		{
			if(Show)
			{
				if(showParameterNames)
				{
					Vector2 screenCentre = new Vector2(0f,0f);
					// GUI coordinates start at the top, so y is flipped. On a 1000-pixel-high
					// screen with ratio y 0.1, screenArea.y is 900, the graph's bottom edge in GUI
					// space.
					screenArea = new Rect((screenRatio.x + screenCentre.x) * Screen.width, (Screen.height - (screenRatio.y + screenCentre.y) * Screen.height), screenRatio.width * Screen.width, screenRatio.height * Screen.height);

					var recordVariables = GetComponents<ReflectedVariable>();
					for(int i = 0; i < recordVariables.Length; i++)
					{
						if(IsVariableActive(recordVariables[i]))
						{
							string text = string.Format("{0}", recordVariables[i].DisplayName());
							AddLabel(text, i + parameterLineOffset, parameterFontSize, ParameterColor(i));
						}
					}
				}
			}
		}

		void DrawBox(float cx, float cy, float width, float height, Color colour)
		{
			// The box is square, reaching half the height on each side of the centre. DrawFrame's
			// 1.01 makes it span ±0.505, just outside the plotted area.
			float halfSize = height * 0.5f;

			Vector3 A = CalcScreenPositionFromCentredNormalised(cx - halfSize, cy - halfSize);
			Vector3 B = CalcScreenPositionFromCentredNormalised(cx + halfSize, cy - halfSize);
			Debug.DrawLine(A, B, colour, 0f, false);

			A = CalcScreenPositionFromCentredNormalised(cx + halfSize, cy - halfSize);
			B = CalcScreenPositionFromCentredNormalised(cx + halfSize, cy + halfSize);
			Debug.DrawLine(A, B, colour, 0f, false);

			A = CalcScreenPositionFromCentredNormalised(cx + halfSize, cy + halfSize);
			B = CalcScreenPositionFromCentredNormalised(cx - halfSize, cy + halfSize);
			Debug.DrawLine(A, B, colour, 0f, false);

			A = CalcScreenPositionFromCentredNormalised(cx - halfSize, cy + halfSize);
			B = CalcScreenPositionFromCentredNormalised(cx - halfSize, cy - halfSize);
			Debug.DrawLine(A, B, colour, 0f, false);
		}

		void DrawFrame()
		{
				// Rebuilt in bottom-left screen coordinates before any plotting, replacing the
				// rectangle that OnGUI stored.
				screenArea = new Rect(screenRatio.x * Screen.width,screenRatio.y * Screen.height, screenRatio.width * Screen.width, screenRatio.height * Screen.height);

				if(showFrameAndAxis)
				{
					var vec0 = CalcGUIPosition(0, 0f);
					var vec1 = CalcGUIPosition(rangeX - 1, 0f);

					DebugManager.DrawArrow(vec0, vec1, colourAxis, 0.04f, false, false);
					Debug.DrawLine(CalcGUIPosition(0, maxY), CalcGUIPosition(0, minY), colourAxis);

					//draw an outerbox
					DrawBox(0f, 0f, 1.01f, 1.01f, colourFrame);
				}
		}

		bool IsVariableActive(ReflectedVariable variable)
		{
			return variable != null && variable.enabled;
		}

		public virtual void OnDraw()
		{

			if(!Show) return;
			DrawFrame();

			var recordVariables = GetComponents<ReflectedVariable>();
			for(int i = 0; i < recordVariables.Length; i++)
			{
				if(IsVariableActive(recordVariables[i]))
				{
					var data = dataArray[i];
					var colour = ParameterColor(i);

					Vector3 prevPosition = Vector3.zero;
					for(int j = 0; j < data.Count; j++)
					{
						float val = data[j];

						// Clamping applies only to the drawn point; the stored history keeps the
						// raw value.
						if (clampValues) val = Mathf.Clamp(val, minY, maxY);
						Vector3 currPosition = CalcGUIPosition(j, val);
						if(j > 0)
						{
							Debug.DrawLine(prevPosition, currPosition, colour, 0f, false);
						}
						if(showCrossAtDataPoints)
						{
							DebugManager.DrawCross(currPosition, crossSize, colour);
						}
						prevPosition = currPosition;
					}
				}
			}
		}
	}
}
