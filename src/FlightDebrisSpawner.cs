/*
 * Keeps a pool of debris clones flying toward the player's flight area. After m_TimeBeforeDebris
 * seconds it spawns m_SpawnerCount items once. Every later frame, it relaunches inactive items and
 * turns off active ones that lie behind the player and more than 10 units away. Each launch puts
 * an item in a box ahead of the guide's area and aims it at a random point inside the area.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlightDebrisSpawner : MonoBehaviour {

    public float m_SpawnerItemDistance = 100.0f;

    public float m_SpawnerBoundsSize = 10.0f;

    public int m_SpawnerCount = 50;

    public float m_TimeBeforeDebris = 1.0f;

    public GameObject m_CloneItem;

    public FlightGuide m_FlightGuide;

    public bool debug;

    private List<GameObject> m_ClonedItemPool = new List<GameObject>();

    private Bounds m_SpawnerBounds;

    private bool m_SpawnedDebris = false;

    void Update() {
        if(!m_SpawnedDebris && Time.time > m_TimeBeforeDebris) {
            for(int i = 0; i < m_SpawnerCount; i++) {
                InitDebris();
            }

            m_SpawnedDebris = true;
        }

        if(m_SpawnedDebris) {
            ValidateActiveDebris();
        }
    }

    void ValidateActiveDebris() {
        var player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();

        if(player) {
            for(int i = 0; i < m_ClonedItemPool.Count; i++) {
                // Items turned off by the check below are relaunched on the following frame.
                if(m_ClonedItemPool[i] != null && !m_ClonedItemPool[i].activeSelf) {
                    InitDebris(m_ClonedItemPool[i]);
                }
            }

            for(int i = 0; i < m_ClonedItemPool.Count; i++) {
                if(m_ClonedItemPool[i].activeSelf) {
                    Vector3 dir = m_ClonedItemPool[i].transform.position - player.transform.position;
                    dir.Normalize();

                    // Check if this debris is behind the player distance wise and direction
                    if(Vector3.Dot(player.transform.forward, dir) < 0.0f && Vector3.Distance(player.transform.position, m_ClonedItemPool[i].transform.position) > 10.0f) {
                        m_ClonedItemPool[i].SetActive(false);
                    }
                }
            }
        }
    }

    void InitDebris() {
        GameObject fd = null;
        // Reuses the first inactive item, so the pool grows only when every item is active.
        for(int i = 0; i < m_ClonedItemPool.Count; i++) {
            if(!m_ClonedItemPool[i].activeSelf) {
                fd = m_ClonedItemPool[i];
                break;
            }
        }

        if(!fd) {
            fd = GameObject.Instantiate<GameObject>(m_CloneItem);
            fd.transform.parent = transform;
            fd.transform.position = Vector3.zero;
            fd.transform.rotation = Quaternion.identity;
            fd.name = "DebrisObj_" + (m_ClonedItemPool.Count + 1);

            m_ClonedItemPool.Add(fd);
        }

        InitDebris(fd);
    }

    void InitDebris(GameObject cloneItem) {
        cloneItem.SetActive(true);

        var flightPath = m_FlightGuide.Area.GetWorldSpaceBounds();

        // The box centre sits m_SpawnerItemDistance units from the area centre along the guide's
        // last movement; before any movement that direction is zero and the box sits on the area.
        m_SpawnerBounds.center = flightPath.center + m_FlightGuide.FlightPathFrameDiff.normalized * m_SpawnerItemDistance;
        // Width on x matches the area, while y and z are scaled: an area of 4 by 2 by 3 with the
        // default 10 gives a box of 4 by 20 by 30.
        m_SpawnerBounds.size = new Vector3(flightPath.size.x, flightPath.size.y * m_SpawnerBoundsSize, flightPath.size.z * m_SpawnerBoundsSize);

        if(debug) {
            Debug.DrawLine(m_FlightGuide.Area.transform.position, flightPath.center + m_FlightGuide.FlightPathFrameDiff.normalized * m_SpawnerItemDistance, Color.green);
            DebugManager.DrawWireFrameCubeboid(m_SpawnerBounds.center, m_FlightGuide.transform.rotation, m_SpawnerBounds.size, ColourLibrary.Yellow.Dijon, false);
        }

        cloneItem.transform.position = new Vector3(Random.Range(m_SpawnerBounds.min.x, m_SpawnerBounds.max.x),
                                                    Random.Range(m_SpawnerBounds.min.y, m_SpawnerBounds.max.y),
                                                    Random.Range(m_SpawnerBounds.min.z, m_SpawnerBounds.max.z));

        Vector3 targetPoint = new Vector3(Random.Range(flightPath.min.x, flightPath.max.x),
                                        Random.Range(flightPath.min.y, flightPath.max.y),
                                        Random.Range(flightPath.min.z, flightPath.max.z));

        cloneItem.SetActive(true);
        // Each clone needs a FlightDebris component, which gets a unit vector from the spawn point
        // to the target.
        cloneItem.GetComponent<FlightDebris>().Direction = Vector3.Normalize(targetPoint - cloneItem.transform.position);
    }
}
