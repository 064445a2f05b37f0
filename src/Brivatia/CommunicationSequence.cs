/*
 * Stores an ordered list of powers alongside a separate durations array. Static helpers turn
 * single powers, lists of powers and lists of sequences into coloured rich-text tags for debug
 * display.
 */
using UnityEngine;

namespace brivatia
{
	public class CommunicationSequence : ScriptableObject
	{
		public enum Power
		{
			None,
			BlueCharge,
			RedCharge,
			RedBurst,
			PurpleCharge,
			Total
		}

		public Power[] sequence = new Power[0];
		public float[] durations = new float[0];

		public string GetAsDebugInfo()
		{
			string debugText = "";

			for (int i = 0; i < sequence.Length; ++i)
			{
				debugText += GetAsDebugRichText( sequence[i] );
			}

			return debugText;
		}

		public static string GetAsDebugInfo( System.Collections.Generic.List<Power> powers )
		{
			string debugText = "";

			for (int i = 0; i < powers.Count; i++)
			{
				debugText += GetAsDebugRichText( powers[i] );
			}

			return debugText;
		}

		public static string GetAsDebugRichText( CommunicationSequence.Power power )
		{
			// GetDebugColour supplies both the tag text and its colour.
			Color colour = GetDebugColour( power, out string powerDebugString );
			return UnityUtils.AddRichTextColourTag( powerDebugString, colour );
		}

		public static string GetAsDebugInfo( System.Collections.Generic.List<CommunicationSequence> sequences, bool sentenceEnded )
		{
			string debugText = "";

			for (int i = 0; i < sequences.Count; ++i)
			{
				if (i > 0)
				{
					// Sequences are joined with '+': the sequences [B][R] and [P] give [B][R]+[P].
					// An ended sentence then appends +<END> in yellow.
					debugText += "+";
				}

				debugText += sequences[i].GetAsDebugInfo();
			}

			if (sentenceEnded)
			{
				debugText += "+";
				debugText += UnityUtils.AddRichTextColourTag( "<END>", Color.yellow ); 
			}

			return debugText;
		}

		public static Color GetDebugColour( CommunicationSequence.Power power, out string debugString )
		{
			switch (power)
			{
				case Power.BlueCharge: debugString = "[B]"; return Color.cyan;
				case Power.RedBurst: debugString = "[R!]"; return Color.red;
				case Power.RedCharge: debugString = "[R]"; return new Color( 1, 0.25f, 0, 1 );
				// Purple is RGB 128/255, 0, 1 at full alpha.
				case Power.PurpleCharge: debugString = "[P]"; return new Color( 128.0f / 255.0f, 0.0f, 255.0f / 255.0f, 255.0f / 255.0f );
			}

			// None, Total and any other value fall through to a plain '-' in white.
			debugString = "-";
			return Color.white;
		}
	}
}
