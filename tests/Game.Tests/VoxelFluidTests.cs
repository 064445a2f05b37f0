// Voxel fluid (water in a grid of cells that falls, levels out and is fed by inlets) and the sticky-goo wall.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class VoxelFluidTests
    {
        static readonly Vector3 TankCentre = new Vector3(0f, 2f, 20f);

        [Fact]
        public void RaisedWaterFallsToTheTankFloorWhereSwimmersFindIt()
        {
            using (var game = new BootedGame())
            {
                Tank tank = Tank.Place(true, false, false);
                game.Frames(2);
                Vector3 bottom = TankCentre + new Vector3(0.5f, -1.75f, 0.5f);
                Assert.True(tank.fluid.FindFluidColumn(bottom, out float floorY, out float depth));
                Assert.Equal(0f, depth);

                game.Frames(120);
                Assert.True(VoxelFluidsManager.IsInside(bottom, out VoxelFluid found));
                Assert.Same(tank.fluid, found);
                Assert.True(found.FindFluidColumn(bottom, out floorY, out depth));
                Assert.Equal(TankCentre.y - 2f, floorY, 3);
                Assert.Equal(1f, depth, 3);
            }
        }

        /// <summary>A tank whose width is not a whole number of cells (4.25 m of half-metre cells: 8 cells and a half
        /// left over) finds its water in the cells the water fell to, from anywhere in the tank.</summary>
        [Fact]
        public void ATankOfPartCellWidthFindsItsWaterWhereItFell()
        {
            using (var game = new BootedGame())
            {
                Tank tank = Tank.Place(true, false, false);
                tank.fluid.volume.transform.localScale = new Vector3(4.25f, 4f, 4.25f);
                game.Frames(120);

                foreach (Vector3 at in new[] { new Vector3(0.5f, -1.75f, 0.5f), new Vector3(-1.5f, -1.75f, 1.5f), new Vector3(1.8f, -1.75f, 1.8f) })
                {
                    Assert.True(tank.fluid.FindFluidColumn(TankCentre + at, out float floorY, out float depth));
                    Assert.Equal(TankCentre.y - 2f, floorY, 3);
                    Assert.Equal(1f, depth, 3);
                }
            }
        }

        [Fact]
        public void ASolidFloorHoldsTheWaterAboveIt()
        {
            using (var game = new BootedGame())
            {
                Tank tank = Tank.Place(true, true, false);
                game.Frames(120);

                Vector3 bottom = TankCentre + new Vector3(0.5f, -1.25f, 0.5f);
                Assert.True(tank.fluid.FindFluidColumn(bottom, out float floorY, out float depth));
                Assert.Equal(TankCentre.y - 1.5f, floorY, 3);
                Assert.Equal(1f, depth, 3);
            }
        }

        /// <summary>An inlet pours only during the on part of its on/off cycle.</summary>
        [Theory]
        [InlineData(4f, true)]
        [InlineData(0f, false)]
        public void AnInletFillsTheTankOnlyWhileItsCycleIsOn(float onPeriod, bool fills)
        {
            using (var game = new BootedGame())
            {
                Tank tank = Tank.Place(false, false, true);
                tank.fluid.fluidOnPeriod = onPeriod;
                game.Frames(120);

                Vector3 bottom = TankCentre + new Vector3(0.5f, -1.75f, 0.5f);
                Assert.True(tank.fluid.FindFluidColumn(bottom, out float floorY, out float depth));
                Assert.Equal(fills, depth > 0f);
            }
        }

        /// <summary>The sticky-goo wall grows from its layout image: a ball for every dark pixel, balls within reach of each
        /// other linked, and each linked cluster one group.</summary>
        [Fact]
        public void TheGooWallGrowsFromItsImageIntoLinkedClusters()
        {
            using (var game = new BootedGame())
            {
                Texture2D layout = new Texture2D(5, 2);
                for (int y = 0; y < 2; y++)
                {
                    for (int x = 0; x < 5; x++)
                    {
                        layout.SetPixel(x, y, x < 2 || x == 4 ? Color.black : Color.white);
                    }
                }
                GameObject go = LevelContent.NewObject("Sticky ball wall", new Vector3(30f, 0f, 0f));
                StickyBallManager wall = go.AddComponent<StickyBallManager>();
                wall.initialLayout = layout;
                go.SetActive(true);
                game.Frames(2);

                Assert.Same(wall, StickyBallManager.singleton);
                Assert.Null(wall.GetBallAtIndex(6));
                StickyBall corner = wall.GetBallAtIndex(0);
                Assert.Equal(new Vector3(28f, 0f, 0f), corner.Position);
                for (int i = 0; i < 6; i++)
                {
                    StickyBall ball = wall.GetBallAtIndex(i);
                    Assert.Equal(ball.Position.x < 30f ? corner.ourGroupIndex : 1 - corner.ourGroupIndex, ball.ourGroupIndex);
                }
                Assert.Equal(2, corner.AllConnections.Count);
            }
        }

        /// <summary>The game's sticky-cube wall (liquid bottom rows): the player's sculpting tool, aimed with the aim stick
        /// and held, turns its liquid solid stroke by stroke as the player stands before each part of it. The solid holds
        /// while liquid is left beside it; once none is, it breaks away and falls until it is dropped below the kill floor.</summary>
        [Fact]
        public void SculptedCubesCutOffFromTheLiquidFallAway()
        {
            using (var game = new BootedGame())
            {
                StickyCubeManager wall = StickyCubeManager.singleton;
                var falling = Level.Get<List<StickyCubeDynamic>>(wall, "fallingCubes");
                AppManager.CurrentPlayerCharactersInventory.AddItem("SculptingTool");
                Input.SetAxis("Mouse Y", 1f);
                game.Frames(10);
                Input.SetKey(KeyCode.LeftAlt, true);
                for (int row = 1; row < wall.initialLiquidRows; row += 2)
                {
                    for (int column = 1; column < wall.cellsX + 1; column += 3)
                    {
                        Assert.Empty(falling);
                        Vector3 cell = new Vector3(column + 0.5f, row + 0.5f, -4f) * wall.cellSize;
                        game.Player.transform.SetPositionAndRotation(wall.transform.TransformPoint(cell), wall.transform.rotation);
                        game.Frames(2);
                    }
                }

                Assert.Null(wall.TryGetCell(0, 0));
                Assert.Equal(wall.cellsX * wall.initialLiquidRows, falling.Count);
                float top = falling[0].position.y;
                game.Frames(30);
                Assert.True(falling[0].position.y < top - 1f);
                game.Frames(150);
                Assert.Empty(falling);
            }
        }

        /// <summary>A 4 m water tank (VoxelFluid, cells of half a metre), for the game's fluid manager; optionally a
        /// 1 m layer of water marked along its top, a half-metre solid floor, and an inlet along its top.</summary>
        sealed class Tank
        {
            public VoxelFluid fluid;

            public static Tank Place(bool raisedWater, bool solidFloor, bool inlet)
            {
                Tank t = new Tank();
                GameObject go = LevelContent.NewObject("Water tank", TankCentre);
                t.fluid = go.AddComponent<VoxelFluid>();
                t.fluid.voxelFluidPhysicsOptions = go.AddComponent<VoxelFluidPhysicsOptions>();
                t.fluid.voxelFluidVisuals = go.AddComponent<VoxelFluidVisuals>();
                GameObject volume = LevelContent.Child(go, "Volume", Vector3.zero);
                volume.transform.localScale = new Vector3(4f, 4f, 4f);
                t.fluid.volume = volume.AddComponent<ShapeCuboid>();
                if (raisedWater)
                {
                    t.fluid.fluidGeometry = Marker(go, "Fluid", new Vector3(0f, 1.5f, 0f), new Vector3(4f, 1f, 4f));
                }
                if (solidFloor)
                {
                    t.fluid.solidGeometry = Marker(go, "Solid", new Vector3(0f, -1.75f, 0f), new Vector3(4f, 0.5f, 4f));
                }
                if (inlet)
                {
                    t.fluid.fluidInletsGeometry = Marker(go, "Inlets", new Vector3(0f, 1.75f, 0f), new Vector3(4f, 0.5f, 4f));
                }
                go.SetActive(true);
                return t;
            }

            /// <summary>A marker group: one box (its scale the box size) under a parent, as the tank's designer lays them.</summary>
            static GameObject Marker(GameObject tank, string name, Vector3 localPosition, Vector3 size)
            {
                GameObject group = LevelContent.Child(tank, name, Vector3.zero);
                GameObject box = LevelContent.Child(group, name + " box", localPosition);
                box.transform.localScale = size;
                return group;
            }
        }
    }
}
