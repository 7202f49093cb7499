/*
 * Tests the cloud demo by building its game, camera, water and grid directly and driving them with
 * fixed frame times from At. Each test then checks what was printed to Console or the positions,
 * matrices and buffers that result. Programs.Printed captures the console output. Keyboard.Hold
 * sets which keys read as held, and that state outlasts a test, so tests that hold keys release
 * them in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CloudDemo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class CloudDemoTests
    {
        /// <summary>
        /// Game1 with its protected frame steps opened to the test.
        /// </summary>
        class Demo : Game1
        {
            /// <summary>
            /// Gives the test one public call that runs Initialize and then Draw, the order in
            /// which the game itself steps.
            /// </summary>
            public void InitializeAndDraw(GameTime gameTime)
            {
                Initialize();
                Draw(gameTime);
            }
        }

        /// <summary>
        /// Sets real and game time to the same total and elapsed values, so At(18, 16) is a 16 ms
        /// frame that ends 18 s into the run.
        /// </summary>
        static GameTime At(double seconds, double elapsedMilliseconds)
        {
            TimeSpan total = TimeSpan.FromSeconds(seconds);
            TimeSpan elapsed = TimeSpan.FromMilliseconds(elapsedMilliseconds);
            return new GameTime(total, elapsed, total, elapsed);
        }

        [Fact]
        public void TheTitleShowsTheCameraOnItsPath()
        {
            Demo demo = new Demo();

            // The expected text is a carriage return, then the total seconds, then the camera
            // position that Draw printed.
            string title = Programs.Printed(() => demo.InitializeAndDraw(At(18, 16)));

            // Halfway (smoothstep 0.5) between the keyframes at 15 s and 21 s.
            Assert.Equal("\r18{X:1981.5 Y:106.5 Z:-1296.5}", title);
        }

        [Fact]
        public void KeysMoveTheCameraAndOpposingKeysCancel()
        {
            Camera camera = new Camera(new Game1());
            try
            {
                Keyboard.Hold(Keys.W);
                camera.Update(At(0, 16));
                // One 16 ms frame with W held moves Z by 1.6, which is 0.1 units per millisecond.
                Assert.Equal(-1390f + 1.6f, camera.vPosition.Z, 3);

                Keyboard.Hold(Keys.W, Keys.S);
                camera.Update(At(0, 16));
                // With W and S both held, Z is unchanged from the previous check, so the two moves
                // cancel.
                Assert.Equal(-1390f + 1.6f, camera.vPosition.Z, 3);
            }
            finally
            {
                // Releases every key even when an assertion fails, so later tests start with no
                // keys held.
                Keyboard.Hold();
            }
        }

        [Fact]
        public void EscapeEndsTheRunAfterItsFirstFrame()
        {
            Stopwatch clock = Stopwatch.StartNew();
            string printed;
            try
            {
                Keyboard.Hold(Keys.Escape);
                printed = Programs.Printed(() => new Game1().Run());
            }
            finally
            {
                Keyboard.Hold();
            }

            // The game prints one carriage-return-led line per drawn frame, so exactly one entry
            // means it stopped after a single frame.
            Assert.Single(printed.Split('\r', StringSplitOptions.RemoveEmptyEntries));
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void WaterRendersTheReflectionAboutItsPlaneThenTheSceneAsItIs()
        {
            List<Matrix> worlds = new List<Matrix>();
            Water water = new Water(new Game1(), null)
            {
                Options = new WaterOptions { Width = 3, Height = 3, CellSpacing = 2250 },
                World = Matrix.CreateTranslation(Vector3.UnitY * 40),
                RenderObjects = worlds.Add,
            };
            water.Initialize();

            water.UpdateWaterMaps(At(0, 16));

            Assert.Equal(2, worlds.Count);
            // A point moved by a matrix is the translation of its translation times that matrix.
            Matrix point = Matrix.CreateTranslation(new Vector3(0, 100, 0));
            // The plane sits at Y = 40, so a point at Y = 100 reflects to 2 × 40 − 100 = −20.
            Assert.Equal(-20f, (point * worlds[0]).Translation.Y, 3);
            Assert.Equal(Matrix.Identity, worlds[1]);
        }

        [Fact]
        public void TheGridSpansItsCellsAroundTheOrigin()
        {
            // 500 cells of size 9 span 4500 units, which is ±2250 about the origin, with 501
            // vertices along each side.
            Grid grid = new Grid(new Game1()) { Dimension = 500, CellSize = 9 };

            grid.LoadGraphicsContent();

            Assert.Equal(501 * 501, grid.vertices.Length);
            Assert.Equal(-2250f, grid.vertices.Min(v => Math.Min(v.Position.X, v.Position.Z)));
            Assert.Equal(2250f, grid.vertices.Max(v => Math.Max(v.Position.X, v.Position.Z)));
            // Each cell is two triangles of three indices: 500 × 500 × 6 = 1,500,000.
            Assert.Equal(500 * 500 * 2 * 3, grid.indices.Length);
            Assert.Equal(grid.vertices.Length - 1, grid.indices.Max());
        }
    }
}
