using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CloudDemo
{
    /// <summary>
    /// A flat water surface at World's height. Each frame UpdateWaterMaps renders the scene,
    /// through RenderObjects, mirrored about the water plane into the reflection map and as it is
    /// into the refraction map; Draw blends the two with the wave map through the water shader.
    /// </summary>
    public class Water : DrawableGameComponent
    {
        /// <summary>
        /// The wave normal map, set again each frame.
        /// </summary>
        public Texture2D mWaveMap0;

        private RenderTarget2D mReflectTarget;
        private RenderTarget2D mRefractTarget;
        private DepthStencilBuffer mDepthBuffer;
        private Texture2D mReflectMap;
        private Texture2D mRefractMap;
        private VertexPositionTexture[] mVertices;
        private int[] mIndices;
        private VertexDeclaration mVertexDeclaration;
        private Matrix mViewProj;
        private Vector3 mEyePos;

        public Water(Game game, Texture2D waveMap)
            : base(game)
        {
            mWaveMap0 = waveMap;
        }

        public WaterOptions Options { get; set; }

        public Effect Effect { get; set; }

        public Matrix World { get; set; }

        public RenderObjects RenderObjects { get; set; }

        /// <summary>
        /// Builds an Options.Width x Options.Height vertex grid, CellSpacing apart and centred on
        /// the origin, and the two screen-sized maps with a depth buffer to match them.
        /// </summary>
        protected override void LoadContent()
        {
            Rectangle screen = Game.Window.ClientBounds;
            mReflectTarget = new RenderTarget2D(GraphicsDevice, screen.Width, screen.Height, 1, SurfaceFormat.Color);
            mRefractTarget = new RenderTarget2D(GraphicsDevice, screen.Width, screen.Height, 1, SurfaceFormat.Color);
            mDepthBuffer = Game1.CreateDepthStencil(mReflectTarget);

            int width = Options.Width;
            int height = Options.Height;
            float halfWidth = (width - 1) * Options.CellSpacing / 2.0f;
            float halfHeight = (height - 1) * Options.CellSpacing / 2.0f;
            mVertices = new VertexPositionTexture[width * height];
            for (int z = 0; z < height; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    mVertices[x + z * width] = new VertexPositionTexture(
                        new Vector3(x * Options.CellSpacing - halfWidth, 0, z * Options.CellSpacing - halfHeight),
                        new Vector2((float)x / (width - 1), (float)z / (height - 1)));
                }
            }
            mIndices = Grid.CellTriangles(width - 1, height - 1);
            mVertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);
        }

        public void SetCamera(Matrix viewProj, Vector3 eyePos)
        {
            mViewProj = viewProj;
            mEyePos = eyePos;
        }

        public void UpdateWaterMaps(GameTime gameTime)
        {
            DepthStencilBuffer previous = GraphicsDevice.DepthStencilBuffer;
            GraphicsDevice.DepthStencilBuffer = mDepthBuffer;

            GraphicsDevice.SetRenderTarget(0, mReflectTarget);
            GraphicsDevice.Clear(Color.Black);
            RenderObjects(Matrix.CreateReflection(new Plane(Vector3.Up, -World.Translation.Y)));

            GraphicsDevice.SetRenderTarget(0, mRefractTarget);
            GraphicsDevice.Clear(Color.Black);
            RenderObjects(Matrix.Identity);

            // The target has to be unset before its texture can be read.
            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.DepthStencilBuffer = previous;
            mReflectMap = mReflectTarget.GetTexture();
            mRefractMap = mRefractTarget.GetTexture();
        }

        public override void Draw(GameTime gameTime)
        {
            Effect.Parameters["World"].SetValue(World);
            Effect.Parameters["WorldViewProj"].SetValue(World * mViewProj);
            Effect.Parameters["EyePos"].SetValue(mEyePos);
            Effect.Parameters["WaterColor"].SetValue(Options.WaterColor);
            Effect.Parameters["SunDirection"].SetValue(Options.SunDirection);
            Effect.Parameters["SunColor"].SetValue(Options.SunColor);
            Effect.Parameters["SunFactor"].SetValue(Options.SunFactor);
            Effect.Parameters["SunPower"].SetValue(Options.SunPower);
            Effect.Parameters["TexScale"].SetValue(Options.WaveMapScale);
            Effect.Parameters["WaveMap0"].SetValue(mWaveMap0);
            Effect.Parameters["ReflectMap"].SetValue(mReflectMap);
            Effect.Parameters["RefractMap"].SetValue(mRefractMap);

            Effect.Begin();
            foreach (EffectPass pass in Effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.VertexDeclaration = mVertexDeclaration;
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mVertices, 0, mVertices.Length, mIndices, 0, mIndices.Length / 3);
                pass.End();
            }
            Effect.End();
        }
    }
}
