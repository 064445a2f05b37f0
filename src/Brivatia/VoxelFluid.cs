/*
 * Simulates fluid on a regular voxel grid fitted to an axis-aligned box, and draws it as instanced
 * meshes. Initialise samples child boxes of the solid, fluid, inlet and outlet geometry at each
 * cell centre. From that it builds a flat Cell array stored plane by plane in Y, then row by row
 * in Z, then along X. Each frame OnUpdate handles debug keys and may run one fixed-period step:
 * outlets drain, fluid falls one cell, levels even out sideways, then inlets fill. It then reads
 * player zones that force inlets or outlets open, ticks spawned manipulators and renders. Public
 * helpers let other code query a fluid column or add and remove fluid by world position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace brivatia
{
  /// <summary>
  /// Fluid is counted in whole units per cell. The drop and smoothing passes only move units
  /// between cells, so the total changes only through inlets, outlets, debug keys, Initialise and
  /// the public add and remove helpers.
  /// </summary>
  public class VoxelFluid : RegisteredObject
  {
    //Source data
    public VoxelFluidPhysicsOptions voxelFluidPhysicsOptions;
    public VoxelFluidVisuals voxelFluidVisuals;
    /// <summary>
    /// Each child Transform under these objects is read as a box whose world size is its own
    /// localScale; the root object itself is skipped.
    /// </summary>
    public GameObject solidGeometry;
    public GameObject fluidGeometry;
    /// <summary>
    /// Cells whose centre falls in an inlet or outlet box are recorded by flat offset. The fluid,
    /// inlet and outlet objects are hidden once sampled, while the solid one stays visible.
    /// </summary>
    public GameObject fluidInletsGeometry;
    public GameObject fluidOutletsGeometry;
    /// <summary>
    /// ZoneBase children under these objects force the inlets or outlets open while the player
    /// stands inside one; they are rechecked every frame.
    /// </summary>
    public GameObject inletOpenZones;
    public GameObject outletOpenZones;
    /// <summary>
    /// Seconds into the current inlet on/off cycle, advanced only by fixed physics steps.
    /// </summary>
    private float fluidOnOffTimer = 0;
    public float fluidOnPeriod = 4; //How Long the fluid is on for
    public float fluidOffPeriod = 4; //How long fluid is off before it turns back on
    //General sim
    public ShapeCuboid volume; //Physical volume size in world space
    /// <summary>
    /// Toggled by F5 and F10; while it is false, neither the fixed steps nor the inlet timer
    /// advance.
    /// </summary>
    private bool fluidPhysicsActive = true;
    //Active sim data
    private List<int> fluidInlets = new List<int>();
    /// <summary>
    /// Flat cell offsets, appended by Initialise in storage order.
    /// </summary>
    private List<int> fluidOutlets = new List<int>();
    /// <summary>
    /// globalResolution is cells per world unit; each rate is in units per second and is truncated
    /// to whole units per fixed step.
    /// </summary>
    private VoxelFluidPhysicsOptions physicalOptions { get { return voxelFluidPhysicsOptions;}}
    private VoxelFluidVisuals visualOptions { get { return voxelFluidVisuals; } }

    //Rendering
    private InstancedGeometryRenderer fullCellFluidRenderer;
    /// <summary>
    /// Indexed by height step 0 to totalCellHeightScales-1; entry i draws cells holding roughly
    /// i/total of a full cell.
    /// </summary>
    private InstancedGeometryRenderer[] flatCellFluidRenderers;
    private InstancedGeometryRenderer[] pourCellFluidRenderers;
    private InstancedGeometryRenderer[] frozenCellFluidRenderers;
    /// <summary>
    /// Vertical shift added to a flat mesh's cell centre so its thinner slab sits low in the cell,
    /// one per height step.
    /// </summary>
    private float[] cellScalesHeightOffsets;
    /// <summary>
    /// X shift for pour and frozen meshes per height step; Initialise sets every entry to zero.
    /// </summary>
    private float[] cellScalesCentreOffsets;

    //Grid
    private Vector3 worldCellSize;
    /// <summary>
    /// Counts are truncated from worldCellSize, so a box 2.6 units wide at resolution 4 holds 10
    /// cells, not 10.4.
    /// </summary>
    private int cellsX;
    private int cellsY;
    private int cellsZ;
    /// <summary>
    /// Cells in one horizontal plane; adding it to an offset moves one cell up, and subtracting it
    /// moves one cell down.
    /// </summary>
    private int cellsPerPlaneY;
    /// <summary>
    /// Offsets and matching relative positions for a 16-cell cube, ordered by distance. They are
    /// built against the current grid width, so they only fit the grid they were built for.
    /// </summary>
    private int[] unrolledCubeCentreOffsets;
    private IntPos[] unrolledCubeCentrePositions;
    /// <summary>
    /// Flat grid with offset = y*cellsPerPlaneY + z*cellsX + x. Cell is a struct, so changes must
    /// be written through this array and not through a local copy.
    /// </summary>
    private Cell[] cells;

    /// <summary>
    /// Cleared and recomputed each frame in DoTestUpdate, which runs after the physics step, so a
    /// step sees the previous frame's values.
    /// </summary>
    private bool forceInletsOpen;
    private bool forceOutletsOpen;

    public override bool DoRegister(bool register)
    {
      return RegisteredObjectManagerSingleton<VoxelFluid>.Register(this, register);
    }

    public List<VoxelFluidManipulator> availableManipulators = new List<VoxelFluidManipulator>();
    /// <summary>
    /// Live instances spawned by DoSpawnManipulator; UpdateManipulators removes and destroys each
    /// one once it is finished.
    /// </summary>
    private List<VoxelFluidManipulator> activeManipulators = new List<VoxelFluidManipulator>();
    /// <summary>
    /// When set, shows the summed fluid and the count of FluidSpace cells each frame.
    /// </summary>
    public UnityEngine.UI.Text debugUI;
    /// <summary>
    /// Builds the grid once at start; OnUpdate also rebuilds it while cells is still null.
    /// </summary>
    void Start()
    {
      Initialise();
    }


    public bool IsInside(Vector3 worldPosition)
    {
      return volume.IsInside(worldPosition, false, false);
    }

    //Find the column of fluid
    public bool FindFluidColumn(Vector3 worldPosition, out float worldFloorY, out float fluidDepth)
    {
      // Returns the world Y of the top face of the nearest solid cell at or below worldPosition.
      // It also returns the depth, in world units, of the run of more-than-half-full cells resting
      // on that cell. Outside the grid it returns false with both outputs zero.
      int cell_x, cell_y, cell_z;

      if (CalcCellLocation(worldPosition, out cell_x, out cell_y, out cell_z))
      {
        // Half a cell in world units; CalcWorldY gives a cell's centre, so adding hs gives its top
        // face.
        float hs = 0.5f / physicalOptions.globalResolution;
        int offset = CalcCellOffset(cell_x, cell_y, cell_z);

        worldFloorY = 0;
        //Scan for fluid starting from our cell
        int floor = -1; //If we find fluid this is the floor

        // Walks down the column one plane per step until it meets a solid cell. If there is none,
        // floor stays -1, and worldFloorY then works out to the volume's bottom face: the centre
        // of cell -1 plus half a cell.
        for (var i = cell_y; i >= 0; i--)
        {
          if(cells[offset].IsSolid)
          {
            floor = i;
            break; //found solid, floor now + 1
          }
          offset -= cellsPerPlaneY;
        }

        //if it wasn't found that means the volume is too short vertically
        if (floor >= cellsY)
        {
          fluidDepth = 0;
          worldFloorY = CalcWorldY(cellsY - 1) + hs;
          return false;
        }

        //just below top, then we didn't find fluid in this chain.
        //Convert bounds into world space..
        worldFloorY = CalcWorldY(floor) + hs;

        fluidDepth = 0;
        //We know we hit a floor in the cell column so we want to scan upwards, we should already be technically know we are at floor+1
        offset = CalcCellOffset(cell_x, floor + 1, cell_z);
        // Counts cells with CanBeFloatedIn upward from the floor. The first cell at or below half
        // full ends the run, even if fuller cells lie above it.
        for (var i = floor+1; i < cellsY; i++)
        {
          if (!cells[offset].CanBeFloatedIn)
            break;

          fluidDepth++;
          offset += cellsPerPlaneY;
        }

        // Converts cells to world units: 3 cells at resolution 4 give 0.75.
        fluidDepth /= physicalOptions.globalResolution;
        return true;
      }

      worldFloorY = 0;
      fluidDepth = 0;
      return false;
    }
    private static bool tooMuchFluidHit = false;

    /// <summary>
    /// Reads the player position to set the forced inlet and outlet flags and handles the Delete, F
    /// and M test keys. It does nothing until the game and main player are ready.
    /// </summary>
    void DoTestUpdate(float elapsed)
    {
      if (!AppManagerSomerville.IsGameAndMainPlayerReady)
        return;

      // Both flags are cleared first, so they hold only while the player is inside a zone this
      // frame.
      forceInletsOpen = false; forceOutletsOpen = false;
      if (AppManagerSomerville.IsGameAndMainPlayerReady)
      {
        Vector3 pos = brivatia.AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
        if(inletOpenZones)
        {
          // Inlet zones are tested whether or not the component is enabled; outlet zones below
          // skip disabled ones.
          foreach (ZoneBase zone in inletOpenZones.GetComponentsInChildren<ZoneBase>())
          {
            if (zone.IsInside(pos))
              forceInletsOpen = true;
          }
        }
        if (outletOpenZones)
        {
          foreach (ZoneBase zone in outletOpenZones.GetComponentsInChildren<ZoneBase>())
          {
            if (zone.enabled == false)
              continue;
            if (zone.IsInside(pos))
              forceOutletsOpen = true;
          }
        }
        if (Input.GetKey(KeyCode.Delete))
        {
          // Holding Delete empties every unfrozen fluid cell whose centre lies within 3 units of
          // the player, every frame the key is held.
          RemoveFluidSphere(pos, 3);
        }
        if (Input.GetKey(KeyCode.F))
        {
          // Holding F adds one full cell's worth (256 units) around a point 5 units above the
          // player, every frame.
          FillFromCentre(pos + new Vector3(0, 5f, 0), 256);
        }
        int manip_x, manip_y, manip_z;
        // Spawns only the first listed manipulator, and only when the point a quarter unit above
        // the player lies in the grid; the cell coordinates are not used afterwards.
        if (Input.GetKeyDown(KeyCode.M) && CalcCellLocation(pos + new Vector3(0, 0.25f, 0), out manip_x, out manip_y, out manip_z) && availableManipulators.Count > 0)
        {
          DoSpawnManipulator(availableManipulators[0], pos);
        }
      }
    }

    /// <summary>
    /// Physics runs before DoTestUpdate refreshes the zone flags, and rendering comes last so it
    /// shows this frame's step and any test-key changes.
    /// </summary>
    public override void OnUpdate(float elapsed)
    {
      base.OnUpdate(elapsed);

      // R rebuilds the grid from the source geometry and discards all current fluid.
      if (cells == null || Input.GetKeyDown(KeyCode.R))
        Initialise();
      // Holding W sets one cell near the top corner full each frame; with right Shift also held,
      // the cell is jittered.
      if (Input.GetKey(KeyCode.W))
        DebugAddFluid(Input.GetKey(KeyCode.RightShift) ? true : false);
      if (Input.GetKeyDown(KeyCode.F5))
      {
        // F5 toggles continuous physics and cancels single-step mode.
        fluidPhysicsActive = !fluidPhysicsActive;
        singleStep = false;
      }
      if (Input.GetKeyDown(KeyCode.F10))
      {
        // F10 runs UpdatePhysics for this one frame, and physics is switched off again below.
        // Repeated presses therefore only add frame time to the fixed-step timer until a step
        // fires.
        singleStep = true;
        fluidPhysicsActive = true;
      }

      if (fluidPhysicsActive)
      {
        UpdatePhysics(elapsed);
      }

      if (singleStep)
      {
        fluidPhysicsActive = false;
      }

      if (debugUI)
      {
        int amount = 0;
        int hits = 0;
        // Sums only FluidSpace cells, so the nominal 256 units in solid cells are left out; frozen
        // fluid is counted.
        for (var i = 0; i < cells.Length; i++)
        {
          if (cells[i].type == Cell.eType.FluidSpace)
          {
            amount += cells[i].fluid;
            hits++;
          }
        }

        string str = string.Format("Fluid = {0}  Fluid Cells {1}",amount,hits);
        debugUI.text = str;
      }

      DoTestUpdate(elapsed);
      UpdateManipulators(elapsed);
      DoRender();
    }

    /// <summary>
    /// Same layout as CalcCellOffset, with no bounds check.
    /// </summary>
    int GetOffset(int x, int y, int z)
    {
      return cellsPerPlaneY * y + cellsX * z + x;
    }

    /// <summary>
    /// Targets the cell at the maximum x, y and z. Random mode steps back 0 to 3 cells in x and 0
    /// to 3 rows in z. The chosen cell is forced to FluidSpace and made full, even if it was solid.
    /// </summary>
    void DebugAddFluid(bool random)
    {
      int offset = GetOffset((int)(worldCellSize.x - 1),(int)(worldCellSize.y-1), (int)(worldCellSize.z)-1);

      if (random)
      {
        offset -= UnityEngine.Random.Range(0,4); //Slightly randomise where stream is
        offset -= UnityEngine.Random.Range(0,4) * (int)worldCellSize.x; 
      }
      cells[offset].type = Cell.eType.FluidSpace;
      cells[offset].fluid = Cell.MaxFluidPerCell;
    }
    //Pos is overall position in world space
    //items are the parent followed by the boxes to test against
    bool IsWithin(Vector3 position, Transform[] items)
    {
      //First one is parent, ignore
      for (int i = 1; i < items.Length; i++)
      {
        Transform testT = items[i];
        // Moves the point into the box's frame using the box's world rotation and position, then
        // compares it against half of localScale on each axis.
        Vector3 localPos = Quaternion.Inverse(testT.rotation) * (position - testT.position);
        if (Mathf.Abs(localPos.x) <= (testT.localScale.x * 0.5f) &&
          (Mathf.Abs(localPos.y) <= (testT.localScale.y * 0.5f)) &&
          (Mathf.Abs(localPos.z) <= (testT.localScale.z * 0.5f)))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Rebuilds the cell grid and every renderer from the current volume, options and source
    /// geometry. It must run before any other grid method. PreCalcCubeOffsets is called last
    /// because its offsets depend on the cellsX and cellsPerPlaneY values set here.
    /// </summary>
    void Initialise()
    {
      // CELLS ARE PROCESSED IN ORDER Y-Z-X
      worldCellSize = volume.transform.localScale * physicalOptions.globalResolution;
      cellsX = (int)worldCellSize.x; // x cells = x decimals outwards from centre
      cellsY = (int)worldCellSize.y; // y cells = y decimals from ground up
      cellsZ = (int)worldCellSize.z;
      cellsPerPlaneY = cellsX * cellsZ;
      Transform[] solidItems = null;
      Transform[] fluidItems = null;
      Transform[] fluidInletsItems = null;
      Transform[] fluidOutletsItems = null;

      // GetComponentsInChildren includes the root's own Transform, which IsWithin skips as element
      // 0.
      if (solidGeometry) solidItems = solidGeometry.GetComponentsInChildren<Transform>();
      if (fluidGeometry) { fluidItems = fluidGeometry.GetComponentsInChildren<Transform>(); fluidGeometry.SetActive(false); }
      if (fluidInletsGeometry) { fluidInletsItems = fluidInletsGeometry.GetComponentsInChildren<Transform>(); fluidInletsGeometry.SetActive(false); }
      if (fluidOutletsGeometry) { fluidOutletsItems = fluidOutletsGeometry.GetComponentsInChildren<Transform>(); fluidOutletsGeometry.SetActive(false); }

      int cells_x = (int)worldCellSize.x;// x cells = x decimals outwards from centre
      int cells_z = (int)worldCellSize.z;
      int cells_y = (int)worldCellSize.y; // y cells = y decimals from ground up
      int totalCells = cells_x * cells_y * cells_z;
      cells = new Cell[totalCells];
      fluidInlets.Clear();
      fluidOutlets.Clear();

      int offset = 0;

      for (int y = 0; y < cells_y; y++)
      {
        for (int z = 0; z < cells_z; z++)
        {
          for (int x = 0; x < cells_x; x++)
          {
            bool isSolid = false;
            bool isFluid = false;
            // Solid wins over fluid where boxes overlap. Inlet and outlet membership is tested
            // separately, so an inlet cell can also be solid or prefilled.
            if ((solidItems != null) && IsWithin(CalcWorldLocation(x, y, z), solidItems))
              isSolid = true;
            else
            if ((fluidItems != null) && IsWithin(CalcWorldLocation(x, y, z), fluidItems))
              isFluid = true;
            if ((fluidInletsItems != null) && IsWithin(CalcWorldLocation(x, y, z), fluidInletsItems))
            {
              fluidInlets.Add(offset);
            }
            if ((fluidOutletsItems != null) && IsWithin(CalcWorldLocation(x, y, z), fluidOutletsItems))
            {
              fluidOutlets.Add(offset);
            }

            Cell.eType newType = Cell.eType.FluidSpace;
            int defFluidAmount = 0; // how much fluid starts in it

            // Solid cells are given a full fluid count; the drop and smoothing passes skip any
            // cell that is not FluidSpace, so that count stays put.
            if (isSolid)
            {
              newType = Cell.eType.Solid;
              defFluidAmount = Cell.MaxFluidPerCell;
            }
            else
            {
              newType = Cell.eType.FluidSpace;
              defFluidAmount = isFluid ? Cell.MaxFluidPerCell : 0;
            }
            cells[offset].type = newType;
            cells[offset].fluid = defFluidAmount;

            offset++;
          }
        }
      }

      Vector4 offsetY = new Vector4(0, 0, 0, 1);

      // Cell edge length in world units: resolution 4 gives 0.25.
      float multiplier = 1.0f / physicalOptions.globalResolution;
      float new_size =  visualOptions.renderScale * multiplier;
      Vector3 full_cell_scale = new Vector3(new_size, new_size, new_size);

      // Create the full-cell renderer
      fullCellFluidRenderer = new InstancedGeometryRenderer();
      fullCellFluidRenderer.Initialise(visualOptions.fullCellMesh, visualOptions.fullCellMaterial);

      // Full cells use a uniform cube of renderScale/resolution, multiplied by fullCellScale.
      Matrix4x4 default_trans = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, full_cell_scale * visualOptions.fullCellScale);

      fullCellFluidRenderer.SetDefaultMatrix(default_trans);

      cellScalesHeightOffsets = new float[visualOptions.totalCellHeightScales];
      cellScalesCentreOffsets = new float[visualOptions.totalCellHeightScales];

      //NORMAL CELL, FLOW CELL, POUR CELL
      flatCellFluidRenderers = new InstancedGeometryRenderer[visualOptions.totalCellHeightScales];
      pourCellFluidRenderers = new InstancedGeometryRenderer[visualOptions.totalCellHeightScales];
      frozenCellFluidRenderers = new InstancedGeometryRenderer[visualOptions.totalCellHeightScales];

      for (int i = 0; i < visualOptions.totalCellHeightScales; i++)
      {
        //Normal cell, when not pouring and not fully filled
        flatCellFluidRenderers[i] = new InstancedGeometryRenderer();
        flatCellFluidRenderers[i].Initialise(visualOptions.flatCellMesh, visualOptions.flatCellMaterial);
      
        pourCellFluidRenderers[i] = new InstancedGeometryRenderer();
        pourCellFluidRenderers[i].Initialise(visualOptions.pourCellMesh, visualOptions.pourCellMaterial);

        frozenCellFluidRenderers[i] = new InstancedGeometryRenderer();
        frozenCellFluidRenderers[i].Initialise(visualOptions.frozenCellMesh, visualOptions.frozenCellMaterial);

        //Now calc its scale
        Vector3 scale = full_cell_scale;
        // Flat slab height grows linearly with the step, plus half a step so that step 0 is still
        // visible. With renderScale 1, resolution 4 and 8 steps, step 4 gives 0.25*4/8 + 0.5/8 =
        // 0.1875.
        scale.y = new_size * i / visualOptions.totalCellHeightScales;
        scale.y += 0.5f / visualOptions.totalCellHeightScales; //make sure a tad bit more then min size to be visible

        // Continuing that example: 0.8125*0.25*0.5 - 0.75*0.1875*0.5 = 0.1015625 - 0.0703125 =
        // 0.03125, stored as -0.03125 to lower the slab. This uses the height before flatCellScale
        // is applied.
        float hOffset = (1 - scale.y) * multiplier * 0.5f; //move it down to end right before the stable fluid level
        hOffset -= (1 - multiplier) * scale.y * 0.5f; //remove from the 'free space'
        cellScalesHeightOffsets[i] = -hOffset;
        flatCellFluidRenderers[i].SetDefaultMatrix(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale * visualOptions.flatCellScale));

        scale = full_cell_scale;
        // The cube root of the fill fraction gives the edge of a cube with matching volume. X and
        // z use that edge times pourCellScale, while y is then reset to pourCellScale.y*new_size,
        // so pour meshes keep a fixed height.
        float volume = (float)System.Math.Pow(((float)i / visualOptions.totalCellHeightScales) + (0.5f / visualOptions.totalCellHeightScales), 1.0f / 3.0f); //volume scale
        volume *= new_size;

        scale.x = volume;
        scale.z = volume;
        scale.y = volume;

        scale.x *= visualOptions.pourCellScale.x;
        scale.y *= visualOptions.pourCellScale.y;
        scale.z *= visualOptions.pourCellScale.z;
        scale.y = visualOptions.pourCellScale.y * new_size;
        cellScalesCentreOffsets[i] = 0;

        pourCellFluidRenderers[i].SetDefaultMatrix(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale));
        // Frozen cells reuse the pour shape at each step.
        frozenCellFluidRenderers[i].SetDefaultMatrix(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale));
      }
      // Must follow the grid counts set above; the offsets are baked for this grid width.
      PreCalcCubeOffsets(16);
    }

    //Operates to move fluid down in single direction
    //Cells can potentially put it back to where it came from
    //but it is operating in line with gravity
    //So collisions won't be fixed by this, but they will be smoothed out
    // logic as function of vertical positions
    void UpdateFluidDrop(float elapsed)
    {
      int x = (int)worldCellSize.x;
      int z = (int)worldCellSize.z;
      int y = (int)worldCellSize.y;

      int sourceIndex = 0;//Always bottom up
      int destIndex = -x * z;//Always the cell below, gravity.

      // With reverseOrder false, planes run bottom up and both indices advance together. Fluid
      // that has just arrived in a plane is not moved again, so fluid falls at most one cell per
      // fixed step.
      bool reverseOrder = false;
      // Truncated to whole units: a rate of 1000 with a 0.02 step moves 20 units, and any product
      // under 1 moves nothing.
      int fluidToMove = (int)(elapsed * physicalOptions.fluidRateDownPerSecond);
      for (int i = 0; i < y; i++)
      {
        int xyPlaneIndex = reverseOrder ? y - i - 1 : i;

        if (reverseOrder)
        {
          sourceIndex = xyPlaneIndex * (x * z);
          destIndex = sourceIndex - (x * z);
        }
        for (int z_i = 0; z_i < z; z_i++)
        {
          for (int x_i = 0; x_i < x; x_i++)
          {

            //Move between the from cell and correct adjacent cell
            if (cells[sourceIndex].type == Cell.eType.FluidSpace)
            {
              // A frozen cell holds its fluid and counts down one per fixed step; this is the only
              // place frozenTimer decreases.
              if (cells[sourceIndex].frozenTimer > 0)
              {
                cells[sourceIndex].frozenTimer--;
              } else
              if (cells[sourceIndex].fluid > 0)
              {
                int transfer_amount = 0;
                // Plane 0 has no cell below it, and destIndex is negative there, so that plane is
                // skipped.
                if (xyPlaneIndex > 0)
                  transfer_amount = cells[destIndex].CanAddFluid(fluidToMove);  
                
                if (transfer_amount > 0)
                {
                  // CanAddFluid caps the transfer by the room below (0 for solid or full cells);
                  // this line caps it by what the source holds.
                  transfer_amount = Mathf.Min(transfer_amount, cells[sourceIndex].fluid);

                  cells[sourceIndex].RemoveFluid(transfer_amount);
                  cells[destIndex].AddFluid(transfer_amount);
                }
              }
            }
            sourceIndex++;
            destIndex++;
          }
        }
      }
    }

    /// <summary>
    /// Runs at most one fixed step per call, however much time has built up. The remainder carries
    /// over, so long frames leave a backlog that is worked off one step per frame.
    /// </summary>
    void UpdatePhysics(float elapsed)
    {
      fixedFluidUpdateTimer += elapsed;
      if (fixedFluidUpdateTimer >= physicalOptions.fixedFluidUpdatePeriod)
      {
        fixedFluidUpdateTimer -= physicalOptions.fixedFluidUpdatePeriod;
        DoFixedPhysicsUpdate(physicalOptions.fixedFluidUpdatePeriod);
      }
    }

    float fixedFluidUpdateTimer = 0;
    /// <summary>
    /// Outlets drain before the drop and smoothing passes, and inlets add last, so new inlet fluid
    /// first moves on the next step.
    /// </summary>
    void DoFixedPhysicsUpdate(float elapsed)
    {
      UpdateOutlets(elapsed);
      UpdateFluidDrop(elapsed);
      SmoothWater(elapsed);
      UpdateInlets(elapsed);
    }

    /// <summary>
    /// Inlets add fluid while the timer is below fluidOnPeriod, stay shut until it passes on plus
    /// off, then restart. With 4 and 4 they are open for 0 to 4 s and shut for 4 to 8 s. Forcing
    /// them open pins the timer at 0.
    /// </summary>
    void UpdateInlets(float elapsed)
    {
      fluidOnOffTimer += elapsed;
      if (forceInletsOpen)
        fluidOnOffTimer = 0;

      if (fluidOnOffTimer < fluidOnPeriod)
      {
        // Each inlet gets the same truncated amount, capped by its room; an inlet on a solid cell
        // has no room and gets nothing.
        int amount = (int)(physicalOptions.fluidInletRate * elapsed);
        for (int i = 0; i < fluidInlets.Count; i++)
        {
          int offset = fluidInlets[i];
          cells[offset].AddFluid(Mathf.Min(cells[offset].FluidRoomAvailable, amount));
        }
      }

      if (fluidOnOffTimer > (fluidOnPeriod + fluidOffPeriod))
        fluidOnOffTimer = 0;
    }

    /// <summary>
    /// Drains only while the player forces outlets open. RemoveFluid has no type or frozen check,
    /// so the amount is capped here by current fluid alone.
    /// </summary>
    void UpdateOutlets(float elapsed)
    {
      if (!forceOutletsOpen)
        return;

      int amount = (int)(physicalOptions.fluidOutletRate * elapsed);
      for (int i = 0; i < fluidOutlets.Count; i++)
      {
        int offset = fluidOutlets[i];
        cells[offset].RemoveFluid(Mathf.Min(cells[offset].fluid, amount));

      }
    }

    /// <summary>
    /// Caps each sideways transfer at elapsed*fluidRateAlongPerSecond units, truncated. If that is
    /// 0, the whole pass is skipped; otherwise planes run bottom up.
    /// </summary>
    void SmoothWater(float elapsed)
    {
      int cells_Y = (int)worldCellSize.y;
      int max = (int)(elapsed * physicalOptions.fluidRateAlongPerSecond);
      if (max == 0)
        return;

      for (int y = 0; y < cells_Y; y++)
      {
        SmoothWaterPlane(elapsed, y, max);
      }
    }

    //y is which y level to do smoothing out, lineTotal is length,
    void SmoothCellValues(int y, int lineTotal, int startIndex, int step, int maxChange)//flowChange & walls needed for value changing
    {

      // index and cellBelow start one step back because both advance before use, and the loop
      // handles lineTotal-1 neighbouring pairs. cellBelow is negative on plane 0 but is only read
      // when y > 0.
      int index = startIndex - step;
      int cellBelow = index - cellsPerPlaneY;
      for (int procIndex = 0; procIndex < lineTotal-1; procIndex++)
      {
        cellBelow  += step;
        index      += step;

        // Both cells in the pair must be unfrozen FluidSpace; a solid or frozen cell blocks any
        // exchange for that pair.
        if(cells[index].type != Cell.eType.FluidSpace)
          continue;
        if(cells[index].frozenTimer > 0)
          continue;
        int val = cells[index].fluid;

        //The next cell along the line
        int runningIndex = index + step;

        if(cells[runningIndex].type != Cell.eType.FluidSpace)
          continue;
        if(cells[runningIndex].frozenTimer > 0)
          continue;

        int compareVal = cells[runningIndex].fluid;

        if (val == 0 && compareVal == 0)
          continue;

        // diff < 0 means this cell holds more, so fluid moves forward along the line; diff > 0
        // moves fluid back into this cell.
        int diff = compareVal - val;

          //walls for reducing the flow
        if (y > 0) //only need to check walls for raised cells
        {
              //only lower it if we are flowing away from a wall,
          if (diff < 0) //and it is less than us, otherwise raising in direction of wall
          {
            if (!cells[cellBelow].IsFullOrSolid)
              continue; //no wall behind this cell, so we are free to flow
          } else //moving towards us
          {
                //Only change height IF there is a wall next, otherwise trickle becomes way too constant.
            if (!cells[cellBelow + step].IsFullOrSolid)
              continue;
          }
        }

        // Differences of 0 or 1 are left alone, so a single odd unit does not bounce back and
        // forth.
        int flowC = (diff < 0) ? -diff : diff;

          //get an average
        if (flowC > 1)
        {
          // Moves half the gap, capped: 200 and 100 units with a cap of 30 give a change of 30,
          // leaving 170 and 130. Pairs are updated in place, so later pairs in the same line see
          // the new values.
          int change = Mathf.Min(flowC / 2, maxChange); //clamped at a set speed per second

          if (diff < 0)
            change = -change;

          cells[index].fluid += change;
          cells[runningIndex].fluid -= change;
        }
      }
    }

    /// <summary>
    /// Smooths every row along x first (step 1), then every column along z (step cellsX), all in
    /// place.
    /// </summary>
    void SmoothWaterPlane(float elapsed, int y, int maxFlow)
    {
      int cells_X = (int)worldCellSize.x;
      int cells_Z = (int)worldCellSize.z;

      int one_plane = cells_X * cells_Z * y;
      int start = one_plane;
      //Do Parallel first
      for (int i = 0; i < cells_Z; i++)
      {
        SmoothCellValues(y, cells_X, start, 1, maxFlow);
        start += cells_X;
      }

      start = one_plane;
      for (int i = 0; i < cells_X; i++)
      {
        SmoothCellValues(y, cells_Z, start, cells_X, maxFlow);
        start += 1;
      }
    }

    /// <summary>
    /// Writes the same TRS matrix into every slot.
    /// </summary>
    void PreFillMatrixArray(Matrix4x4[] matrices, Vector3 position, Quaternion rotation , Vector3 scale)
    {
      for (int i = 0; i < matrices.Length; i++)
      {
        matrices[i] = Matrix4x4.TRS(position,rotation,scale);
      }
    }

    //Convert a vertical cell to its world space 'floor' at the fullness level based cut level
    float CalcWorldY(int cellY)
    {
      // Gives the centre height of plane cellY: the volume bottom plus half a cell plus cellY
      // cells.
      return (volume.transform.position.y - volume.transform.localScale.y * 0.5f) + 0.5f / physicalOptions.globalResolution + (float)cellY / physicalOptions.globalResolution;
    }

    Vector3 CalcWorldLocation(float x, float y, float z)
    {
      // Centre of cell (x,y,z) in world space; the grid is axis-aligned, so the volume's rotation
      // is not applied.
      return volume.transform.position - volume.transform.localScale * 0.5f + Vector3.one * 0.5f / physicalOptions.globalResolution + (new Vector3(x, y, z)) / physicalOptions.globalResolution;
    }

    bool CalcCellLocation(Vector3 worldLocation, out int x, out int y, out int z)
    {

      // The bounds use the unrounded worldCellSize, so each equals half the volume's scale on that
      // axis.
      float cellSize = 1.0f / (physicalOptions.globalResolution);
      float xBound = worldCellSize.x * cellSize * 0.5f;
      float yBound = worldCellSize.y * cellSize * 0.5f;
      float zBound = worldCellSize.z * cellSize * 0.5f;

      worldLocation -= volume.transform.position;// now relative to our centre
      // Points lying exactly on a face count as outside.
      if (worldLocation.x <= -xBound ||
      worldLocation.y <= -yBound ||
      worldLocation.z <= -zBound ||
      worldLocation.x >= xBound ||
      worldLocation.y >= yBound ||
      worldLocation.z >= zBound)
      {
        x = y = z = 0;
        return false;//Not valid, outside of grid
      }
      worldLocation.x += xBound; worldLocation.y += yBound; worldLocation.z += zBound;
      x = (int)(worldLocation.x / cellSize);
      y = (int)(worldLocation.y / cellSize);
      z = (int)(worldLocation.z / cellSize);
      // Needed because cell counts are truncated. Scale 2.6 at resolution 4 gives a bound of 1.3
      // but only 10 cells, so x = 1.28 maps to (1.28+1.3)/0.25 = 10.32, index 10, and is rejected.
      if (x >= cellsX || y >= cellsY || z >= cellsZ)
      {
        x = y = z = 0;
        return false;//Not valid, outside of grid
      }
      return true;
    }

    bool IsValidCellOffset(int offset)
    {
      if (offset < 0 || offset >= cells.Length)
        return false;
      return true;
    }

    int CalcCellOffset(int x, int y, int z)
    {
      return y * cellsPerPlaneY + z * cellsX + x;
    }

    /// <summary>
    /// Checks each axis separately; a flat offset alone can be in range while a coordinate has
    /// wrapped into a neighbouring row or plane.
    /// </summary>
    bool IsValidCellOffset(int x, int y, int z)
    {
      if (x < 0 || x >= cellsX)
        return false;
      if (y < 0 || y >= cellsY)
        return false;
      if (z < 0 || z >= cellsZ)
        return false;
      return true;
    }

    /// <summary>
    /// Returns -1 for any coordinate outside the grid.
    /// </summary>
    int TryCalcCellOffset(int x, int y, int z)
    {
      if (IsValidCellOffset(x, y, z))
      {
          return y * cellsPerPlaneY + z * cellsX + x;
      }
      else
        return -1;
    }

    /// <summary>
    /// Draws nothing when renderingEnabled is off; otherwise it uses the per-cell complex renderer.
    /// </summary>
    void DoRender()
    {
      if (!visualOptions.renderingEnabled)
        return;
      RenderInstancedWaterComplex();
      return;
    }

    // Renders each fluid cell as frozen, flat, pouring or full instanced geometry
    void RenderInstancedWaterComplex()
    {
      int cells_X = (int)worldCellSize.x;
      int cells_Z = (int)worldCellSize.z;
      int cells_Y = (int)worldCellSize.y;

      float multiplier = 1.0f / (physicalOptions.globalResolution);
      float new_size = visualOptions.renderScale;//size of cells

      // start_pos becomes the centre of cell (0,0,0); each cell's centre is start_pos plus its
      // index times the cell size.
      Vector3 start_pos = volume.transform.position;
      start_pos -= volume.transform.localScale * 0.5f;

      float hm = multiplier * 0.5f;
      start_pos += new Vector3(hm, hm, hm);

      // Reused for every instance: x, y and z carry the world position, and w stays 1.
      Vector4 offsetY = new Vector4(0, 0, 0, 1);

      Quaternion random_Z90Rotation = Quaternion.AngleAxis(360 * Time.timeSinceLevelLoad, Vector3.up);

      int offset = 0;

      // Offsets of the cells directly above and below, advanced together with offset.
      int plane_offset_up = offset + cells_X * cells_Z;
      int plane_offset_down = offset - cells_X * cells_Z;

      for (int cell_y = 0; cell_y < cells_Y; cell_y++)
      {
        float cell_y_offset = cell_y * multiplier + start_pos.y;
        for (int cell_z = 0; cell_z < cells_Z; cell_z++)
        {
          offsetY.z = cell_z * multiplier + start_pos.z;
          //modular arithetic would probably be faster
          for (int cell_x = 0; cell_x < cells_X; cell_x++)
          {
            Cell cell = cells[offset];
            if (cell.type == Cell.eType.FluidSpace && cell.fluid > 0)
            {
              offsetY.x = cell_x * multiplier + start_pos.x;
              
              // Freezing takes priority over fill level; the height step is clamped into range for
              // the frozen mesh.
              if(cell.frozenTimer > 0)
              {
                int cell_scale_on_array_index = Mathf.Clamp(cell.fluid * visualOptions.totalCellHeightScales / Cell.MaxFluidPerCell, 0, visualOptions.totalCellHeightScales - 1);
                offsetY.y = cell_y_offset;
                offsetY.x = offsetY.x + cellScalesCentreOffsets[cell_scale_on_array_index];
                //then pour matrix centres
                frozenCellFluidRenderers[cell_scale_on_array_index].AddAndRenderIfStackFull(offsetY);
              }
              else
              if (cell.type == Cell.eType.FluidSpace && cell.fluid < Cell.MaxFluidPerCell)
              { //NORMAL CELL
                // calc if the cell below is full
                int cell_scale_on_array_index = cell.fluid * visualOptions.totalCellHeightScales / Cell.MaxFluidPerCell;
                // Despite its name, this checks the cell above. The read is skipped on the top
                // plane, which has no cell above.
                bool full_below = cell_y < cells_Y - 1 ? cells[plane_offset_up].HasSomeFluidToGive : false;
                //First check if cell/level above has some fluid to fill this one otherwise we can't pour.
                bool pour = full_below; 

                // A pour over a full, solid or frozen cell, or on the bottom plane, still gets a
                // flat slab drawn. Otherwise a pouring cell shows only the pour mesh.
                bool pointless = cell_y == 0 || cells[plane_offset_down].IsFullOrSolid;
          
                //first update and render flat cells
                if (!pour || pointless)
                {
                  offsetY.y = cell_y_offset + cellScalesHeightOffsets[cell_scale_on_array_index];
                  flatCellFluidRenderers[cell_scale_on_array_index].AddAndRenderIfStackFull(offsetY);
                }

                if (pour)
                {
                  offsetY.y = cell_y_offset;
                  // offsetY.x is reassigned at the start of each fluid cell, so this shift does
                  // not build up across cells.
                  offsetY.x = offsetY.x + cellScalesCentreOffsets[cell_scale_on_array_index];
                  //then pour matrix centres
                  pourCellFluidRenderers[cell_scale_on_array_index].AddAndRenderIfStackFull(offsetY);
                }
              } else
              //We must be full cell then
              { 
                // Unfrozen cells at or above MaxFluidPerCell use the full cube.
                offsetY.y = cell_y_offset;
                fullCellFluidRenderer.AddAndRenderIfStackFull(offsetY);
              }
            }

            offset++;
            plane_offset_up++;
            plane_offset_down++;
          }
        }
      }

      //Flush the render calls
      fullCellFluidRenderer.RenderFinish();
      for (int i = 0; i < visualOptions.totalCellHeightScales; i++)
      {
        //Normal cell, when not pouring and not fully filled
        flatCellFluidRenderers[i].RenderFinish();
        pourCellFluidRenderers[i].RenderFinish();
        frozenCellFluidRenderers[i].RenderFinish();
      }
    }

    /// <summary>
    /// Draws every unfrozen cell holding any fluid as a full cube at its centre, whatever its fill
    /// level.
    /// </summary>
    void RenderInstancedWaterSimple()
    {
      int cells_X = (int)worldCellSize.x;
      int cells_Z = (int)worldCellSize.z;
      int cells_Y = (int)worldCellSize.y;

      float multiplier = 1.0f / physicalOptions.globalResolution;
      float new_size = visualOptions.renderScale;//size of cells

      Vector3 start_pos = volume.transform.position - volume.transform.localScale * 0.5f;
      float hm = multiplier * 0.5f;
      start_pos += new Vector3(hm, hm, hm);

      Vector4 offsetY = new Vector4(0, 0, 0, 1);

      int offset = 0;

      for (int cell_y = 0; cell_y < cells_Y; cell_y++)
      {
        float cell_y_offset = cell_y * multiplier + start_pos.y;

        for (int cell_z = 0; cell_z < cells_Z; cell_z++)
        {
          offsetY.z = cell_z * multiplier + start_pos.z;

          for (int cell_x = 0; cell_x < cells_X; cell_x++)
          {
            Cell cell = cells[offset];

            if (cell.HasSomeFluidToGive)
            {
              offsetY.x = cell_x * multiplier + start_pos.x;
              offsetY.y = cell_y_offset;
              fullCellFluidRenderer.AddAndRenderIfStackFull(offsetY);
            }

            offset++;
          }
        }
      }

      //Flush the render calls
      fullCellFluidRenderer.RenderFinish();
    }

    /// <summary>
    /// Scans every cell in storage order, advancing the cell-centre position in step with the
    /// offset. It returns the offsets whose centre lies within radius (inclusive), solid cells
    /// included, and its cost grows with the whole grid, not the sphere.
    /// </summary>
    public List<int> VerySlowFindCellsWithin(Vector3 centre, float radius)
    {
      List<int> indices = new List<int>();

      int cells_X = (int)worldCellSize.x;
      int cells_Z = (int)worldCellSize.z;
      int cells_Y = (int)worldCellSize.y;
      float r_sqr = radius * radius;

      Vector3 worldpos = CalcWorldLocation(0, 0, 0);
      int offset = 0;
      float start_x = worldpos.x;
      float start_z = worldpos.z;
      float multiplier = 1.0f / physicalOptions.globalResolution;
      for (int cell_y = 0; cell_y < cells_Y; cell_y++)
      {
        worldpos.z = start_z;
        for (int cell_z = 0; cell_z < cells_Z; cell_z++)
        {
          worldpos.x = start_x;
          //modular arithetic would probably be faster
          for (int cell_x = 0; cell_x < cells_X; cell_x++)
          {
            Vector3 diff = worldpos - centre;
            float l = diff.sqrMagnitude;
            if (l <= r_sqr)
            {
              indices.Add(offset);
            }
            worldpos.x += multiplier;
            offset++;
          }
          worldpos.z += multiplier;
        }
        worldpos.y += multiplier;
      }

      return indices;
    }

    /// <summary>
    /// Removes up to total units from the listed cells in round-robin passes, drainRate units per
    /// cell per pass. It stops when the total is met or a pass removes nothing, and returns the
    /// amount removed. An empty list, or a total of 0 or less, returns 0.
    /// </summary>
    public int DrainCellsEvenly(List<int> source, int total)
    {
      int amountLeft = total;

      // determine minimum drain rate
      int drainRate = Math.Max(1, total / cells.Length);

      // drainRate divides by the whole grid size, not the list size: 1000 units over an 8000-cell
      // grid gives 0, raised to 1, so each pass takes 1 unit per cell.
      while (amountLeft > 0)
      {
        int drainTotal = 0;
        for (int i = 0; i < source.Count; ++i)
        {
          int drain = cells[source[i]].TryRemoveFluid(drainRate);

          drainTotal += drain;
          amountLeft -= drain;

          if (amountLeft <= 0)
            break;
        }

        if (drainTotal == 0)
          break;
      }

      return total - amountLeft;
    }

    /// <summary>
    /// Zeroes every unfrozen fluid cell whose centre lies within radius and returns the units
    /// removed; frozen and solid cells keep theirs.
    /// </summary>
    public int RemoveFluidSphere(Vector3 centre, float radius)
    {
      int fluidTotal = 0;
      List<int> cellIndices = VerySlowFindCellsWithin(centre, radius);
      for (int i = 0; i < cellIndices.Count; ++i)
      {
        int offset = cellIndices[i];
        Cell cell = cells[offset];

        if (cell.HasSomeFluidToGive)
        {
          fluidTotal += cell.fluid;
          cells[offset].fluid = 0;
        }
      }
      return fluidTotal;
    }

    /// <summary>
    /// Tops up the column starting at the cell holding centre, giving each cell up to maxFluidToAdd
    /// units limited by its room. It returns the total added, or 0 when centre is outside the grid.
    /// </summary>
    public int PushWaterUp(float elapsed, Vector3 centre, int maxFluidToAdd)
    {
      int fluidTotal = 0;

      int column_x, column_y, column_z;
      Vector3 centre_lower_by_one = centre + new Vector3(0, 0, 0);
      if (CalcCellLocation(centre_lower_by_one, out column_x, out column_y, out column_z))
      {
        //offset at the base
        int offset = CalcCellOffset(column_x, column_y, column_z);

        // Covers at most 8 cells and never the top plane: column_y 2 in a 20-plane grid fills
        // planes 2 to 9, and column_y 15 fills planes 15 to 18.
        int height = Mathf.Min(cellsY - 1, column_y + 8); //8 cells high max
        for (int i = column_y; i < height; i++)
        {
          // A copy is read here; the write goes through cells[offset] because Cell is a struct.
          Cell cell = cells[offset];
          int transfer_amount = Mathf.Min(cell.FluidRoomAvailable, maxFluidToAdd);
          cells[offset].AddFluid(transfer_amount);
          fluidTotal += transfer_amount;
          offset += cellsPerPlaneY;
        }
      }
      return fluidTotal;
    }

    /// <summary>
    /// The instance is parented to this object and given this fluid and its spawn point before it
    /// joins the active list.
    /// </summary>
    private void DoSpawnManipulator(VoxelFluidManipulator prefab, Vector3 worldLocation)
    {
      VoxelFluidManipulator m = UnityEngine.Object.Instantiate(prefab, worldLocation, Quaternion.identity, this.transform);
      m.Create(this, worldLocation);
      activeManipulators.Add(m);
    }

    /// <summary>
    /// Iterates a snapshot so finished manipulators can be removed from the live list during the
    /// loop; each finished one's GameObject is destroyed.
    /// </summary>
    void UpdateManipulators(float elapsed)
    {
      List<VoxelFluidManipulator> copy = new List<VoxelFluidManipulator>();
      copy.AddRange(activeManipulators);
      for (var i = 0; i < copy.Count; i++)
      {
        VoxelFluidManipulator m = copy[i];
        m.OnUpdate(elapsed);
        if (m.IsFinished)
        {
          activeManipulators.Remove(m);
          UnityEngine.Object.Destroy(m.gameObject);
        }
      }
    }

    /// <summary>
    /// Set by F10; it makes OnUpdate switch physics off right after its single UpdatePhysics call.
    /// </summary>
    private bool singleStep=false;
    


    // Allows the maximum push distance which increases the chances of progress being made each frame
    // That is, instead of raycasting straight ahead, we check offsets in order of squared radius from centre within a cube so we get the maximum possible push in any one direction
    // This has the side-affect to 'spiral' our waterfall prop in the same direction as it clears space.
    void PreCalcCubeOffsets(int cube_side_length)
    {
      // Builds cube_side_length cubed entries (4096 for 16), one per cell of the cube relative to
      // a centre cell. Entries are ordered by squared distance, with ties kept in z, y, x scan
      // order.
      int cube_volume = cube_side_length* cube_side_length * cube_side_length;
      List<float> cubeRadialDist_Sqr = new List<float>();
      List<float> cubeRadialSort_Sqr = new List<float>();
      // Distances are measured from the cube's middle point, which in local coordinates (x -
      // cube_mid) lies at (-0.5,-0.5,-0.5). The first eight entries are therefore the cells at -1
      // and 0 on each axis, starting with (-1,-1,-1).
      Vector3 centre = new Vector3(cube_side_length,cube_side_length,cube_side_length)*0.5f;
      //if side is 3: (0---1---2---3) -0.5 is 1, and its bounds
      Vector3 cellCentreOffset = Vector3.one * 0.5f;
      for (int z = 0; z < cube_side_length; z++)
      {
        for (int y = 0; y < cube_side_length; y++)
        {
          for (int x = 0; x < cube_side_length; x++)
          {
            Vector3 cbtPos = new Vector3(x, y, z) - centre + cellCentreOffset;
            float l = cbtPos.sqrMagnitude;
            cubeRadialDist_Sqr.Add(l);

            // Keeps each distinct squared distance once. The values are sums of squared
            // half-integers, which floats hold exactly, so comparing them for equality is exact.
            if (!cubeRadialSort_Sqr.Contains(l))
              cubeRadialSort_Sqr.Add(l);
          }
        }
      }
      cubeRadialSort_Sqr.Sort();

      unrolledCubeCentreOffsets = new int[cube_volume];
      unrolledCubeCentrePositions = new IntPos[cube_volume];

      //Used to offset freshly calced arrays to centre, and set bounds to check
      int optimalOffsetCount = 0;

      int cube_mid = (int)(cube_side_length * 0.5f);

      for (int up_to_dist = 0; up_to_dist < cubeRadialSort_Sqr.Count; up_to_dist++)
      {
        float find = cubeRadialSort_Sqr[up_to_dist];

        int search = 0;

        for (int z = 0; z < cube_side_length; z++)
        {
          for (int y = 0; y < cube_side_length; y++)
          {
            for (int x = 0; x < cube_side_length; x++)
            {
              if (cubeRadialDist_Sqr[search] == find)
              {
                int local_x = x - cube_mid;
                int local_y = y - cube_mid;
                int local_z = z - cube_mid;
                // Flat offsets come from CalcCellOffset on the current grid, so negative and
                // cross-row values are expected; FillFromCentre checks the matching IntPos before
                // using one.
                int offset = CalcCellOffset(local_x,local_y,local_z);
                unrolledCubeCentreOffsets[optimalOffsetCount] = offset;

                unrolledCubeCentrePositions[optimalOffsetCount] = new IntPos();
                unrolledCubeCentrePositions[optimalOffsetCount].x = local_x;
                unrolledCubeCentrePositions[optimalOffsetCount].y = local_y;
                unrolledCubeCentrePositions[optimalOffsetCount].z = local_z;
                optimalOffsetCount++;
              }
              search++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Pours distributeTotal units into the cells nearest the one containing worldCentre. It visits
    /// up to 4096 precomputed neighbours in distance order, filling each to its room until the
    /// amount is used, and returns the units placed. That is less than asked when the surrounding
    /// cube fills up, and 0 outside the grid. Every cell that receives fluid gets frozenTimer set
    /// to setFreezeTimer, so the default 0 also unfreezes it.
    /// </summary>
    public int FillFromCentre(Vector3 worldCentre, int distributeTotal, int setFreezeTimer = 0)
    {
      int amountLeft = distributeTotal;
      int amountFilled = 0;

      if (amountLeft > 0)
      {
        int offsetPosX, offsetPosY, offsetPosZ;

        if(CalcCellLocation(worldCentre, out offsetPosX, out offsetPosY, out offsetPosZ))
        {
          //offset at the base
          int offset = CalcCellOffset(offsetPosX, offsetPosY, offsetPosZ);

          for (int i = 0; i < unrolledCubeCentreOffsets.Length; i++)
          {
            int diffX = unrolledCubeCentrePositions[i].x;
            int diffY = unrolledCubeCentrePositions[i].y;
            int diffZ = unrolledCubeCentrePositions[i].z;
            // Bounds are checked per axis on the relative position, since a flat offset near an
            // edge would wrap into another row or plane.
            if(IsValidCellOffset(diffX + offsetPosX,diffY + offsetPosY, diffZ + offsetPosZ))
            {
              int cubeCellOffset = unrolledCubeCentreOffsets[i] + offset;
              int transfer = Mathf.Min(cells[cubeCellOffset].FluidRoomAvailable, amountLeft);
              if(transfer > 0)
              {
                cells[cubeCellOffset].AddFluid(transfer);
                cells[cubeCellOffset].frozenTimer = setFreezeTimer;
                amountFilled += transfer;
                amountLeft -= transfer;

                if(amountLeft<=0)
                  break;
              }
            }
          }
        }


      }
      return amountFilled;
    }

    /// <summary>
    /// One grid cell: its type, fluid units from 0 to MaxFluidPerCell, and a freeze countdown in
    /// fixed steps. A default Cell is empty FluidSpace, because FluidSpace is 0.
    /// </summary>
    private struct Cell
    {
      public const int MaxFluidPerCell = 256;

      public eType type;
      public int fluid;
      public int frozenTimer;

      /// <summary>
      /// True only above half full: 129 or more of 256 units.
      /// </summary>
      public bool CanBeFloatedIn
      {
        get { return type == eType.FluidSpace && fluid > MaxFluidPerCell / 2; }
      }

      public int FluidRoomAvailable
      {
        get
        {
          if (type != eType.FluidSpace)
            return 0;
          return MaxFluidPerCell - fluid;
        }
      }

      /// <summary>
      /// Returns how much of amount fits, and 0 for solid or full cells; unlike TryRemoveFluid, it
      /// ignores freezing.
      /// </summary>
      public int CanAddFluid(int amount)
      {
        if (type != eType.FluidSpace || fluid == MaxFluidPerCell)
          return 0;
        return Mathf.Min(MaxFluidPerCell - fluid, amount);
      }

      /// <summary>
      /// No clamp or type check; every caller in this class limits the amount by the cell's room
      /// first.
      /// </summary>
      public void AddFluid(int amount)
      {
        fluid += amount;
      }

      /// <summary>
      /// Takes up to amount and returns what was removed. Solid and frozen cells give 0, and a cell
      /// holding less than amount gives all it has.
      /// </summary>
      public int TryRemoveFluid(int amount)
      {
        if (type == eType.Solid || frozenTimer > 0)
          return 0;

        if (amount <= fluid)
        {
          fluid -= amount;
          return amount;
        }
        int removed = fluid;
        fluid = 0;
        return removed;
      }

      /// <summary>
      /// No checks; the callers in this class cap the amount by the current fluid.
      /// </summary>
      public void RemoveFluid(int amount)
      {
        fluid -= amount;
      }

      public bool HasSomeFluidToGive
      {
        get { return type == eType.FluidSpace && fluid > 0 && frozenTimer == 0; }
      }

      public bool IsFullOrSolid
      {
        // Frozen cells count as full, so smoothing treats them as support and the pour test treats
        // them like a floor.
        get { return type == eType.Solid || fluid == MaxFluidPerCell || frozenTimer > 0; }
      }

      public bool IsSolid
      {
        get { return type == eType.Solid; }
      }

      public enum eType
      {
        FluidSpace = 0,
        Solid = 1,
      }
    }

    /// <summary>
    /// Relative cell coordinates paired index for index with unrolledCubeCentreOffsets.
    /// </summary>
    private struct IntPos
    {
      public int x;
      public int y;
      public int z;
    }

    public struct Transaction
    {
      public int sourceId;
      public int destId;
      public int transfer;
    }
  }
}
