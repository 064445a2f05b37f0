/*
 * Works in edit mode: when m_Build is ticked, it clones m_CloneItem m_ItemCount times as children
 * and hangs each clone on the ObiRope on this object. Each clone gets physics components if they
 * are missing, a particle index spread along the rope's blueprint, a new path control point and a
 * dynamic particle attachment on this object. Any ObiPinConstraintRotator on a clone is given the
 * rope and the particle index.
 */
using Obi;
using UnityEngine;

[RequireComponent(typeof(ObiRope))]
[ExecuteInEditMode]
public class CloneItemsToRope : MonoBehaviour {

    public bool m_Build = false;
    public int m_ItemCount = 5;
    public GameObject m_CloneItem;
    public float m_Mass = 0.1f;
    public Vector3 m_RopeOffset = Vector3.zero;
    public int m_ParticleBufferToStartEndNode = 10;

    ObiRope m_Rope;


    void Update()
    {
        if(m_Build)
        {

            m_Rope = GetComponent<ObiRope>();

            // Cleared first so the build runs once per tick of the flag, not every frame.
            m_Build = false;
            for (int i = 0; i < m_ItemCount; i++)
            {
                GameObject inst = Instantiate(m_CloneItem);
                inst.name = m_CloneItem.name + "_Clone_" + (i + 1).ToString();
                inst.transform.parent = transform;
                inst.transform.position = Vector3.zero;
                inst.transform.rotation = m_CloneItem.transform.rotation;

                // Only components the prefab lacks are added, so ones set up on m_CloneItem are
                // kept.
                if (inst.GetComponent<Collider>() == null)
                {
                    inst.AddComponent<SphereCollider>().radius = 0.2f;
                }

                if (inst.GetComponent<Rigidbody>() == null)
                {
                    Rigidbody rigidBody = inst.AddComponent<Rigidbody>();
                    rigidBody.mass = m_Mass;
                    rigidBody.drag = 0.1f;
                    rigidBody.angularDrag = 0.05f;
                    rigidBody.useGravity = true;
                }

                if (inst.GetComponent<ObiCollider>() == null)
                {
                    inst.AddComponent<ObiCollider>();
                }

                if (inst.GetComponent<ObiRigidbody>() == null)
                {
                    inst.AddComponent<ObiRigidbody>();
                }

                // Integer division spaces the clones evenly. With 100 active particles and 5
                // items, the step is 100 / 4 = 25, giving 0, 25, 50, 75 and 100; the last equals
                // the count and is pulled back to 99.
                int particleIndex = m_Rope.sourceBlueprint.activeParticleCount / (m_ItemCount - 1) * i;
                if (particleIndex >= m_Rope.sourceBlueprint.activeParticleCount)
                {
                    particleIndex--;
                }

                // The first and last clones are moved inward by the buffer. With a buffer of 10,
                // the indices 0 and 99 become 10 and 89.
                if(i == 0 || i == (m_ItemCount - 1))
                {
                    particleIndex += (i == 0 ? m_ParticleBufferToStartEndNode : -m_ParticleBufferToStartEndNode);
                }

                ObiParticleGroup particleGroup = null;
                // One attachment is added to the rope's own object for every clone, not to the
                // clone.
                ObiParticleAttachment pa = gameObject.AddComponent<ObiParticleAttachment>();




                // Sets this particle's inverse mass from m_Mass, so 0.1 gives 10.
                m_Rope.sourceBlueprint.invMasses[particleIndex] = 1f / m_Mass;

                m_Rope.path.InsertControlPoint(i + 1, m_Rope.sourceBlueprint.positions[particleIndex], Vector3.zero, Vector3.zero, Vector3.one, m_Mass, 0.2f, 1f, 1, Color.white, "clone_" + (i + 1).ToString());

                // Looks for the blueprint group whose name matches the one given to the control
                // point just inserted. If several match, the last one wins.
                for(int j = 0; j < m_Rope.sourceBlueprint.groups.Count; j++)
                {
                    if (m_Rope.sourceBlueprint.groups[j])
                    {
                        if (m_Rope.sourceBlueprint.groups[j].name.Equals("clone_" + (i + 1).ToString()))
                        {
                            particleGroup = m_Rope.sourceBlueprint.groups[j];
                        }
                    }
                }

                particleGroup.particleIndices.Add(particleIndex);


                pa.target = inst.transform;
                pa.particleGroup = particleGroup;
                pa.attachmentType = ObiParticleAttachment.AttachmentType.Dynamic;
                pa.compliance = 0f;
                pa.breakThreshold = float.MaxValue;

                // Add hacky object rotation
                ObiPinConstraintRotator pcr = inst.GetComponent<ObiPinConstraintRotator>();
                if (pcr)
                {
                    pcr.m_Rope = m_Rope;
                    pcr.m_ParticleIndex = particleIndex;
                }

                // Uses the rope's blueprint positions, with m_RopeOffset turned by the clone's
                // rotation.
                inst.transform.localPosition = m_Rope.blueprint.positions[particleIndex] + (inst.transform.rotation * m_RopeOffset);
            }
        }
    }
}
