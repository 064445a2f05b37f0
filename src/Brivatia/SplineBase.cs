/*
 * Builds a Catmull-Rom curve through a list of nodes and answers position, tangent and
 * nearest-point queries by a single parameter from 0 to 1. Initialise stores the nodes, then
 * samples the curve into sub-spline boxes, each covering an equal slice of the parameter, plus a
 * master box around them all. IsWithinBounds and PerformAccurateSearch use these boxes to rule out
 * points before the costlier sampling done by PerformAccurateSubSearch2. Initialise must therefore
 * run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class SplineBase
	{
		public class Node
		{
			public Vector3 centre;
			public float distanceToNextNode;
			/// <summary>
			/// Used on open curves only: when the far end of a section is a straight node, that
			/// section lies on the straight line between its two nodes.
			/// </summary>
			public bool straightNode;
		}

		public class SubSpline
		{
			public Bounds bounds;
			/// <summary>
			/// Start and end of the slice of the 0..1 parameter that this box covers.
			/// </summary>
			public Vector2 splineRange;

			public void DebugRender(SplineBase spline)
			{
				DebugManager.DrawAxisAlignedWireCube(bounds.center, bounds.size, new Color(1, 1, 1, 0.2f));
			}
		}

		//-------------------------------------------------
		const float defaultMaxAccuracy = 0.001f;
		const int defaultMaxIterations = 64;

		const float defaultSubSplinesPerMetre = 1.0f;
		const int defaultSubSlineSamples = 8;

		//-------------------------------------------------
		//Variables
		Vector3 subSlineDistanceOverlap = new Vector3(0.5f, 0.3f, 0.5f);

		protected List<Node> nodes = new List<Node>();

		protected bool isLooped;

		protected List<float> distanceTimeChart = new List<float>();

		List<SubSpline> subSplines;
		public Bounds masterBounds;

		//-------------------------------------------------
		public bool IsWithinBounds(Vector3 position)
		{
			if (!(masterBounds.Contains(position)))
			{
				return false;
			}

			foreach (SubSpline s in subSplines)
			{
				if (s.bounds.Contains(position))
				{
					return true;
				}
			}

			return false;
		}

		//-------------------------------------------------
		bool IsViableCurve
		{
			get
			{
				return (nodes != null && nodes.Count >= 4);
			}
		}

		//-------------------------------------------------
		int TotalSections
		{
			get
			{
				if (nodes == null)
				{
					return 0;
				}

				// Each section runs between two inner nodes, so n nodes give n − 3 sections. For
				// example, 5 nodes give 2 sections spanning nodes 1 to 3.
				return nodes.Count - 3;
			}
		}

		//-------------------------------------------------
		public bool GetNodeIndicesForSection(int section, out int p0, out int p1, out int p2, out int p3)
		{
			// Accepts TotalSections itself so that a parameter of exactly 1 resolves. Section s
			// interpolates nodes s+1 to s+2, with s and s+3 as the outer control points. A section
			// out of range returns false with all indices 0.
			if (section >= 0 && section <= TotalSections)
			{
				p1 = section + 1;
				if (!isLooped)
				{
					p0 = (p1 >= 1) ? (p1 - 1) : 0;
					p2 = p1 + 1;
					p3 = p2 + 1;

					// Making the outer points equal to the inner ones leaves only p1 and p2
					// weighted. Their weights sum to one, so each position lies on the line
					// between them.
					if (nodes[p2].straightNode)
					{
						p0 = p1;
						p3 = p2;
					}
				}
				else
				{
					p0 = (p1 >= 1) ? (p1 - 1) : (nodes.Count - 1);
					p2 = (p1 + 1) % nodes.Count;
					p3 = (p2 + 1) % nodes.Count;
				}

				return true;
			}
			else
			{
				p0 = (p1 = (p2 = (p3 = 0)));
				return false;
			}
		}

		//-------------------------------------------------
		//Sort out distance/time chart for looping track
		public void Initialise(List<(Vector3, bool)> points, float width = 0.0f, float extraBoundsY = 0, bool _isLooped = false, int totalSubSplines = 0, Utils.DetectFloorData detectFloorData = null)
		{
			// Each point supplies a centre and a straight flag. width and extraBoundsY widen the
			// sub-spline boxes, and a totalSubSplines of 0 picks one box per metre of measured
			// length, with at least one. detectFloorData, when given, changes only the sample
			// heights used for the boxes.
			nodes.Clear();

			for (int i = 0; i < points.Count; ++i)
			{
				Node a = new Node();
				a.centre = points[i].Item1;
				a.straightNode = points[i].Item2;
				nodes.Add(a);
			}

			isLooped = _isLooped;

			///Create sub-splines
			if (totalSubSplines == 0)
			{
				totalSubSplines = (int)((CalcLength(0.0f, 1.0f, 0.05f)) / defaultSubSplinesPerMetre);
				totalSubSplines = Mathf.Max(1, totalSubSplines);
			}

			subSplines = new List<SubSpline>();

			///Create default bounds
			Vector3 bounds = subSlineDistanceOverlap;

			if (extraBoundsY > 0)
			{
				bounds.y = extraBoundsY;
			}

			// These are half-extents around each sample: by default 0.5 across and 0.3 up and
			// down. x and z are raised to width, and y is replaced by extraBoundsY when it is
			// positive.
			bounds.x = Mathf.Max(width, bounds.x);
			bounds.z = Mathf.Max(width, bounds.z);

			///Build sub-spline data
			for (int spline = 0; spline < totalSubSplines; ++spline)
			{
				SubSpline sub = new SubSpline();

				Vector3 sampleBounds = bounds;

				float ref1 = (spline / (float)totalSubSplines);
				//how long is one of these splines?
				float ref2 = 1.0f / totalSubSplines;

				//Samples positions across this range to generate the new spline bounds
				for (int sample = 0; sample < defaultSubSlineSamples; ++sample)
				{
					// The eight samples span the slice evenly with both ends included. With 4
					// sub-splines, slice 1 is sampled from 0.25 to 0.5 in steps of 1/28.
					float sampleIndex = (sample / ((float)defaultSubSlineSamples - 1)) + spline;
					sampleIndex = sampleIndex / totalSubSplines;
					Vector3 pos = CalcPosition(sampleIndex);

					//pos not normative on being above floor
					if (detectFloorData != null)
					{
						if (Utils.DetectFloor(pos, out float heightAboveFloor, detectFloorData))
						{
							pos.y = heightAboveFloor;
						}
					}

					if (sample == 0)
					{
						sub.bounds.SetMinMax(pos - (sampleBounds), pos + (sampleBounds));
					}
					else
					{
						sub.bounds.Encapsulate(pos - (sampleBounds));
						sub.bounds.Encapsulate(pos + (sampleBounds));
					}
				}

				//keep track of master bounds
				if (spline == 0)
				{
					masterBounds = sub.bounds;
				}
				else
				{
					masterBounds.Encapsulate(sub.bounds);
				}

				//set the arc-range
				sub.splineRange = new Vector2(ref1, ref1 + ref2);

				//add sub-spline
				subSplines.Add(sub);
			}
		}

		///Get the distance we'll travel if we go from A to B on this curve
		public float CalcLength(float start = 0.0f, float end = 1.0f, float sampleDistance = 0.05f)
		{
			// Sums straight chords between samples taken every sampleDistance from start while
			// below end, so the piece between the last sample and end is left out. A smaller step
			// follows the curve more closely.
			float total = 0.0f;
			Vector3 previous = Vector3.zero;

			for (float i = start; i < end; i += sampleDistance)
			{
				Vector3 pos = CalcPosition(i);

				//Ignore initial point - which will upset distance
				if (i > start)
				{
					float dist = (pos - previous).magnitude;
					total += dist;
				}

				previous = pos;
			}

			return total;
		}

		//-------------------------------------------------
		//position along curve between start 0-1 and when it achieves target pos
		public Vector3 CalcPosition(float time)
		{
			// time is scaled to sections and split into a section index and a local 0..1 value.
			// With 5 nodes, 0.75 becomes 1.5, which is section 1 at local 0.5, between nodes 2 and
			// 3. Outside the section range the result is Vector3.zero.
			time *= TotalSections;

			//Get points
			int p0, p1, p2, p3;
			if (GetNodeIndicesForSection((int)time, out p0, out p1, out p2, out p3))
			{
				//Figure out t, tsq, tcb based on start and our target distance
				time -= ((int)time);

				// These weights are the Catmull-Rom basis. With the final 0.5 scale, local 0 gives
				// node p1 exactly and local 1 gives node p2.
				float tSq = time * time;
				float tCb = tSq * time;

				//Interpolate lerp values
				float q0 = -tCb + 2.0f * tSq - time;
				float q1 = 3.0f * tCb - 5.0f * tSq + 2.0f;
				float q2 = -3.0f * tCb + 4.0f * tSq + time;
				float q3 = tCb - tSq;

				Vector3 tPos = Vector3.zero;

				//Perform lerp
				if ((q0 != 0.0f) && (p0 >= 0))
				{
					// Zero weights are skipped, so at local 0 p0 and p3 are not read. For a
					// parameter of exactly 1 on an open curve, p3 is one past the last node.
					tPos += nodes[p0].centre * q0;
				}

				if ((q1 != 0.0f) && (p1 >= 0))
				{
					tPos += nodes[p1].centre * q1;
				}

				if ((q2 != 0.0f) && (p2 >= 0))
				{
					tPos += nodes[p2].centre * q2;
				}

				if ((q3 != 0.0f) && (p3 >= 0))
				{
					tPos += nodes[p3].centre * q3;
				}

				tPos *= 0.5f;

				return tPos;
			}

			return Vector3.zero;
		}

		//-------------------------------------------------
		public Vector3 CalcDirectionNonNormalised(float t)
		{
			// Returns the derivative of CalcPosition with respect to the local section value, not
			// the whole 0..1 parameter. Its length is not 1 and grows with node spacing.
			t *= TotalSections;

			//Get points
			int p0, p1, p2, p3;

			if (GetNodeIndicesForSection((int)t, out p0, out p1, out p2, out p3))
			{
				t -= ((int)t);

				float tSq = t * t;
				// Each weight is the derivative of the matching position weight. At local 0 only
				// p0 and p2 contribute, giving (p2 − p0) / 2.
				float q0 = (-3.0f * tSq) + (4.0f * t) + (1.0f * (-1.0f));
				float q1 = (9.0f * tSq) + (-10 * t) + (0.0f);
				float q2 = (-9.0f * tSq) + (8 * t) + (1.0f);
				float q3 = (3.0f * tSq) + (-2 * t) + (0.0f);

				Vector3 tRawTangent = Vector3.zero;

				if ((q0 != 0.0f) && (p0 >= 0))
				{
					tRawTangent += nodes[p0].centre * q0;
				}

				if ((q1 != 0.0f) && (p1 >= 0))
				{
					tRawTangent += nodes[p1].centre * q1;
				}

				if ((q2 != 0.0f) && (p2 >= 0))
				{
					tRawTangent += nodes[p2].centre * q2;
				}

				if ((q3 != 0.0f) && (p3 >= 0))
				{
					tRawTangent += nodes[p3].centre * q3;
				}

				tRawTangent *= 0.5f;

				return tRawTangent;
			}

			return Vector3.zero;
		}

		//This is for debug rendering of performance
		void DebugShowPoint(Vector3 point, Color colour, int count)
		{
			if (HelperEditorSettings.DebugShowPath)
			{
				DebugManager.DrawArrow(point + (Vector3.up * 0.2f) * count, point, colour, 0.0f, true);
			}
		}

		//Optimised rolling search - only works to a point so called multiple times using estimates - to break down bounding box into smalller chunks

		//-------------------------------------------------
		public float PerformAccurateSubSearch2(Vector3 target, float start, float end, out Vector3 position, float maxAccuracy, int maxIterations, out int iterationsUsed)
		{
			// Steps along the parameter from start, looking for the sample nearest target on the
			// horizontal plane only. Whenever the distance grows or a range end is reached, it
			// halves the step and turns around. It stops when a sample lies within maxAccuracy,
			// when the step has shrunk to maxAccuracy after an overshoot (returning the sample
			// before), when clamping stops movement, or after maxIterations passes.
			iterationsUsed = 1;

			///Special case
			if (end == start)
			{
				position = CalcPosition(start);
				return start;
			}

			float accuracySqr = maxAccuracy * maxAccuracy;
			float has = start;
			// The first step is a quarter of the range: for 0.25..0.5 it is 0.0625.
			float hasVelocity = 4.0f;
			bool goingUp = true;
			bool validDistance = false;
			float previousDistance = 0.0f;
			float previousHas = start;
			position = Vector3.zero;
			Vector3 previousClosePos = Vector3.zero;

			//normalise hasV
			hasVelocity *= 1.0f / (end - start);

			int loopCount = 0;

			while (true)
			{
				bool foundBetter = false;
				Vector3 t = CalcPosition(has);
				Vector3 delta = t - target;
				delta.y = 0;
				float distance = delta.sqrMagnitude;

				if (distance <= accuracySqr)
				{
					position = t;
					return has;
				}

				if ((goingUp && (has >= end)) || (!goingUp && (has <= start)))
				{
					foundBetter = true;
				}
				else if ((validDistance == true) && (distance > previousDistance))
				{
					foundBetter = true;
				}

				previousDistance = distance;
				validDistance = true;

				if (foundBetter)//overshot
				{
					if ((1.0f / hasVelocity) <= maxAccuracy)
					{
						position = previousClosePos;
						return previousHas;
					}

					//increase
					hasVelocity = hasVelocity * 2.0f;

					//swap dir
					goingUp = !goingUp;
				}

				float delta2 = goingUp ? (1.0f / hasVelocity) : (-1.0f / hasVelocity);
				previousHas = has;
				has = Mathf.Clamp(has + delta2, start, end);

				if (previousHas == has)
				{
					position = t;
					return has;
				}

				++loopCount;

				if (loopCount >= maxIterations)
				{
					position = t;
					return has;
				}

				previousClosePos = t;
				iterationsUsed = iterationsUsed + 1;
			}
		}

		//-------------------------------------------------
		float PerformAccurateSearch(Vector3 target, float maxAccuracy, int maxIterations, out int iterationsUsed)
		{
			// Zero accuracy or iteration counts fall back to the defaults. Each sub-spline whose
			// box holds target is searched, and the parameter whose point is nearest in full 3D is
			// kept. A result of -1 means either not initialised or no box holds target.
			// iterationsUsed reports only the last candidate searched.
			if (maxAccuracy == 0.0f)
			{
				maxAccuracy = defaultMaxAccuracy;
			}

			if (maxIterations == 0)
			{
				maxIterations = defaultMaxIterations;
			}

			iterationsUsed = 0;

			if (subSplines == null)
			{
				return -1.0f;
			}

			//Work out which bounding boxes lie within this solution
			List<int> candidateSplines = new List<int>();

			for (int i = 0; i < subSplines.Count; ++i)
			{
				if (subSplines[i].bounds.Contains(target))
				{
					candidateSplines.Add(i);
				}
			}

			if (candidateSplines.Count > 0)
			{
				int bestIndex = -1;
				float bestDist = 0.0f;
				float bestIndexV = 0.0f;
				for (int nearCycle = 0; nearCycle < candidateSplines.Count; ++nearCycle)
				{
					SubSpline s = subSplines[candidateSplines[nearCycle]];
					Vector3 bestPos;
					float bestIndexTest = PerformAccurateSubSearch2(target, s.splineRange.x, s.splineRange.y, out bestPos, maxAccuracy, maxIterations,
						out iterationsUsed);
					float bestDistTest = (target - bestPos).sqrMagnitude;

					if ((bestIndex == -1) || (bestDistTest < bestDist))
					{
						bestDist = bestDistTest;
						bestIndex = nearCycle;
						bestIndexV = bestIndexTest;
					}
				}

				//That's as close as we're going to get to the spline, but actually we may be better off ignoring it
				//CONCEPT is "snap" distance

				return bestIndexV;
			}

			return -1.0f;
		}

		//-------------------------------------------------
		public void DebugRender(bool drawInitialSpline, bool drawBoundingBoxes)
		{
			//Draw sub-spline bounding boxes
			if (drawBoundingBoxes)
			{
				if (subSplines != null)
				{
					for (int i = 0; i < subSplines.Count; ++i)
					{
						subSplines[i].DebugRender(this);
					}

					DebugManager.DrawAxisAlignedWireCube(masterBounds.center, masterBounds.size, new Color(1, 1, 1, 0.4f));
				}
			}

			//Spline
			if (drawInitialSpline)
			{
				Vector3 previous = Vector3.zero;

				for (float i = 0; i < 1.0f; i += 0.01f)
				{
					Vector3 pos = CalcPosition(i);

					if (i > 0)
					{
						DebugManager.DrawArrow(previous, pos, Color.white, 0, true);
					}

					previous = pos;
				}
			}
		}

		public void DebugRender3d(int steps, float radius)
		{
			for (float a = 0; a < steps; ++a)
			{
				float anim = a / steps;
				DebugManager.RenderDebugSphere(CalcPosition(anim), radius, Color.yellow);
			}
		}

		public Node GetNode(int index)
		{
			if (index >= 0 && index < nodes.Count)
			{
				return nodes[index];
			}

			return null;
		}
	}
}
