// Stands in for the Animation Rigging package (UnityEngine.Animations.Rigging.AffineTransform): a translation and a
// rotation, composed as rigid transforms.
namespace UnityEngine.Animations.Rigging
{
    public struct AffineTransform
    {
        public Vector3 translation;
        public Quaternion rotation;

        public AffineTransform(Vector3 t, Quaternion r)
        {
            translation = t;
            rotation = r;
        }

        public void Set(Vector3 t, Quaternion r)
        {
            translation = t;
            rotation = r;
        }

        // The inverse of this transform applied before rhs.
        public AffineTransform InverseMul(AffineTransform rhs)
        {
            Quaternion inverse = Quaternion.Inverse(rotation);
            return new AffineTransform(inverse * (rhs.translation - translation), inverse * rhs.rotation);
        }

        public static AffineTransform operator *(AffineTransform lhs, AffineTransform rhs)
        {
            return new AffineTransform(lhs.translation + lhs.rotation * rhs.translation, lhs.rotation * rhs.rotation);
        }
    }
}
