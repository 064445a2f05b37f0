/*
 * Holds the outcome of one detection pass: the single path-ahead feature with its distance,
 * height, root point and normal, plus per-hand side-obstacle codes, hit points and normals.
 * FeatureDetectionParameters.DoDetection calls Reset first, fills the fields, then sets IsValid.
 * SheerDropAhead and IsVaultOrMantelAhead return false until IsValid is set.
 */
using UnityEngine;

namespace brivatia
{
    public class FeatureDetectionResults
    {
        public bool IsValid { get; set; }

        public bool SheerDropAhead => IsValid && PathAheadBlockerType == FeatureDetectionResults.eFeatureType.SheerDrop;

        /// <summary>
        /// Indexed by hand, 0 left and 1 right, sized by eHand.Total (2).
        /// UpdateSideObstacleDetection writes -1 for no touch, 0 for a forward hit, 2 for a
        /// diagonal hit and 1 for a sideways hit.
        /// </summary>
        public float[] CurrentSideObstacle = new float[(int)FeatureDetectionParameters.eHand.Total];
        public Vector3[] SideObstacleHitPoint = new Vector3[2];
        public Vector3[] SideObstacleHitNormal = new Vector3[2];

        public enum eFeatureType
        {
            None,
            SheerDrop,
            BlockingWall,
            Mantel,
            Vault,
            VaultWithSheerDrop,
            SlopeAhead,
            UnwalkableGround
        }
        public eFeatureType PathAheadBlockerType { get; set; }
        public float PathAheadBlockerDistance { get; set; }
        public float PathAheadBlockerHeight { get; set; }
        public Vector3 PathAheadBlockerRoot { get; set; }
        public Vector3 PathAheadBlockerNormal { get; set; }
        public float PathAheadSheerDropDistance { get; set; }
        public float PathAheadSheerDropDepthTarget { get; set; }

        // Debug
        public string blockerDetectionDebug = "";
        public string ledgeDetectionDebug = "";

        public bool IsVaultOrMantelAhead()
        {
            // A BlockingWall, slope, drop or unwalkable ground does not count; only Mantel, Vault
            // and VaultWithSheerDrop do.
            return IsValid && (PathAheadBlockerType == eFeatureType.Mantel || PathAheadBlockerType == eFeatureType.Vault || PathAheadBlockerType == eFeatureType.VaultWithSheerDrop);
        }

        /// <summary>
        /// Only validity, type and debug strings are cleared here. Root, normal and side-obstacle
        /// points keep their last values, so read them only when the matching type or side code is
        /// set.
        /// </summary>
        public void Reset()
        {
            IsValid = false;
            PathAheadBlockerType = eFeatureType.None;
            blockerDetectionDebug = "";
            ledgeDetectionDebug = "";
        }

        /// <summary>
        /// Builds a one-line summary, for example "Mantel @ 0.80m Hgt:1.20m [Obstacle-L]". It
        /// returns false when there are no debug strings, the type is None and both side codes are
        /// -1.
        /// </summary>
        public bool GetDebug(FeatureDetectionParameters parameters, out string text)
        {
            text = "";

            if (!string.IsNullOrEmpty(blockerDetectionDebug))
            {
                text += blockerDetectionDebug + " ";
            }
            if (!string.IsNullOrEmpty(ledgeDetectionDebug))
            {
                text += ledgeDetectionDebug + " ";
            }
            if (PathAheadBlockerType != eFeatureType.None)
            {
                text += string.Format("{0} @ {1:0.00}m Hgt:{2:0.00}m", PathAheadBlockerType.ToString(), PathAheadBlockerDistance, PathAheadBlockerHeight);
            }
            if (CurrentSideObstacle[0] != -1)
            {
                text += " [Obstacle-L]";
            }
            if (CurrentSideObstacle[1] != -1)
            {
                text += " [Obstacle-R]";
            }

            return !string.IsNullOrEmpty(text);
        }
    }
}
