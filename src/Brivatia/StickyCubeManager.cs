using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A wall of sticky sediment cubes: a grid of cellsX by cellsY cells of cellSize on this
    /// transform's local x/y plane, starting at its origin and growing along +x and +y. The bottom
    /// initialLiquidRows rows start as liquid. Characters float in liquid cells and stand on solid
    /// ones; a sculpting tool aimed at the wall solidifies liquid cells (Sculpting), liquefies solid
    /// ones (Melting) or logs the cell it points at (Debug). Solid cells hold to the wall through
    /// liquid: a solid region that a stroke leaves reaching no liquid breaks away and falls.
    /// </summary>
    public class StickyCubeManager : MonoBehaviour
    {
        public enum eMode
        {
            Sculpting,
            Melting,
            Debug,
        }

        [Min(1)] public int cellsX = 32;
        [Min(1)] public int cellsY = 16;
        [Min(0.01f)] public float cellSize = 0.5f;
        [Min(0)] public int initialLiquidRows = 4;
        [Tooltip("Radius, in cells, of the area a sculpting tool changes around its aim point")]
        [Min(0f)] public float brushRadius = 1.5f;
        [Tooltip("How far a sculpting tool can reach along its aim")]
        [Min(0f)] public float toolReach = 20f;

        private static StickyCubeManager _instance;

        public static StickyCubeManager singleton
        {
            get
            {
                return _instance;
            }
        }

        private StickyCube[] cells;
        private CharacterItemSculptingTool interactingTool;
        private eMode interactionMode;
        private readonly List<StickyCubeDynamic> fallingCubes = new List<StickyCubeDynamic>();

        void Awake()
        {
            _instance = this;
            cells = new StickyCube[cellsX * cellsY];
            for (int y = 0; y < Mathf.Min(initialLiquidRows, cellsY); y++)
            {
                for (int x = 0; x < cellsX; x++)
                {
                    var cube = new StickyCube();
                    cube.Create(StickyCube.eType.Full, StickyCube.eSubType.Liquid);
                    cells[y * cellsX + x] = cube;
                }
            }
        }

        void Update()
        {
            foreach (var cube in fallingCubes)
            {
                cube.OnUpdate(Time.deltaTime);
            }
            fallingCubes.RemoveAll(cube => cube.ToBeRemoved);
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// The cube in a cell, or null for an empty cell or one outside the grid.
        /// </summary>
        public StickyCube TryGetCell(int x, int y)
        {
            if (cells == null || x < 0 || y < 0 || x >= cellsX || y >= cellsY)
            {
                return null;
            }
            return cells[y * cellsX + x];
        }

        /// <summary>
        /// True where the cell at the position holds solid sediment.
        /// </summary>
        public bool CanStand(Vector3 position)
        {
            var cube = CellAt(position);
            return cube != null && cube.type == StickyCube.eType.Full && cube.subType == StickyCube.eSubType.Solid;
        }

        /// <summary>
        /// True where the cell at the position holds liquid sediment.
        /// </summary>
        public bool CanFloat(Vector3 position)
        {
            var cube = CellAt(position);
            return cube != null && cube.type == StickyCube.eType.Full && cube.subType == StickyCube.eSubType.Liquid;
        }

        public void StartUserInteraction(CharacterItemSculptingTool tool, eMode mode)
        {
            interactingTool = tool;
            interactionMode = mode;
            OnUpdateInteraction(tool);
        }

        public void EndUserInteraction(CharacterItemSculptingTool tool)
        {
            if (interactingTool == tool)
            {
                interactingTool = null;
            }
        }

        /// <summary>
        /// Works the cells around where the tool's aim meets the wall's plane.
        /// </summary>
        public void OnUpdateInteraction(CharacterItemSculptingTool tool)
        {
            if (tool == null || tool != interactingTool || cells == null)
            {
                return;
            }
            var aim = tool.aimTransform ? tool.aimTransform : tool.transform;
            var origin = transform.InverseTransformPoint(aim.position);
            var direction = transform.InverseTransformDirection(aim.forward);
            if (Mathf.Abs(direction.z) < 1e-5f)
            {
                return;
            }
            var along = -origin.z / direction.z;
            if (along < 0f || along > toolReach)
            {
                return;
            }
            var hit = origin + direction * along;
            var centreX = Mathf.FloorToInt(hit.x / cellSize);
            var centreY = Mathf.FloorToInt(hit.y / cellSize);

            if (interactionMode == eMode.Debug)
            {
                var cube = TryGetCell(centreX, centreY);
                Debug.Log($"StickyCubeManager: cell ({centreX}, {centreY}) is {(cube == null ? "empty" : cube.type + " " + cube.subType)}");
                return;
            }

            var reach = Mathf.CeilToInt(brushRadius);
            var subType = interactionMode == eMode.Sculpting ? StickyCube.eSubType.Solid : StickyCube.eSubType.Liquid;
            var solidified = new List<int>();
            for (int y = centreY - reach; y <= centreY + reach; y++)
            {
                for (int x = centreX - reach; x <= centreX + reach; x++)
                {
                    var cube = TryGetCell(x, y);
                    if (cube == null || cube.type != StickyCube.eType.Full
                        || (x - centreX) * (x - centreX) + (y - centreY) * (y - centreY) > brushRadius * brushRadius)
                    {
                        continue;
                    }
                    if (cube.subType != subType && subType == StickyCube.eSubType.Solid)
                    {
                        solidified.Add(y * cellsX + x);
                    }
                    cube.subType = subType;
                }
            }
            foreach (var offset in solidified)
            {
                BreakAwayIfCutOff(offset % cellsX, offset / cellsX);
            }
        }

        /// <summary>
        /// Searches the solid region of a cell; when it reaches no liquid, its cubes leave the grid
        /// and fall from where they were.
        /// </summary>
        private void BreakAwayIfCutOff(int x, int y)
        {
            if (TryGetCell(x, y) == null)
            {
                return;
            }
            var search = new StickyCubeFloodFill();
            search.StartSearch(this, x, y, StickyCube.eType.Full, StickyCube.eSubType.Solid);
            search.UpdateLoop(cells.Length);
            if (search.IsConnectedToLiquid())
            {
                return;
            }
            int[] found;
            int pending;
            int total = search.GetProgress(out found, out pending);
            for (int i = 0; i < total; i++)
            {
                int cellX, cellY;
                search.XYFromOffset(found[i], out cellX, out cellY);
                var falling = new StickyCubeDynamic();
                falling.Create(StickyCube.eType.Full, StickyCube.eSubType.Solid);
                falling.position = transform.TransformPoint(new Vector3((cellX + 0.5f) * cellSize, (cellY + 0.5f) * cellSize, 0f));
                fallingCubes.Add(falling);
                cells[found[i]] = null;
            }
        }

        private StickyCube CellAt(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            return TryGetCell(Mathf.FloorToInt(local.x / cellSize), Mathf.FloorToInt(local.y / cellSize));
        }
    }
}
