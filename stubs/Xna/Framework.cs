// Stand-in for XNA 3.1's Microsoft.Xna.Framework (game loop, components, window, time). It draws
// nothing: the window is the title line on standard output. Only the members the demo calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private bool exiting;

        public Game()
        {
            Window = new GameWindow();
        }

        public GraphicsDevice GraphicsDevice { get; internal set; }

        public List<GameComponent> Components { get; } = new List<GameComponent>();

        public GameWindow Window { get; }

        /// <summary>
        /// Initializes, then runs Update and Draw at XNA's default fixed step of 1/60 s until Exit
        /// is called, then unloads.
        /// </summary>
        public void Run()
        {
            Initialize();
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            TimeSpan totalGameTime = TimeSpan.Zero;
            TimeSpan lastRealTime = TimeSpan.Zero;
            Stopwatch clock = Stopwatch.StartNew();
            while (!exiting)
            {
                Keyboard.Poll();
                TimeSpan realTime = clock.Elapsed;
                // Each frame reports ElapsedGameTime as the fixed step even when real time has run
                // past it, and no extra updates are made to catch up, where XNA calls Update more
                // than once.
                GameTime gameTime = new GameTime(realTime, realTime - lastRealTime, totalGameTime, step);
                lastRealTime = realTime;
                Update(gameTime);
                Draw(gameTime);
                totalGameTime += step;
                TimeSpan wait = totalGameTime - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }
            UnloadContent();
        }

        public void Exit()
        {
            exiting = true;
        }

        /// <summary>
        /// Nothing to release: the stand-in holds no device.
        /// </summary>
        public void Dispose()
        {
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
            {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            // Updates every component in list order; XNA updates only enabled components, ordered
            // by UpdateOrder.
            foreach (GameComponent component in Components)
            {
                component.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            // XNA draws only visible components, ordered by DrawOrder.
            foreach (GameComponent component in Components)
            {
                (component as DrawableGameComponent)?.Draw(gameTime);
            }
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            GraphicsDevice = new GraphicsDevice();
            game.GraphicsDevice = GraphicsDevice;
            game.Window.graphics = this;
        }

        public GraphicsDevice GraphicsDevice { get; }

        public int PreferredBackBufferWidth { get; set; } = 800;

        public int PreferredBackBufferHeight { get; set; } = 600;

        public bool PreferMultiSampling { get; set; }

        public bool IsFullScreen { get; set; }
    }

    public class GameWindow
    {
        internal GraphicsDeviceManager graphics;
        private int shownLength;

        internal GameWindow()
        {
        }

        /// <summary>
        /// The title is what a user sees of the window: one line, overwritten each time it is set
        /// (padded to cover a longer title before it).
        /// </summary>
        public string Title
        {
            set
            {
                Console.Write("\r" + value.PadRight(shownLength));
                shownLength = value.Length;
            }
        }

        public Rectangle ClientBounds
        {
            // The size comes from the manager's preferred back-buffer size rather than a real
            // window, so a GraphicsDeviceManager must have been made for the game before this is
            // read.
            get { return new Rectangle { Width = graphics.PreferredBackBufferWidth, Height = graphics.PreferredBackBufferHeight }; }
        }
    }

    public struct Rectangle
    {
        public int Width;
        public int Height;
    }

    public class GameTime
    {
        /// <summary>
        /// Only TotalRealTime and ElapsedGameTime are kept and the other two arguments are dropped,
        /// while XNA's GameTime exposes all four.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; }

        public TimeSpan ElapsedGameTime { get; }
    }
}
