/*
 * Defines grid cubes with a type and sub-type, a falling variant that moves under gravity, and a
 * flood fill over a StickyCubeManager grid. The fill starts with StartSearch and then advances
 * through UpdateLoop at most maxIterations cells at a time, so one search can be spread over
 * frames; IsFinished reports when nothing is pending. It gathers cells matching the requested type
 * and sub-type through all eight neighbours and records whether a liquid cell of that type was
 * reached, which ends the search at once.
 */
using UnityEngine;

namespace brivatia
{
    public class StickyCube
    {
        public enum eType
        {
            None,
            Full
        }

        public enum eSubType
        {
            None,
            Liquid,
            Solid
        }

        public eType type = eType.Full;
        public eSubType subType = eSubType.Liquid;

        public void Create(eType _type, eSubType _visuals)
        {
            type = _type;
            subType = _visuals;
        }
    }

    public class StickyCubeDynamic : StickyCube
    {
        protected bool isAlive = true;
        private static Vector3 terminalVelocity = new Vector3(0f, -10f, 0f);
        private static float gravity = 10f;
        private static float killFloor = -17f;

        public Vector3 position;
        public Vector3 direction;

        /// <summary>
        /// Moves by the current velocity first, then bends the velocity toward straight down at 10
        /// units per second, changing it by at most 10 units per second each second. Once y reaches
        /// -17 the cube is flagged for removal and stops updating.
        /// </summary>
        public void OnUpdate(float elapsed)
        {
            if (!isAlive)
            {
                return;
            }

            position += direction * elapsed;
            direction = Vector3.MoveTowards(direction, terminalVelocity, elapsed * gravity);

            if (position.y <= killFloor)
            {
                isAlive = false;
            }
        }

        public bool ToBeRemoved { get { return !isAlive; } }
    }

    public class StickyCubeFloodFill
    {
        /// <summary>
        /// Never changed in the shown code, so the first liquid cell ends every search and
        /// totalLiquidConnections never exceeds 1.
        /// </summary>
        bool allowEarlyOut = true;

        /// <summary>
        /// found and pending span the whole grid. Each cell is visited at most once, so neither
        /// array can overflow. pending is used as a stack, so the fill runs depth-first.
        /// </summary>
        bool[] visited;
        int[] found;
        int totalFound = 0;

        int[] pending;
        int totalPending;

        StickyCubeManager manager;

        StickyCube.eType block;
        StickyCube.eSubType subType;

        int totalLiquidConnections;
        bool triggeredEarlyOut;

        /// <summary>
        /// Allocates fresh arrays for the manager's current grid size, then tests the seed cell,
        /// which is queued only if it matches. A seed outside the grid leaves nothing pending.
        /// </summary>
        public void StartSearch(StickyCubeManager _manager, int x, int y, StickyCube.eType _block, StickyCube.eSubType _subType)
        {
            manager = _manager;
            block = _block;
            subType = _subType;

            int total = manager.cellsX * manager.cellsY;
            visited = new bool[total];
            found = new int[total];
            totalFound = 0;

            pending = new int[total];
            totalPending = 0;

            for (int i = 0; i < total; i++)
            {
                visited[i] = false;
            }

            totalLiquidConnections = 0;
            // triggeredEarlyOut is reset here, so a reused instance does not keep the early-out
            // state of a previous search.
            triggeredEarlyOut = false;
            TestCell(x, y);
        }

        /// <summary>
        /// Row-major offset, or -1 for any cell outside the grid.
        /// </summary>
        private int OffsetId(int x, int y)
        {
            if (x < 0 || x >= manager.cellsX || y < 0 || y >= manager.cellsY)
            {
                return -1;
            }
            
            return y * manager.cellsX + x;
        }

        /// <summary>
        /// Inverse of OffsetId; with cellsX 10, offset 23 gives x 3, y 2.
        /// </summary>
        public void XYFromOffset(int offset, out int x, out int y)
        {
            x = offset % manager.cellsX;
            y = offset / manager.cellsX;
        }

        /// <summary>
        /// Pops and expands up to maxIterations cells; zero or a negative count does nothing.
        /// </summary>
        public void UpdateLoop(int maxIterations)
        {
            while (totalPending > 0 && maxIterations-- > 0)
            {
                int x, y;
                XYFromOffset(pending[--totalPending], out x, out y);
                FloodCell(x, y);
            }
        }

        /// <summary>
        /// Tests the row below, then the same row, then the row above, skipping every test once an
        /// early out has fired.
        /// </summary>
        private void FloodCell(int x, int y)
        {
            if (!triggeredEarlyOut)
            {
                TestCell(x, y - 1);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x - 1, y - 1);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x + 1, y - 1);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x - 1, y);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x + 1, y);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x, y + 1);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x - 1, y + 1);
            }

            if (!triggeredEarlyOut)
            {
                TestCell(x + 1, y + 1);
            }
        }

        /// <summary>
        /// Marks the cell visited even when it is empty or does not match, so it is never tested
        /// again in this search. A liquid cell of the searched type fires the early out before the
        /// match check and clears the pending stack. When the searched sub-type is Liquid, the seed
        /// itself therefore ends the search with nothing found.
        /// </summary>
        private void TestCell(int x, int y)
        {
            int offset = OffsetId(x, y);
            if (offset == -1)
            {
                return;
            }
            if (visited[offset])
            {
                return;
            }

            visited[offset] = true;
            var cell = manager.TryGetCell(x, y);
            if (cell != null)
            {
                if (cell.type == block && cell.subType == StickyCube.eSubType.Liquid)
                {
                    totalLiquidConnections++;
                    if (allowEarlyOut)
                    {
                        triggeredEarlyOut = true;
                        totalPending = 0;
                        return;
                    }
                }
                if (cell.type == block && cell.subType == subType)
                {
                    found[totalFound++] = offset;
                    pending[totalPending++] = offset;
                }
            }
        }

        /// <summary>
        /// Also true straight after an early out.
        /// </summary>
        public bool IsFinished { get { return totalPending == 0; } }

        /// <summary>
        /// Returns the found array itself; only its first totalFound entries belong to this search.
        /// </summary>
        public int GetProgress(out int[] _found, out int pending)
        {
            _found = found;
            pending = totalPending;
            return totalFound;
        }

        /// <summary>
        /// offset must lie inside the grid size used by the last StartSearch.
        /// </summary>
        public bool HasVisited(int offset)
        {
            return visited[offset];
        }

        public bool IsConnectedToLiquid()
        {
            return totalLiquidConnections > 0;
        }
    }

    public class StickyCubeGrid
    {
    }
}
