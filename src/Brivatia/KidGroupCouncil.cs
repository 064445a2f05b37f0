/*
 * Places instanced kid figures on a ring around this object in mirrored pairs, spreads them over
 * mesh and material variants, and draws each variant with one indirect instanced call. Awake lays
 * out the angles and creates each variant's GPU buffers. Every Update then rebuilds power bands
 * from the values given to SetFillAmount, advances them in degrees toward 180, writes each kid's
 * band data into a float4 list uploaded to the GPU, swaps the animation texture when m_KidState
 * changes, and draws. Kid angles, spawn transforms and power-state entries share one index per
 * variant. OnDisable releases the buffers and empties those lists.
 */
using Brivatia;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class KidGroupCouncil : MonoBehaviour
    {
        /// <summary>
        /// Variant list. InitKid splits it into equal sections, one per value in
        /// m_KidVariationOrdering, so the list order decides which variants are picked together.
        /// </summary>
        public List<Kid_Instanced_Data> m_KidData = new List<Kid_Instanced_Data>();

        /// <summary>
        /// Starts as HOLDING, so the first texture swap happens only once m_KidState differs from
        /// HOLDING.
        /// </summary>
        private e_KidState m_PrevKidState = e_KidState.HOLDING;

        /// <summary>
        /// Straight-line gap between neighbouring kids in world units; Awake raises it to at least
        /// 0.1.
        /// </summary>
        public float m_ChildSpace = 0.5f;

        /// <summary>
        /// Angles in degrees from the object's back direction where placement starts and stops on
        /// each side.
        /// </summary>
        public float m_StartBufferThreshold = 2.0f;
        public float m_EndBufferThreshold = 180.0f;

        int[] m_KidVariationOrdering = new int[] { 0, 3, 1, 2 };

        public e_KidState m_KidState;

        [System.Serializable]
        public class Kid_Instanced_Data
        {
            public Mesh m_Mesh;
            public Material m_Material_Default;

            public Texture2D m_AnimMapData_Idle;
            public Texture2D m_AnimMapData_Reaching;
            public Texture2D m_AnimMapData_Holding;

            [HideInInspector] public Material m_Material_Instance;
            [HideInInspector] public Bounds m_Bounds;
            [HideInInspector] public MaterialPropertyBlock m_MaterialRuntimeProperties;
            [HideInInspector] public List<float> m_KidAngles = new List<float>();
            [HideInInspector] public List<float4x4> m_SpawnTransformList = new List<float4x4>();
            [HideInInspector] public ComputeBuffer m_TransformBuffer;
            [HideInInspector] public ComputeBuffer m_ArgsBuffer;
            [HideInInspector] public ComputeBuffer m_PowerTransferStateBuffer;
            /// <summary>
            /// Indirect draw arguments: index count, instance count, start index, base vertex and
            /// start instance, with the last one left at 0.
            /// </summary>
            [HideInInspector] public uint[] m_Args = new uint[5];
            /// <summary>
            /// One entry per kid: x is the lead angle, y the kid's own angle, z the follow angle
            /// and w the power as a number. All four are zero when no band covers the kid.
            /// </summary>
            [HideInInspector] public List<float4> m_PowerTransferStateList = new List<float4>();
        }

        public List<KidGroupCouncil.PowerTransferData> m_ActivePowerData = new List<KidGroupCouncil.PowerTransferData>();

        /// <summary>
        /// A band of power travelling outward from the back of the ring. Kids whose absolute angle
        /// lies between FollowTime and LeadTime, in degrees up to 180, take its power. Duration
        /// stays 0 for open bands and holds the band's width once the band is closed.
        /// </summary>
        public class PowerTransferData
        {
            public float FollowTime { get; set; }
            public float Duration { get; set; }
            public float LeadTime { get; set; }
            public CommunicationSequence.Power Power { get; private set; }

            public PowerTransferData(CommunicationSequence.Power power)
            {
                Power = power;
            }
        }

        public float m_RingRadius;
        public bool m_CastsShadows;

        public enum e_KidState
        {
            IDLE = 0,
            REACHING = 1,
            HOLDING = 2
        }

        const float m_AnimatedKidAngleRange = (360.0F);

        int m_Current_Anim_Index = 0;
        public float m_PowerTravelTime = 0.0f;
        public float m_PowerTravelSpeed = 50.0f;

        private CommunicationSequence.Power m_PrevPowerState = CommunicationSequence.Power.None;

        #region Properties

        public CommunicationSequence.Power ActivePowerForRing { get; set; }

        #endregion

        private void Awake()
        {
            if (m_ChildSpace < 0.1f)
            {
                m_ChildSpace = 0.1f;
            }

            // Converts chord length to angle: two neighbours m_ChildSpace apart on a circle of
            // radius m_RingRadius are 2·asin(space/2/radius) apart. For example, 0.5 on radius 5
            // gives 2·asin(0.05) ≈ 5.73°. m_RingRadius must be at least half of m_ChildSpace for
            // Asin to return a number.
            float CalculatedChildSpace = Mathf.Rad2Deg * Mathf.Asin((m_ChildSpace * 0.5f) / m_RingRadius) * 2.0f;
            float angle = m_StartBufferThreshold;

            m_PowerTravelTime = m_PowerTravelSpeed * Time.deltaTime / 180.0f;
            
            // Each step places one kid at +angle and one at -angle. With start 2, end 180 and
            // 5.73° spacing, that is 32 steps and 64 kids. A start of 0 puts two kids at the same
            // spot.
            while (angle <= m_EndBufferThreshold)
            {
                
                InitKid(angle);
                InitKid(-angle);

                angle += CalculatedChildSpace;
                m_Current_Anim_Index++;
            }

            for (int i = 0; i < m_KidData.Count; i++)
            {
                // Variants that received no kids get no material instance or buffers, and the null
                // checks in UpdateKidAnimationStates and the upload rely on that.
                if (m_KidData[i].m_SpawnTransformList.Count == 0)
                    continue;

                m_KidData[i].m_Material_Instance = new Material(m_KidData[i].m_Material_Default);
                m_KidData[i].m_TransformBuffer = new ComputeBuffer(m_KidData[i].m_SpawnTransformList.Count, System.Runtime.InteropServices.Marshal.SizeOf(typeof(float4x4)));
                m_KidData[i].m_PowerTransferStateBuffer = new ComputeBuffer(m_KidData[i].m_SpawnTransformList.Count, System.Runtime.InteropServices.Marshal.SizeOf(typeof(float4)));
                // A single element of 5 × 4 = 20 bytes holding the draw arguments.
                m_KidData[i].m_ArgsBuffer = new ComputeBuffer(1, m_KidData[i].m_Args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
                m_KidData[i].m_MaterialRuntimeProperties = new MaterialPropertyBlock();
                
                m_KidData[i].m_Args[0] = m_KidData[i].m_Mesh.GetIndexCount(0);
                m_KidData[i].m_Args[1] = (uint)m_KidData[i].m_SpawnTransformList.Count;
                m_KidData[i].m_Args[2] = m_KidData[i].m_Mesh.GetIndexStart(0);
                m_KidData[i].m_Args[3] = m_KidData[i].m_Mesh.GetBaseVertex(0);

                m_KidData[i].m_ArgsBuffer.SetData(m_KidData[i].m_Args);
                m_KidData[i].m_TransformBuffer.SetData(m_KidData[i].m_SpawnTransformList);
                m_KidData[i].m_PowerTransferStateBuffer.SetData(m_KidData[i].m_PowerTransferStateList);
                m_KidData[i].m_MaterialRuntimeProperties.SetBuffer("_PowerTransferStateBuffer", m_KidData[i].m_PowerTransferStateBuffer); 
                m_KidData[i].m_MaterialRuntimeProperties.SetBuffer("_TransformBuffer", m_KidData[i].m_TransformBuffer);
                // The matrix is read only once, here; kid transforms are stored in this object's
                // local space.
                m_KidData[i].m_MaterialRuntimeProperties.SetMatrix("_LocalToWorldMatrix", transform.localToWorldMatrix);

            }
        }

        private void InitKid(float angle)
        {
            // The pair's variation value cycles through m_KidVariationOrdering. On the negative
            // side, values 0 and 1 are swapped, so with the default order the first pair uses
            // value 0 at +angle and 1 at -angle.
            int new_anim_idx = m_Current_Anim_Index % m_KidVariationOrdering.Length;
            new_anim_idx = m_KidVariationOrdering[new_anim_idx];

            if(angle < 0.0f && new_anim_idx <= 1)
            {
                new_anim_idx = (new_anim_idx + 1) % 2;
            }

            int kidDataIndex = 0;
            // Random.Range with ints excludes its maximum. With 10 variants each section is 2
            // wide: values 0 to 2 pick from [2v, 2v+2), and the last value picks from [6, 9),
            // taking one spare variant, so variant 9 is never chosen.
            int anim_section = m_KidData.Count / m_KidVariationOrdering.Length;
            if (new_anim_idx < m_KidVariationOrdering.Length - 1)
            {
                kidDataIndex = UnityEngine.Random.Range(new_anim_idx * (anim_section), (new_anim_idx + 1) * (anim_section) );

            }
            else
            {
                kidDataIndex = UnityEngine.Random.Range(new_anim_idx * (anim_section), Mathf.Min((new_anim_idx + 1) * (anim_section) +1, m_KidData.Count));
            }

            m_KidData[kidDataIndex].m_KidAngles.Add(angle);

            // Rotates the object's backward vector by the angle around world up, so 0° lies
            // directly behind the object at distance m_RingRadius.
            Vector3 spawnpos = transform.position + Quaternion.AngleAxis(angle, Vector3.up) * -transform.forward * m_RingRadius;
            
            // Stores a local-space position with a rotation facing the ring centre and unit scale.
            m_KidData[kidDataIndex].m_SpawnTransformList.Add(Unity.Mathematics.float4x4.TRS(transform.InverseTransformPoint(spawnpos),
                quaternion.LookRotation(Vector3.Normalize(transform.position - spawnpos), Vector3.up), 1.0f));
            // Bounds are grown in world space starting from the default box at the origin, so they
            // also contain the world origin.
            m_KidData[kidDataIndex].m_Bounds.Encapsulate(spawnpos);
            // Adds a zeroed state so this list keeps the same index as m_KidAngles and
            // m_SpawnTransformList.
            m_KidData[kidDataIndex].m_PowerTransferStateList.Add(new float4(0, 0, 0, 0));
        }

        private void OnDisable()
        {
            m_KidVariationOrdering = new int[] { 0, 2, 0, 1 };
            
            for (int kidDataIndex = 0; kidDataIndex < m_KidData.Count; kidDataIndex++)
            {
                if (m_KidData[kidDataIndex].m_TransformBuffer != null)
                {
                    m_KidData[kidDataIndex].m_TransformBuffer.Release();
                    m_KidData[kidDataIndex].m_TransformBuffer = null;
                }

                if(m_KidData[kidDataIndex].m_ArgsBuffer != null)
                {
                    m_KidData[kidDataIndex].m_ArgsBuffer.Release();
                    m_KidData[kidDataIndex].m_ArgsBuffer = null;
                }

                if(m_KidData[kidDataIndex].m_PowerTransferStateBuffer != null)
                {
                    m_KidData[kidDataIndex].m_PowerTransferStateBuffer.Release();
                    m_KidData[kidDataIndex].m_PowerTransferStateBuffer = null;
                }
                m_KidData[kidDataIndex].m_PowerTransferStateList.Clear();
                m_KidData[kidDataIndex].m_KidAngles.Clear();
                m_KidData[kidDataIndex].m_SpawnTransformList.Clear();
                m_KidData[kidDataIndex].m_Bounds = new Bounds();
                m_KidData[kidDataIndex].m_MaterialRuntimeProperties = new MaterialPropertyBlock();
            }
        }

        /// <summary>
        /// Skips everything, drawing included, until the game and main player are ready. The band
        /// rebuild must come before the advance and the state upload, and the upload before
        /// drawing.
        /// </summary>
        private void Update ()
	    {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            SetPowerSequenceFromFillAmount();
            UpdatePowerSequences();
            UpdateKidAnimationStates();
            RenderKids();
	    }

        private void RenderKids()
        {
            for (int kidDataIndex = 0; kidDataIndex < m_KidData.Count; kidDataIndex++)
            {
                //Render Kids
                if (m_KidData[kidDataIndex].m_SpawnTransformList.Count > 0)
                {
                    // One indirect instanced draw per variant; the instance count comes from the
                    // args buffer. Shadows are cast according to m_CastsShadows and are always
                    // received, on layer 0, for every camera, lit by blended light probes.
                    Graphics.DrawMeshInstancedIndirect(
                        m_KidData[kidDataIndex].m_Mesh,
                        0,
                        m_KidData[kidDataIndex].m_Material_Instance,
                        m_KidData[kidDataIndex].m_Bounds,
                        m_KidData[kidDataIndex].m_ArgsBuffer,
                        0,
                        m_KidData[kidDataIndex].m_MaterialRuntimeProperties,
                        m_CastsShadows ? ShadowCastingMode.On : ShadowCastingMode.Off,
                        true, 0, null, LightProbeUsage.BlendProbes
                        );
                }
            }
        }

        private void UpdateKidAnimationStates()
        {
            // Textures change only when the state differs from last frame. A variant without a
            // texture for the new state keeps the previous one.
            if (m_PrevKidState != m_KidState)
            {
                for (int kidDataIndex = 0; kidDataIndex < m_KidData.Count; kidDataIndex++)
                {
                    if (m_KidData[kidDataIndex].m_Material_Instance == null)
                        continue;

                    switch (m_KidState)
                    {
                        case e_KidState.IDLE:

                            if (m_KidData[kidDataIndex].m_AnimMapData_Idle != null)
                            {
                                m_KidData[kidDataIndex].m_Material_Instance.SetTexture("_AnimMap", m_KidData[kidDataIndex].m_AnimMapData_Idle);

                            }
                            break;
                        case e_KidState.REACHING:

                            if (m_KidData[kidDataIndex].m_AnimMapData_Reaching != null)
                            {
                                m_KidData[kidDataIndex].m_Material_Instance.SetTexture("_AnimMap", m_KidData[kidDataIndex].m_AnimMapData_Reaching);

                            }
                            break;
                        case e_KidState.HOLDING:

                            if (m_KidData[kidDataIndex].m_AnimMapData_Holding != null)
                            {
                                m_KidData[kidDataIndex].m_Material_Instance.SetTexture("_AnimMap", m_KidData[kidDataIndex].m_AnimMapData_Holding);
                            }
                            break;
                        default:
                            break;
                    }
                }
                m_PrevKidState = m_KidState;
            }
        }

        /// <summary>
        /// Moves an angle outward by m_PowerTravelSpeed degrees per second and clamps it at 180; at
        /// speed 50 and 0.02 s per frame it gains 1°.
        /// </summary>
        private float TickPowerLeadTime(float currLeadTime)
        {
            // Update the lead travel time
            currLeadTime += m_PowerTravelSpeed * Time.deltaTime;
            currLeadTime = currLeadTime >= 180.0f ? 180.0f : currLeadTime;
            return currLeadTime;
        }

        /// <summary>
        /// Inputs from SetFillAmount, kept until the next call and read every Update. An index
        /// above 0 is cast straight to a Power value.
        /// </summary>
        int inVisualIndex = -1;
        float inFillEnd = 0.0f;
        int outVisualIndex = -1;
        float outFillStart = 0.0f;

        public void SetFillAmount(int _inVisualIndex, float _inFillEnd, int _outVisualIndex, float _outFillStart)
        {
            inVisualIndex = _inVisualIndex;
            inFillEnd = _inFillEnd;
            outVisualIndex = _outVisualIndex;
            outFillStart = _outFillStart;
        }

        private void SetPowerSequenceFromFillAmount()
        {
            m_ActivePowerData.Clear();

            if (inVisualIndex > 0)
            {
                KidGroupCouncil.PowerTransferData powerTransferData = new KidGroupCouncil.PowerTransferData((CommunicationSequence.Power)(inVisualIndex));
                powerTransferData.FollowTime = 0.0f;
                // The incoming band covers 0° to 180 × inFillEnd on both sides, so an inFillEnd of
                // 0.5 reaches kids within 90° of the back.
                powerTransferData.LeadTime = 180.0f * inFillEnd;
                
                m_ActivePowerData.Add(powerTransferData);

            }

            if (outVisualIndex > 0)
            {
                KidGroupCouncil.PowerTransferData powerTransferData = new KidGroupCouncil.PowerTransferData((CommunicationSequence.Power)outVisualIndex);
                // The outgoing band runs from 180 × outFillStart out to 180, so it shrinks toward
                // the far end as outFillStart grows.
                powerTransferData.FollowTime = 180.0f * outFillStart;
                powerTransferData.LeadTime = 180.0f;

                m_ActivePowerData.Add(powerTransferData);
            }
        }

        /// <summary>
        /// Opens a new band when the active power changes and closes the previous band by fixing
        /// its width (Duration) at its current lead angle. It expects the list to still hold that
        /// previous band whenever the previous power is not None.
        /// </summary>
        private void SetPowerSequenceFromCurrentPower(CommunicationSequence.Power activePower)
        {
            if (activePower != CommunicationSequence.Power.None)
            {
                // In this case we need to create a new PowerTransferData instance
                if (m_PrevPowerState != activePower)
                {
                    if (m_PrevPowerState != CommunicationSequence.Power.None)
                    {
                        m_ActivePowerData[m_ActivePowerData.Count - 1].Duration = m_ActivePowerData[m_ActivePowerData.Count - 1].LeadTime;
                    }

                    m_ActivePowerData.Add(new PowerTransferData(activePower));
                }
            }
            else
            {
                // In this case we no longer have an active state, so stop
                if (m_PrevPowerState != CommunicationSequence.Power.None)
                {
                    m_ActivePowerData[m_ActivePowerData.Count - 1].Duration = m_ActivePowerData[m_ActivePowerData.Count - 1].LeadTime;
                }
            }

            // Set the last power state
            m_PrevPowerState = activePower;
        }
        private void UpdatePowerSequences()
        {
            for (int i = 0; i < m_ActivePowerData.Count; i++)
            {
                // Every band's lead advances once per frame, so bands rebuilt from the fill values
                // are also pushed outward by one tick before the kids read them.
                m_ActivePowerData[i].LeadTime = TickPowerLeadTime(m_ActivePowerData[i].LeadTime);

                // Update the follow travel time after we have been stopped
                if (m_ActivePowerData[i].Duration > 0)
                {
                    if (m_ActivePowerData[i].LeadTime < 180.0f)
                    {
                        m_ActivePowerData[i].FollowTime = m_ActivePowerData[i].LeadTime - m_ActivePowerData[i].Duration;
                    }
                    else if (m_ActivePowerData[i].FollowTime < 180.0f)
                    {
                        m_ActivePowerData[i].FollowTime = TickPowerLeadTime(m_ActivePowerData[i].FollowTime);
                    }
                    else
                    {
                        m_ActivePowerData.RemoveAt(i);
                    }
                }
            }

            for (int kidDataIndex = 0; kidDataIndex < m_KidData.Count; kidDataIndex++)
            {
                for (int i = 0; i < m_KidData[kidDataIndex].m_KidAngles.Count; i++)
                {
                    bool found = false;
                    for (int powerDataIndex = 0; powerDataIndex < m_ActivePowerData.Count; powerDataIndex++)
                    {
                        // Need to check each Kid to see if it's within range of the power data

                        if ((m_KidData[kidDataIndex].m_KidAngles[i] <= m_ActivePowerData[powerDataIndex].LeadTime && m_KidData[kidDataIndex].m_KidAngles[i] >= m_ActivePowerData[powerDataIndex].FollowTime) ||
                                (m_KidData[kidDataIndex].m_KidAngles[i] >= -m_ActivePowerData[powerDataIndex].LeadTime && m_KidData[kidDataIndex].m_KidAngles[i] <= -m_ActivePowerData[powerDataIndex].FollowTime))
                        {
                            // A kid matches when its angle lies between follow and lead on the
                            // positive side, or between -lead and -follow on the negative side.
                            // Where bands overlap, the last one in the list wins.
                            float4 newData = m_KidData[kidDataIndex].m_PowerTransferStateList[i];
                            newData.x = m_ActivePowerData[powerDataIndex].LeadTime;
                            newData.y = m_KidData[kidDataIndex].m_KidAngles[i];
                            newData.z = m_ActivePowerData[powerDataIndex].FollowTime;
                            newData.w = (int)m_ActivePowerData[powerDataIndex].Power;
                            m_KidData[kidDataIndex].m_PowerTransferStateList[i] = newData;
                            found = true;
                        }
                    }

                    // Need to reset these Kids to prevent them from keeping data
                    if (!found )
                    {
                        float4 kidData = m_KidData[kidDataIndex].m_PowerTransferStateList[i];
                        kidData = float4.zero;
                        m_KidData[kidDataIndex].m_PowerTransferStateList[i] = kidData;
                    }
                }
                // Uploaded every frame. Variants without the buffer created in Awake are skipped.
                if (m_KidData[kidDataIndex].m_PowerTransferStateBuffer != null)
                    m_KidData[kidDataIndex].m_PowerTransferStateBuffer.SetData(m_KidData[kidDataIndex].m_PowerTransferStateList);
            }
        }
    }
}
