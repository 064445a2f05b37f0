/*
 * Each frame, turns the object toward the bend of the rope at its particle, eased toward that
 * facing.
 */
using Obi;
using UnityEngine;

public class ObiPinConstraintRotator : MonoBehaviour {

    public ObiRope m_Rope;
    public int m_ParticleIndex;


	void Update () {
		if(m_Rope != null)
        {
            // Needs a neighbour on both sides, so the first and last particles are skipped.
            if(m_ParticleIndex > 0 && m_ParticleIndex < (m_Rope.solver.positions.count - 1))
            {
                Matrix4x4 localToWorldMatrix = m_Rope.solver.transform.localToWorldMatrix;
                Vector3 anchorPoint = localToWorldMatrix * m_Rope.solver.positions[m_ParticleIndex];
                Vector3 anchorPointPrevious = localToWorldMatrix * m_Rope.solver.positions[m_ParticleIndex - 1];
                Vector3 anchorPointNext = localToWorldMatrix * m_Rope.solver.positions[m_ParticleIndex + 1];
                Vector3 dirToPrevious = (anchorPointPrevious - anchorPoint).normalized;
                Vector3 dirToNext = (anchorPointNext - anchorPoint).normalized;
                // The sum of the two unit directions bisects the angle at the particle and points
                // into the bend; on a straight stretch it is near zero.
                Vector3 aimVectorLeft = (dirToPrevious + dirToNext).normalized;
                // Flipped so it never points upward.
                if(Vector3.Dot(aimVectorLeft, Vector3.up) >= 0f)
                {
                    aimVectorLeft = -aimVectorLeft;
                }
                Quaternion rot = Quaternion.LookRotation(aimVectorLeft, Vector3.up);

                // Eases toward the target: at 60 fps, 10 × 1/60 moves about one sixth of the way
                // each frame.
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, 10f * Time.deltaTime);

                Debug.DrawLine(anchorPoint, anchorPoint + aimVectorLeft * 0.25f, Color.green);
            }
        }
	}
}
