/*
 * Counts frame time and, each time it reaches timeUntilReset, refreshes the assigned chunk's
 * dynamic states.
 */
using Brivatia;
using UnityEngine;

public class SedimentChunkResetter : MonoBehaviour
{
    public SedimentChunk chunkToReset;

    [Min(0.1f)]
    public float timeUntilReset = 5f;

    private float resetTimer = 0f;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        resetTimer += Time.deltaTime;

        if(resetTimer >= timeUntilReset)
        {
            // Resets to zero rather than subtracting, so any time beyond the threshold is dropped.
            resetTimer = 0f;
            chunkToReset?.RuntimeRefreshDynamicStates();
        }
    }
}
