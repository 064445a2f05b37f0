/*
 * Switches between levels and respawn points using debug inputs. Each child of levelsParent is a
 * level, and each child of that level's SpawnPoints object is a respawn point. On enable it builds
 * the level list, settles on an active level and collects its spawn points. Once the game and
 * player are ready, it caches the player and respawns it at the first point. After that, Jump
 * respawns the player, and the left and right debug inputs step through levels, activating only
 * the chosen one and respawning at its first point.
 */
using UnityEngine;
using brivatia;

public class Dummy_LevelSelector : MonoBehaviour
{
    public GameObject levelsParent;

    int restartIndex;
    Transform playerTransform;
    GameObject[] levels;
    Transform[] targetPoints;
    /// <summary>
    /// tIndex starts at 100 and stays there unless no level is active at enable. The first left or
    /// right step wraps it by modulo: with three levels, a right step gives 101 % 3 = 2.
    /// </summary>
    int tIndex = 100;
    int currentIndex;
    GameObject currentLevel;
    /// <summary>
    /// The field is static, so every selector instance shares the result of the last range check.
    /// </summary>
    static bool indexInRange;
    string playerName = "ent_pc_john_WIP";
    InputControllerSomerville.eTrigger inputType;
    InputControllerSomerville.eControlType leftInput = InputControllerSomerville.eControlType.DebugMenuLeft;
    InputControllerSomerville.eControlType rightInput = InputControllerSomerville.eControlType.DebugMenuRight;
    bool leftInputPressed;
    bool rightInputPressed;

    void OnEnable()
    {
        LogWarning();

        SetLevelsArray();
        FindActiveLevel();
        GetNewTargetPoints();
    }

    void Update()
    {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;

        if (playerTransform == null)
        {
            playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
            RestartJohn(0);
        }

        CheckInput();

        // Jump reuses SetIndex, so the spawn index only moves if left or right is also down.
        // Otherwise, holding Jump respawns the player at the current point every frame, and level
        // stepping is skipped for that frame.
        if (Input.GetButton("Jump"))
        {
            SetIndex(ref restartIndex, targetPoints.Length);
            RestartJohn(restartIndex);
            return;
        }

        if (leftInputPressed || rightInputPressed)
        {
            SetIndex(ref tIndex, levels.Length);

            CheckIndexInRange();

            // Stepping onto the level already shown does nothing, so with a single level, left and
            // right never respawn the player.
            if (indexInRange && tIndex != currentIndex)
            {
                restartIndex = 0;

                SetLevel();
                GetNewTargetPoints();
                RestartJohn(restartIndex);
            }
        }
    }

    void LogWarning()
    {
        Debug.LogWarning(
            "You're using a " + this +
            " component, this is just for AnimTest purposes. Don't use this in a proper build."
        );
    }

    void SetLevelsArray()
    {
        levels = new GameObject[levelsParent.transform.childCount];
        for (int i = 0; i < levelsParent.transform.childCount; i++)
        {
            levels[i] = levelsParent.transform.GetChild(i).gameObject;
        }
    }

    /// <summary>
    /// If several levels are active, the last one wins. If none is active, the first level is
    /// activated.
    /// </summary>
    void FindActiveLevel()
    {
        for (int i = 0; i < levels.Length; i++)
        {
            if (levels[i].activeInHierarchy)
            {
                currentIndex = i;
                currentLevel = levels[i];
            }
        }

        if (currentLevel == null && levels.Length > 0)
        {
            tIndex = 0;
            SetLevel();
        }
    }

    void SetLevel()
    {
        // Make All Levels Inactive
        foreach (GameObject level in levels)
        {
            level.SetActive(false);
        }

        // Activate Target Level By Index
        currentLevel = levels[tIndex];
        currentLevel.SetActive(true);

        // Report, Obviously
        Debug.Log("Debug Level Set to " + (tIndex + 1));

        // Update Current Index
        currentIndex = tIndex;
    }

    void CheckIndexInRange()
    {
        if (tIndex < levels.Length + 1)
            indexInRange = true;
        else
            indexInRange = false;
    }

    public void GetNewTargetPoints()
    {
        // Each level needs a child named SpawnPoints. Its children, in hierarchy order, become the
        // respawn list.
        Transform spawnPointsTransform = currentLevel.transform.Find("SpawnPoints");
        targetPoints = new Transform[spawnPointsTransform.transform.childCount];
        for (int i = 0; i < spawnPointsTransform.childCount; i++)
        {
            targetPoints[i] = spawnPointsTransform.GetChild(i);
        }
    }

    public void RefreshJohnState()
    {
        AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().ResetToSpawnedState();
    }

    /// <summary>
    /// Resets the player entity to its spawned state, then copies position and rotation from spawn
    /// point i. i must be a valid index into targetPoints.
    /// </summary>
    public void RestartJohn(int i)
    {
        RefreshJohnState();
        playerTransform.position = targetPoints[i].position;
        playerTransform.rotation = targetPoints[i].rotation;
    }

    void CheckInput()
    {
        float value;
        leftInputPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(leftInput, out value, inputType);
        rightInputPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(rightInput, out value, inputType);
    }
    
    void SetIndex(ref int i, int arrayLength)
    {
        if (rightInputPressed)
            i++;
        else if (leftInputPressed)
            i--;

        // C# remainder keeps the sign of the dividend, so from an in-range start only -1 can
        // appear, and it wraps to the last index. With a length of 4, stepping left from 0 gives
        // -1 and then 3. arrayLength must be non-zero.
        i %= arrayLength;
        if (i < 0)
        {
            i = arrayLength - 1;
        }
    }

    void SetIndexLevel()
    {
        if (rightInputPressed)
            tIndex++;
        else if (leftInputPressed)
            tIndex--;

        tIndex %= levels.Length;
        if (tIndex < 0)
        {
            tIndex = levels.Length - 1;
        }
    }

    void SetRestartIndex()
    {
        if (rightInputPressed)
            restartIndex++;
        else if (leftInputPressed)
            restartIndex--;

        restartIndex %= targetPoints.Length;
        if (restartIndex < 0)
        {
            restartIndex = targetPoints.Length - 1;
        }

    }
}
