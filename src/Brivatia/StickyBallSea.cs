/*
 * Simulates a row of wave heights along the sea's width and draws the sea as a grid of instanced
 * meshes whose columns are raised by those heights. Each Update advances the waves, sometimes with
 * a random kick, and then draws. The wave arrays are sized once in Start from seaWidth. The
 * manager provides scale, pulse and rotation, and calls OnUserInteract to disturb the surface
 * where balls leave the sea.
 */
using UnityEngine;

namespace brivatia
{
    public class StickyBallSea : MonoBehaviour
    {
        public int ourIndex { get; set; }

        public StickyBallManager manager;

        public float seaScale = 1f;
        public float elementScale = 1f;
        public float waveSmoothTime = 1f;
        public int seaWidth;
        public int seaDepth;

        public Vector2 randomSplashIntervalRange = new Vector2(1f, 4f);

        private float randomSplashTimer = 0f; 

        public Mesh mesh;
        public Material material;

        private float[] waveArray;
        private float[] waveVelocityArray;

        /// <summary>
        /// Horizontal plane through the sea's position; the manager casts aim rays onto it to fix
        /// the aim distance.
        /// </summary>
        public Plane SeaTopPlane()
        {
            return new Plane(Vector3.up, Position);
        }

        /// <summary>
        /// Vertical plane facing Z through the sea's position, onto which the manager projects
        /// input points.
        /// </summary>
        public Plane SeaWallPlane()
        {
            return new Plane(Vector3.forward, Position);
        }

        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            waveArray = new float[seaWidth];
            waveVelocityArray = new float[seaWidth];
        }

        // Update is called once per frame
        public void Update()
        {
            float dt = Time.deltaTime;
            DoUpdate(dt);
            DoRender();
        }

        /// <summary>
        /// Each inner column is driven toward the average height of its two neighbours. The
        /// difference is passed through Utils.RangeToRange with -1..1 and -64..64, velocity is
        /// moved toward that with Utils.ApproachPerFrame using a step of 4 * elapsed, and height
        /// then adds velocity times elapsed.
        /// </summary>
        private void DoUpdate(float elapsed)
        {
            float[] next = new float[seaWidth];

            bool kick = false;
            randomSplashTimer -= elapsed;
            // A random splash comes every 1 to 4 seconds by default, and pressing S forces one.
            if (randomSplashTimer <= 0f)
            {
                randomSplashTimer = Random.Range(randomSplashIntervalRange.x, randomSplashIntervalRange.y);
                kick = true;
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                kick = true;
            }

            if (kick)
            {
                // The kick lands at least two columns from each edge and sets that column's
                // velocity directly, somewhere in -4..4.
                int where = Random.Range(2, waveArray.Length - 2);

                float velocity = Random.Range(-1f, 1f) * 4f;

                waveVelocityArray[where] = velocity;
            }

            for (int i = 1; i < seaWidth - 1; i++)
            {
                float force = (Utils.RangeToRange((waveArray[i - 1] + waveArray[i + 1]) * 0.5f - waveArray[i], -1f, 1f, -64f, 64f));

                waveVelocityArray[i] = Utils.ApproachPerFrame(waveVelocityArray[i], force, 4f * elapsed);

                // The end columns are never simulated and stay 0 in the fresh array.
                next[i] = waveVelocityArray[i] * elapsed + waveArray[i];
            }

            // New heights go into a separate array, so every column this frame reads its
            // neighbours' old heights.
            waveArray = next;
        }

        private void DoRender()
        {
            // The grid is centred horizontally on the sea and reaches seaDepth rows below it.
            Vector3 start = new Vector3(-seaWidth * 0.5f * manager.globalScale * seaScale, -seaDepth * 1f * manager.globalScale * seaScale, 0f);
            Vector3 startPos = transform.position + start;

            int offset = 999;

            const int maxBatchSize = 1000;
            // Batches at most 1000 matrices per draw, shrinking the last array to the remaining
            // count as the manager does.
            int total = seaDepth * seaWidth;
            int left = total;
            int batchSize = 0;
            int maxBatchSize1 = maxBatchSize;
            Matrix4x4[] array = new Matrix4x4[Mathf.Min(maxBatchSize1, Mathf.Max(left, 0))];

            Vector3 tmp = new Vector3(0f, 0f, startPos.z);

            float localScale = manager.globalScale * seaScale;

            for (int i = 0; i < seaWidth; i++)
            {
                float wave = waveArray[i];

                for (int j = 0; j < seaDepth; j++)
                {
                    tmp.x = i * localScale + startPos.x;
                    // Every row in a column is raised by that column's wave height, so the whole
                    // column moves together.
                    tmp.y = j * localScale + startPos.y + wave;

                    float scale = manager.GetThrobScale(offset++) * (seaScale * elementScale);
                    Vector3 scaleVec = new Vector3(scale, scale, scale);

                    array[batchSize++] = Matrix4x4.TRS(tmp, manager.presetRandomRotation(offset), scaleVec);

                    if (batchSize >= array.Length)
                    {
                        Graphics.DrawMeshInstanced(mesh, 0, material, array);

                        left -= batchSize;
                        batchSize = 0;

                        //can't allocate more than this much each frame, so we need to shrink the memory usage
                        int newAlloc = Mathf.Min(maxBatchSize1, left);
                        if (newAlloc != array.Length && newAlloc > 0)
                        {
                            array = new Matrix4x4[newAlloc];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps x to a column counted from the sea's centre; ignoring the random jitter, scale 1
        /// and width 20 put x 3.4 right of centre in column 13. Only inner columns change, and only
        /// when the point lies between the surface and two units below it. The force is added to
        /// the height, not to the velocity.
        /// </summary>
        public void OnUserInteract(Vector3 position, float force)
        {
            position.x += Random.Range(-1f, 1f);
            int closestIndex = (int) ((position.x - transform.position.x) / (manager.globalScale * seaScale)) + seaWidth / 2;

            if (closestIndex > 0 && closestIndex < seaWidth - 1)
            {
                if (position.y <= transform.position.y && position.y >= transform.position.y - 2f)
                {
                    waveArray[closestIndex] += force * 1f;
                }
            }
        }
    }
}
