/*
 * Maps a 0..1 value from the scene communicator onto a list of colour-pair states spread evenly
 * over that range, and writes the blended pair to the renderer's _Color and _SecondColor.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class GradientShaderTransition : SceneCommunicatorReceiver
    {
        [Serializable]
        struct GradientShaderState
        {
            public Color mainColour;
            public Color secondaryColour;
        }

        [SerializeField, Range(0,1)] float currentValue;

        [SerializeField] Renderer _renderer;
        [SerializeField] GradientShaderState[] states;

        // ---------------------------------------------------------------------

        public override bool OnReceive(float data)
        {
            currentValue = Mathf.Clamp01(data);

            int lastStateIndex = states.Length - 1;

            // Exact endpoints are written directly; at 1 the segment search below would pick the
            // last state and read one past the end.
            if (currentValue == 1)
            {
                _renderer.material.SetColor("_Color", states[lastStateIndex].mainColour);
                _renderer.material.SetColor("_SecondColor", states[lastStateIndex].secondaryColour);
                return true;
            }

            if (currentValue == 0)
            {
                _renderer.material.SetColor("_Color", states[0].mainColour);
                _renderer.material.SetColor("_SecondColor", states[0].secondaryColour);
                return true;  
            }
            
            // With three states and a value of 0.6, stateIndex is (int)(0.6 * 2) = 1, and 0.6
            // remapped from 0.5..1 gives 0.2, so the pair is 20% of the way from state 1 to state
            // 2. Values strictly between 0 and 1 need at least two states.
            int stateIndex = (int)(currentValue * lastStateIndex);
            float intensity = 0;
            intensity = MathUtils.Remap(currentValue,
                                          stateIndex / (float)lastStateIndex,
                                         (stateIndex + 1) / (float)lastStateIndex,
                                        0, 1);

            _renderer.material.SetColor("_Color", Color.Lerp(states[stateIndex].mainColour, states[stateIndex + 1].mainColour, intensity));
            _renderer.material.SetColor("_SecondColor", Color.Lerp(states[stateIndex].secondaryColour, states[stateIndex + 1].secondaryColour, intensity));

            return true;
        }

        protected override void DoValidate()
        {
            base.DoValidate();
        }
    }
}
