/*
 * Rebuilds a static list of loaded scenes on each read by resolving the stored scene indices
 * through SceneManager.GetSceneAt. Every read returns the same shared list, so a later read clears
 * and refills the list an earlier caller still holds.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
  public class CinemachineSerializer : MonoBehaviour
  {
    #region member variables
    private static List<int> m_SerializeSceneIndices = new List<int>();
    private static List<Scene> m_SerializeScenes = new List<Scene>();
    #endregion

    // --------------------------------------------------------------
    // Function:   SerialisedScenes
    // Purpose:    gets the list of serialised scenes
    // Parameters: N/A
    // Returns:    List<Scene>
    // --------------------------------------------------------------
    public static List<Scene> SerialisedScenes
    {
      get
      {
        // Clearing first stops entries from earlier reads from piling up.
        m_SerializeScenes.Clear();
        for (int i = 0; i < m_SerializeSceneIndices.Count; ++i)
        {
            m_SerializeScenes.Add(SceneManager.GetSceneAt(m_SerializeSceneIndices[i]));
        }
        return m_SerializeScenes;
      }
    }
  }
}
