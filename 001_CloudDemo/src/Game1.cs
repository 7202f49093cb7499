/*
 * Renders a fullscreen flythrough of a procedurally generated landscape with water and a two-stage
 * post-process. Initialize compiles five HLSL effects from embedded source. It uses the noise
 * effect to bake a mountain height map, a rock texture and a water normal map into render targets,
 * then creates a Water component whose RenderObjects callback redraws the terrain. Each frame,
 * Draw regenerates the water map from elapsed time, runs base.Draw and draws the displaced terrain
 * into the off-screen target pp, then moves the camera along a fixed keyframe path. Two
 * full-screen passes follow: pp into ppt, then ppt onto the back buffer with a fade driven by
 * brightness and shift.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.InteropServices;

namespace CloudDemo
{
    /// <summary>
    /// Holds every GPU resource and the timeline state; Update and Draw use fields that only
    /// Initialize assigns, so Initialize must finish before the first frame.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        [DllImport("Winmm.dll", EntryPoint = "PlaySound")]
        public static extern bool PlaySound(Byte[] data, IntPtr hMod, uint dwFlags);
        public const uint SND_MEMORY = 0x0004;
        GraphicsDeviceManager graphics;

        SpriteBatch spriteBatch;
        /// <summary>
        /// The back buffer size, which the pp and ppt post-processing targets created in Initialize
        /// share.
        /// </summary>
        int xres = 1024;
        int yres = 768;

        /// <summary>
        /// HLSL source text for the five effects, assigned in setupShader and compiled once at
        /// startup.
        /// </summary>
        string noiseShader;
        string displacementShader;
        string waterShader;
        string ppOne;
        string ppTwo;

        /// <summary>
        /// Compiled byte code from Effect.CompileEffectFromSource; each is turned into the matching
        /// Effect below.
        /// </summary>
        CompiledEffect noiseFxComp;
        CompiledEffect dispFxComp;
        CompiledEffect waterFxComp;
        CompiledEffect ppOComp;
        CompiledEffect ppTComp;

        /// <summary>
        /// noiseFx, dispFx, ppO and ppT are drawn directly by this class; waterFx is only handed to
        /// water in Initialize.
        /// </summary>
        Effect noiseFx;
        Effect dispFx;
        Effect waterFx;
        Effect ppO;
        Effect ppT;

        /// <summary>
        /// The first three are square res×res targets (1500 in Initialize) for the baked water map,
        /// mountain height map and rock texture; pp and ppt are screen-sized post-process buffers.
        /// </summary>
        RenderTarget2D waterTarget;
        RenderTarget2D mountainTarget;
        RenderTarget2D textureTarget;
        RenderTarget2D pp;
        RenderTarget2D ppt;
        /// <summary>
        /// One depth buffer per target, each built by CreateDepthStencil to the size and
        /// multisampling of its target rather than relying on the device's default buffer sized for
        /// the back buffer.
        /// </summary>
        DepthStencilBuffer waterDSB;
        DepthStencilBuffer mountainDSB;
        DepthStencilBuffer rockDSB;
        DepthStencilBuffer ppDSB;
        DepthStencilBuffer pptDSB;

        /// <summary>
        /// Seed textures for the noise effect: staticMap (32×32) feeds the water map,
        /// staticMap_mountain (8×8) feeds both mountain passes; the shader samples them with wrap
        /// addressing so they tile.
        /// </summary>
        Texture2D staticMap;
        Texture2D staticMap_mountain;
        /// <summary>
        /// Captured from mountainTarget and textureTarget at the end of GenerateNoise states 2 and
        /// 3; they stay null until those calls in Initialize have run.
        /// </summary>
        Texture2D mountainTexture;
        Texture2D mountainHeightMap;

        /// <summary>
        /// Four clip-space corners drawn as a two-triangle strip by every full-screen pass.
        /// </summary>
        VertexPositionTexture[] fullScreenVerts;
        VertexDeclaration fullScreenVertsDecl;

        Camera cam;
        Grid grid;
        Water water;

        /// <summary>
        /// The ppTwo shader subtracts MathHelper.Max(brightness, 0) from every colour channel, so
        /// the starting value 1 makes the first frame black. shift is taken off brightness once per
        /// frame in ApplyPostProcessTwo.
        /// </summary>
        float brightness = 1.0f;
        float shift = 0.001f;

        int sc;

        public Game1()
        {
            // Requests a 1024×768 fullscreen back buffer with multisampling; pp and ppt are
            // created from the same xres and yres so the post-process output fills the screen.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferHeight = yres;
            graphics.PreferredBackBufferWidth = xres;
            graphics.PreferMultiSampling = true;
            graphics.IsFullScreen = true;
        }

        protected override void Initialize()
        {
            // Edge length of the three baked textures; a larger value gives finer height and
            // normal detail at the cost of memory and fill rate.
            int res = 1500;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            waterTarget = new RenderTarget2D(graphics.GraphicsDevice, res, res, 1, graphics.GraphicsDevice.DisplayMode.Format);
            mountainTarget = new RenderTarget2D(graphics.GraphicsDevice, res, res, 1, graphics.GraphicsDevice.DisplayMode.Format);
            textureTarget = new RenderTarget2D(graphics.GraphicsDevice, res, res, 1, graphics.GraphicsDevice.DisplayMode.Format);
            pp = new RenderTarget2D(graphics.GraphicsDevice, xres, yres, 1, graphics.GraphicsDevice.DisplayMode.Format);
            ppt = new RenderTarget2D(graphics.GraphicsDevice, xres, yres, 1, graphics.GraphicsDevice.DisplayMode.Format);

            // The depth buffers must be created after their targets because CreateDepthStencil
            // reads each target's size and multisample settings.
            ppDSB = CreateDepthStencil(pp);
            pptDSB = CreateDepthStencil(ppt);
            waterDSB = CreateDepthStencil(waterTarget);
            mountainDSB = CreateDepthStencil(mountainTarget);
            rockDSB = CreateDepthStencil(textureTarget);

            // Both seed maps and setupShader must be ready before the GenerateNoise calls below,
            // which bind noiseFx and the seed textures.
            staticMap = GetStaticMap(32);
            staticMap_mountain = GetStaticMap(8);
            setupShader();

            // fullScreenVerts and its declaration are also needed by GenerateNoise, so they are
            // built before the baking calls.
            fullScreenVerts = SetupQuadRender();
            fullScreenVertsDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionTexture.VertexElements);
            cam = new Camera(this);
            Components.Add(cam);

            grid = new Grid(this);
            grid.Dimension = 500;
            grid.CellSize = 9;
            grid.LoadGraphicsContent();

            // State 2 bakes the height map and state 3 the rock texture; both are only ever
            // written here. xTime becomes time/1e9, so 40 gives 4e-8 and the UV offset (×3 in the
            // shader) is about 1.2e-7, effectively no scroll.
            GenerateNoise(40.0f,2);
            GenerateNoise(50.0f, 3);
            // Fills waterTarget once so the Water constructor below receives a texture with
            // content; Draw overwrites it every frame.
            GenerateNoise(0.1f, 1);

            // Water receives waterTarget's texture here; Update reassigns mWaveMap0 each frame
            // afterwards.
            water = new Water(this, waterTarget.GetTexture());
            
            WaterOptions opt = new WaterOptions();
            
            opt.Width = 3;
            opt.Height = 3;

            opt.CellSpacing = 4500.0f/2.0f;
            opt.WaveMapScale = 6.0f;
            opt.WaterColor = new Vector4(0.5f, 0.76f, 0.75f, 0.5f);

            opt.SunColor = new Vector4(1.0f, 0.8f, 0.4f, 1.0f);
            opt.SunDirection = new Vector3(2.6f, -1, -1.5f);
            opt.SunFactor = 2.5f;
            opt.SunPower = 200;

            water.Options = opt;
            water.Effect = waterFx;
            // Lifts the water's world transform 40 units up the Y axis, so the terrain's lowest
            // heights sit below the surface.
            water.World = Matrix.CreateTranslation(Vector3.UnitY * 40);
            // Water calls DrawObjects with its own matrix to draw the terrain; the callback reuses
            // dispFx and grid, so it must not be invoked before Initialize has compiled dispFx.
            water.RenderObjects = new RenderObjects(DrawObjects);

            Components.Add(water);

            
            
            base.Initialize();
        }        

        protected override void LoadContent()
        {
            // NOOP
        }        

        protected override void UnloadContent()
        {
            waterTarget.Dispose();
            mountainTarget.Dispose();
            textureTarget.Dispose();
            pp.Dispose();
            ppt.Dispose();
        }        

        protected override void Update(GameTime gameTime)
        {
            if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();
            
            base.Update(gameTime);
            // Re-reads waterTarget's texture every frame because Draw regenerates the target's
            // contents each frame.
            water.mWaveMap0 = waterTarget.GetTexture();            
            water.UpdateWaterMaps(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // TotalRealTime.Ticks counts 10,000,000 per second, so xTime rises by 0.01 per second
            // and the base octave's UV shifts 0.03 per second, wrapping staticMap about every 33
            // seconds. It runs before pp is bound because GenerateNoise ends by setting the render
            // target to null, which would unbind pp if called later.
            GenerateNoise(gameTime.TotalRealTime.Ticks,1);
            // The device's default depth buffer is kept so it can be restored once drawing into pp
            // is done.
            DepthStencilBuffer def = this.graphics.GraphicsDevice.DepthStencilBuffer;
            
            this.graphics.GraphicsDevice.SetRenderTarget(0,pp);            
            this.graphics.GraphicsDevice.DepthStencilBuffer = ppDSB;
            this.GraphicsDevice.Clear(new Color(102,118,134));

            // The camera must be given to water before base.Draw, which runs the components'
            // drawing while pp is still the bound target.
            water.SetCamera(cam.View * cam.Projection, cam.vPosition);            

            base.Draw(gameTime);
            

            // Terrain in state 2: heights from mountainHeightMap scaled to at most 750 units,
            // surface coloured from mountainTexture.
            DrawGrid(750,2);
            // The camera is moved only after this frame's scene has been drawn, so the new
            // position and target take effect on later draws.
            UpdateCameraPath(ref cam, (float)gameTime.TotalRealTime.TotalMilliseconds / 1000);
            // The window title shows elapsed seconds followed by the camera position, both taken
            // from the same clock that drives the path.
            base.Window.Title = (gameTime.TotalRealTime.TotalMilliseconds / 1000).ToString() + cam.vPosition.ToString();

            // Unbinding pp resolves it so its texture can be sampled, and the back buffer's own
            // depth buffer goes back in before the post-process passes.
            this.graphics.GraphicsDevice.SetRenderTarget(0, null);
            this.graphics.GraphicsDevice.DepthStencilBuffer=def;
            // ApplyPostProcessOne must run first: it writes ppt, which ApplyPostProcessTwo then
            // reads.
            ApplyPostProcessOne();
            ApplyPostProcessTwo();
           
        }

        /// <summary>
        /// First post-process pass: draws pp through ppO into ppt using ppt's own depth buffer,
        /// then restores the previous target and depth buffer.
        /// </summary>
        private void ApplyPostProcessOne()
        {
            // Saved so that this method leaves the device's depth buffer as it found it.
            DepthStencilBuffer def = this.graphics.GraphicsDevice.DepthStencilBuffer;

            this.graphics.GraphicsDevice.SetRenderTarget(0, ppt);
            this.graphics.GraphicsDevice.DepthStencilBuffer = pptDSB;
            this.graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // The technique is declared as PerlinNoise inside the ppOne source, so the name must
            // match that string rather than describe the effect.
            ppO.CurrentTechnique = ppO.Techniques["PerlinNoise"];
            ppO.Parameters["xTexture"].SetValue(pp.GetTexture());
            
            ppO.Begin();
            foreach (EffectPass pass in ppO.CurrentTechnique.Passes)
            {
                pass.Begin();
                this.graphics.GraphicsDevice.VertexDeclaration = fullScreenVertsDecl;
                // Two triangles from the four-vertex strip cover the whole viewport.
                this.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVerts, 0, 2);
                pass.End();
            }
            ppO.End();

            // The render target must be unset before ppt.GetTexture is read in ApplyPostProcessTwo.
            this.graphics.GraphicsDevice.SetRenderTarget(0, null);
            this.graphics.GraphicsDevice.DepthStencilBuffer = def;
        }

        /// <summary>
        /// Second post-process pass: no render target is bound at this point, so the clear and the
        /// quad go straight to the back buffer.
        /// </summary>
        private void ApplyPostProcessTwo()
        {

            this.graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            ppT.CurrentTechnique = ppT.Techniques["PerlinNoise"];
            ppT.Parameters["xTexture"].SetValue(ppt.GetTexture());

            // With shift = 0.001, brightness falls from 1 by 0.001 per frame, so the fade-in takes
            // 1000 frames. After UpdateCameraPath flips shift to -0.001, brightness rises again and
            // the image darkens.
            brightness -= shift;
            // The clamp keeps the fade-in from brightening the image once brightness goes
            // negative: after 1000 frames it reaches 0, keeps falling, and the shader keeps
            // receiving 0.
            ppT.Parameters["xBrightness"].SetValue(MathHelper.Max(brightness, 0));
            ppT.Begin();
            foreach (EffectPass pass in ppT.CurrentTechnique.Passes)
            {
                pass.Begin();
                this.graphics.GraphicsDevice.VertexDeclaration = fullScreenVertsDecl;
                this.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVerts, 0, 2);
                pass.End();
            }
            ppT.End();
        }

        /// <summary>
        /// Terrain callback for water, drawn with the given matrix as world. Only the height map is
        /// set; rT and texscale keep whatever values dispFx last held, which DrawGrid state 2 sets
        /// to mountainTexture and 80.
        /// </summary>
        private void DrawObjects(Matrix reflMatrix)
        {
            // Culling is turned off so the grid stays visible whichever way the given matrix turns
            // its faces.
            this.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

            dispFx.Parameters["world"].SetValue(reflMatrix);
            dispFx.Parameters["view"].SetValue(cam.View);
            dispFx.Parameters["proj"].SetValue(cam.Projection);
            // Same 750 ceiling as DrawGrid(750, 2), so the terrain drawn here has the same heights
            // as the directly drawn mountains.
            dispFx.Parameters["maxHeight"].SetValue(750);
            dispFx.Parameters["xState"].SetValue(2);
            dispFx.Parameters["dM"].SetValue(mountainHeightMap);

            dispFx.Begin();
            foreach (EffectPass pass in dispFx.CurrentTechnique.Passes)
            {
                pass.Begin();
                grid.Draw();
                pass.End();
            }
            dispFx.End();
        }

        /// <summary>
        /// Draws the grid through dispFx, whose vertex shader raises each vertex to heightmap ×
        /// maxHeight. For example, a sample of 0.5 with maxHeight 750 gives y = 375. state selects
        /// both the texture setup here and the colour path in the pixel shader.
        /// </summary>
        private void DrawGrid(int maxHeight,int state)
        {
            this.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

            dispFx.Parameters["world"].SetValue(Matrix.Identity);
            dispFx.Parameters["view"].SetValue(cam.View);
            dispFx.Parameters["proj"].SetValue(cam.Projection);
            dispFx.Parameters["maxHeight"].SetValue(maxHeight);
            dispFx.Parameters["xState"].SetValue(state);
            
            // State 1 displaces by the water map and tints it blue. State 2 displaces by
            // mountainHeightMap and tiles mountainTexture 80 times across the grid. State 0 leaves
            // every texture parameter as it was.
            switch (state)
            {
                case 1: dispFx.Parameters["dM"].SetValue(waterTarget.GetTexture()); break;
                case 2: dispFx.Parameters["rT"].SetValue(mountainTexture);
                        dispFx.Parameters["texscale"].SetValue(80);
                        dispFx.Parameters["dM"].SetValue(mountainHeightMap); break;
                case 0: break;
            }

            dispFx.Begin();
            foreach (EffectPass pass in dispFx.CurrentTechnique.Passes)
            {
                pass.Begin();
                grid.Draw();
                pass.End();
            }
            dispFx.End();
        }

        private void PlayTone(float startPhase, float phaseStep, float o)
        {
            Random random = new Random();
            
            WaveFile wav;
            int sr = 110250;
            wav = new WaveFile(1, 8, sr);
            Byte[] samples = new Byte[wav.NumChannels * (wav.BitsPerSample / 8) * sr];
            float phase = startPhase;
            for(int i = 0; i < samples.Length; i++)
            {
                phase += phaseStep;
                samples[i] =(byte)(256 * (Math.Sin(i)));
            } 
            wav.SetData(samples, sr);
            Byte[] wavImage = wav.WriteFile();
            PlaySound(wavImage, IntPtr.Zero, SND_MEMORY | 0x0001);
        }

        /// <summary>
        /// Each CameraPath holds a position, a look-at target and a start time in seconds. The
        /// method finds the segment containing secs and eases the camera from one keyframe to the
        /// next. The array is rebuilt on every call.
        /// </summary>
        void UpdateCameraPath(ref Camera cam, float secs)
        {
            CameraPath[] cScene = { 
                            new CameraPath(new Vector3( 800,70,-600), new Vector3(1300,0,0),0),
                            new CameraPath(new Vector3(2063, 53, -1393),  new Vector3(200,50,300),15),
                            new CameraPath(new Vector3(1900, 160, -1200),  new Vector3(200,50,300),21),
                            new CameraPath(new Vector3(1813, 70, 726), new Vector3(0, 70, 0),41),
                            new CameraPath(new Vector3(500,50,1234),new Vector3(-700,200,-2200),51),
                            new CameraPath(new Vector3(50,90,0), new Vector3(-1400,50,0),62),
                            new CameraPath(new Vector3(-600,70,300),new Vector3(-600,50,200),72),
                            new CameraPath(new Vector3(80,50,-800),new Vector3(-500,70,500),85),
                            new CameraPath(new Vector3(-200,70,-1000),new Vector3(0,40,-1000),96),
                            new CameraPath(new Vector3(500,50,-1600),new Vector3(0,0,0),110),
                            new CameraPath(new Vector3(800,50,-1200),new Vector3(-700,200,-2000),128),
                            new CameraPath(new Vector3(2200,90,700),new Vector3(-500,0,-200),148),
                            new CameraPath(new Vector3(2200,42,1000), new Vector3(-500, 500, -200),157),
                            new CameraPath(new Vector3(1700,42,700),new Vector3(-500, 500, -600),164),
                            new CameraPath(new Vector3(1700,41,700),new Vector3(0, 0, 0),190)

                          };
            int k=0;
            // The loop keeps the last matching segment, so at an exact keyframe time the later
            // segment wins: secs = 15 matches both i = 0 and i = 1 and gives k = 1. If nothing
            // matches, k stays 0.
            for (int i = 0; i < cScene.Length-1;i++ )
            {
                if (secs >= cScene[i].Time && secs <= cScene[i + 1].Time)
                {
                    k = i;
                }
                
            }
            // Exit fires three seconds before the last keyframe (190), so the final segment is
            // never completed.
            if (secs >= 187)
            {
                this.Exit();
            }
            // Segment 12 runs from 157 to 164 s. brightness is reset to 0 on every frame inside
            // it, and ApplyPostProcessTwo then adds 0.001. Once secs passes 164, brightness climbs
            // by 0.001 per frame and the image fades toward black.
            if (k == 12)
            {
                brightness = 0;
                shift = -0.001f;
            }
            // t is the fraction of the segment elapsed. At secs = 18 in segment 1 (15 to 21 s), t
            // = 3/6 = 0.5, which SmoothStep maps to 0.5, the midpoint between the two keyframes.
            float t = (secs - cScene[k].Time) / (cScene[k + 1].Time - cScene[k].Time);
            cam.vPosition = SmoothStep(cScene[k].Position, cScene[k + 1].Position, t);
            cam.vTarget = SmoothStep(cScene[k].Target, cScene[k + 1].Target, t);


        }

        /// <summary>
        /// Blends two vectors with eased weight q. q = 0 gives o and q = 1 gives t, so the camera
        /// starts and ends each segment with zero speed.
        /// </summary>
        Vector3 SmoothStep(Vector3 o, Vector3 t, float f)
        {
            float q = SmoothStep(0, 1, f);
            return (1 - q) * o + q * t;
        }

        /// <summary>
        /// With a = 0 and b = 1 the input is clamped to [0, 1] and returns 3x² − 2x³. For example,
        /// x = 0.25 gives 0.0625 × 2.5 = 0.15625.
        /// </summary>
        float SmoothStep(float a, float b, float x)
        {
            if (x < a) return 0;
            if (x >= b) return 1;
            x = (x - a) / (b - a);
            return x * x * (3 - 2 * x);
        }

        /// <summary>
        /// Renders one full-screen pass of noiseFx into the target chosen by state: 1 for water, 2
        /// for mountain height, 3 for rock texture. Any other state draws into whatever target is
        /// currently bound. The device is always left with no render target and its original depth
        /// buffer.
        /// </summary>
        void GenerateNoise(float time,int state)
        {

            DepthStencilBuffer def = this.graphics.GraphicsDevice.DepthStencilBuffer;
            if (state == 1)
            {
                this.graphics.GraphicsDevice.SetRenderTarget(0, waterTarget);
                this.graphics.GraphicsDevice.DepthStencilBuffer = waterDSB;
            }

            if (state == 2)
            {
                this.graphics.GraphicsDevice.SetRenderTarget(0, mountainTarget);
                this.graphics.GraphicsDevice.DepthStencilBuffer = mountainDSB;
            }

            if (state == 3)
            {
                this.graphics.GraphicsDevice.SetRenderTarget(0, textureTarget);
                this.graphics.GraphicsDevice.DepthStencilBuffer = rockDSB;
            }

            // The clear covers the whole target, so each call replaces rather than accumulates the
            // previous contents.
            this.graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

  
            noiseFx.CurrentTechnique = noiseFx.Techniques["PerlinNoise"];

            if (state == 1)
            {
                // The water map uses the finer 32×32 seed; states 2 and 3 share the 8×8 seed,
                // which gives broader features.
                noiseFx.Parameters["xTexture"].SetValue(staticMap);
            }

            if (state == 2 || state == 3)
            {
                noiseFx.Parameters["xTexture"].SetValue(staticMap_mountain);
            }

            noiseFx.Parameters["xOvercast"].SetValue(1.1f);
            noiseFx.Parameters["xState"].SetValue(state);
            // The shader multiplies xTime by 3 and adds it to every octave's UV, so time only
            // scrolls the pattern. For example, a time of 1e9 moves it by 3 UV units, a whole
            // number of wraps.
            noiseFx.Parameters["xTime"].SetValue(time/1000000000.0f);
            noiseFx.Begin();
            foreach (EffectPass pass in noiseFx.CurrentTechnique.Passes)
            {
                pass.Begin();
                this.graphics.GraphicsDevice.VertexDeclaration = fullScreenVertsDecl;
                this.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVerts, 0, 2);
                pass.End();
            }
            noiseFx.End();
            // Unbinding resolves the target; only after this may its texture be read, which is why
            // the height map and rock texture are captured below.
            this.graphics.GraphicsDevice.SetRenderTarget(0, null);
            if (state == 2)
            {
                mountainHeightMap = mountainTarget.GetTexture();
            }

            if (state == 3)
            {
                mountainTexture = textureTarget.GetTexture();
            }

            graphics.GraphicsDevice.DepthStencilBuffer = def;
        }

        /// <summary>
        /// Builds a depth buffer matching the target's dimensions and multisampling, in the format
        /// of the device's current depth buffer. The device must still have a depth buffer bound
        /// when this is called.
        /// </summary>
        public static DepthStencilBuffer CreateDepthStencil(RenderTarget2D target)
        {
            return new DepthStencilBuffer(target.GraphicsDevice, target.Width, target.Height,
                    target.GraphicsDevice.DepthStencilBuffer.Format, target.MultiSampleType,target.MultiSampleQuality);
        }


        /// <summary>
        /// Builds a res×res texture whose red channel is taken from a fixed table. The noise shader
        /// copies red into green and blue, so only red matters.
        /// </summary>
        private Texture2D GetStaticMap(int res)
        {
            int[] data = 
            {
                174,140,158,187,184,84,114,30,17,125,228,107,18,19,152,88,162,167,77,126,190,27,27,47,41,34,30,
                206,83,230,88,51,185,156,182,249,184,98,214,103,45,164,234,174,144,160,179,154,244,250,73,47,194,
                124,210,147,112,111,145,149,53,163,202,42,36,177,177,116,92,157,159,63,207,229,81,25,47,108,157,
                136,110,131,217,87,157,41,111,61,201,35,136,72,208,65,49,136,217,192,137,222,238,63,62,86,91,9,94,
                220,42,184,99,4,209,9,39,177,200,114,139,250,65,116,169,56,20,86,110,142,179,199,63,110,225,190,
                153,46,68,130,251,147,201,146,18,17,190,132,118,199,25,127,190,103,53,142,157,121,148,5,65,4,154,
                207,40,97,121,244,33,19,110,247,108,70,117,247,49,173,97,152,121,142,223,166,117,52,8,215,57,83,
                32,31,153,63,64,247,248,249,106,175,151,201,99,99,88,33,18,120,240,60,93,238,24,251,139,178,35,243,
                90,242,89,160,186,205,241,78,94,45,5,124,253,54,66,176,1,174,43,123,77,83,34,143,229,251,244,48,
                7,157,178,141,211,5,158,119,86,245,14,149,113,9,193,227,114,116,62,38,172,102,249,220,134,167,165,
                6,207,201,186,190,215,192,71,191,121,118,167,248,151,201,90,10,159,149,10,67,145,62,28,113,188,
                206,131,160,162,213,7,44,94,152,167,140,58,79,188,175,193,1,105,250,203,69,142,225,11,239,61,239,
                156,97,116,145,173,73,2,9,61,166,29,163,111,123,153,253,34,205,206,80,215,90,129,143,211,32,165,
                119,63,160,148,178,152,22,142,252,36,21,221,240,77,179,114,27,227,197,139,79,171,144,190,61,32,
                235,24,66,223,227,188,141,163,137,200,155,17,106,11,89,235,155,216,13,238,221,3,36,230,102,170,14,
                147,85,203,174,225,86,146,171,253,76,29,63,87,80,77,194,233,214,9,121,185,49,98,15,182,177,78,65,
                232,242,90,120,57,174,248,77,189,25,184,185,215,94,91,159,126,153,180,157,144,63,57,16,92,49,83,98,
                241,187,247,48,8,80,193,10,240,163,6,167,87,254,4,208,29,78,160,90,213,194,143,28,251,175,176,169,
                184,74,27,7,91,150,91,1,32,136,177,134,156,80,173,218,146,12,69,144,58,104,242,14
            };
            Color[] output = new Color[res * res];
            for (int i = 0; i < res; i++)
            {
                for (int j = 0; j < res; j++)
                {
                    // output is row-major with j as the row. Pixel (i, j) reads entry ((i + j) ×
                    // j) mod 512, so the table must hold at least 512 values. For example, res 8,
                    // i = 3, j = 2 reads entry 10 into output index 19. Row 0 always reads entry
                    // 0.
                    output[i + j * res] = new Color((byte)data[((i + j) * j) % 512], 0, 0);
                }
            }
            // One mip level and Color format; the texture is filled once and never written again.
            Texture2D texture = new Texture2D(graphics.GraphicsDevice, res, res, 1, TextureUsage.None, SurfaceFormat.Color);
            texture.SetData(output);
            return texture;
        }

        /// <summary>
        /// Clip-space positions span −1..1 so no matrices are needed. Texture v is 1 at the top
        /// edge (y = 1) and 0 at the bottom.
        /// </summary>
        private VertexPositionTexture[] SetupQuadRender()
        {
            VertexPositionTexture[] verts = new VertexPositionTexture[4];
            verts[0] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 1));
            verts[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 1));
            verts[2] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 0));
            verts[3] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 0));
            return verts;
        }

        /// <summary>
        /// Compiles each embedded effect for Windows at startup and creates the Effect objects on
        /// the current device. A syntax error in any string surfaces here rather than at build
        /// time.
        /// </summary>
        private void setupShader()
        {
            // noise sums six octaves at doubling frequencies with weights 1/2, 1/4, 1/8, 1/16,
            // 1/32 and 1/32, which add up to 1. snoise maps that to −1..1. State 1 packs a
            // normalised vector as n/3 + 0.5, state 2 is one signed octave, and state 3 averages
            // two turbulence sums and adds 0.2.
            noiseShader = @"texture2D xTexture;int xState;sampler2D TextureSampler = sampler_state{  Texture=<xTexture>;  MinFilter=Anisotropic;  MagFilter=Anisotropic;  MipFilter=Anisotropic;  AddressU=wrap;  AddressV=wrap;};float xTime=0;float xOvercast=1.1;float move=3;struct VP{  float4 Position : POSITION;  float2 TextureCoords : TEXCOORD0;}; struct PF{  float4 Color : COLOR0;};float4 noise(float2 TextureCoords){  float4 perlin;  perlin=tex2D(TextureSampler, (TextureCoords)+xTime*move)/2;  perlin+=tex2D(TextureSampler,-(TextureCoords)*2+xTime*move)/4;  perlin+=tex2D(TextureSampler,(TextureCoords)*4+xTime*move)/8;  perlin+=tex2D(TextureSampler,(TextureCoords)*8+xTime*move)/16;  perlin+=tex2D(TextureSampler,(TextureCoords)*16+xTime*move)/32;  perlin+=tex2D(TextureSampler,(TextureCoords)*32+xTime*move)/32;  perlin.a=1;  perlin.g=perlin.b=perlin.r;  return perlin;}float4 snoise(float2 tC){  return 2*noise(tC)-1;}float4 fs(float2 tC,int miF,int maF){  float4 value=0;  for(int f=miF;f<maF;f*=2){    value+=snoise(tC*f)/f;    }  return value;}float4 tb(float2 tC,int miF,int maF){  float4 value=0;  for(int f=miF;f<maF;f*=2){    value+=abs(snoise(tC*f))/f;    }  return value;}VP PV(float4 inPos:POSITION,float2 intC: TEXCOORD){  VP Output = (VP) 0;  Output.Position=inPos;  Output.TextureCoords=intC;  return Output;}PF PP(VP PSIn){  PF Output = (PF)0;  if(xState==1)  {     float3 n;    n.x=0.2*(1-tb(PSIn.TextureCoords,1,5).r);    n.y=0.6*tb(PSIn.TextureCoords*2,1,5).r;    n.z=1-tb(PSIn.TextureCoords*1.3,1,5).r;    n=n/3+0.5;    Output.Color=float4(normalize(n),1);  }  if(xState==2)  {    Output.Color=fs(PSIn.TextureCoords,1,2);  }if(xState==3){Output.Color=(tb(PSIn.TextureCoords,1,2)+tb(PSIn.TextureCoords,1,8))/4+0.2;Output.Color.a=1;}  return Output;}technique PerlinNoise{  pass Pass0{    VertexShader = compile vs_1_1 PV();    PixelShader=compile ps_3_0 PP();  }}";
            noiseFxComp = Effect.CompileEffectFromSource(noiseShader, null, null, CompilerOptions.None, TargetPlatform.Windows);
            noiseFx = new Effect(this.GraphicsDevice, noiseFxComp.GetEffectCode(), CompilerOptions.None, null);


            // The vertex shader reads height with tex2Dlod because ordinary tex2D has no
            // derivatives in a vertex shader. The pixel shader darkens a texel by 10× the height
            // drop when its left neighbour (0.007 UV away) is lower and its right is higher. For
            // example, heights 0.40, 0.45 and 0.50 give a factor of 1 − 0.5 = 0.5.
            displacementShader = @"float4x4 world;   float4x4 view;float4x4 proj;float maxHeight = 128;float texscale=2; int xState=1;float4 lightPos=float4(1,1,1,1);texture2D dM, rT;sampler dS = sampler_state{    Texture = <dM>;    MinFilter=Anisotropic;    MagFilter=Anisotropic;    MipFilter=Anisotropic;    AddressU = Clamp;    AddressV = Clamp;};sampler ts = sampler_state{  Texture = <rT>;  MinFilter=Anisotropic;  MagFilter=Anisotropic;  MipFilter=Anisotropic;  AddressU = Wrap;  AddressV = Wrap;};struct VS_INPUT {  float4 position : POSITION;  float4 uv : TEXCOORD0;  float4 normal : NORMAL0;};struct VS_OUTPUT{  float4 position : POSITION;  float4 uv : TEXCOORD0;  float4 worldPos : TEXCOORD1;  float4 normal : NORMAL0;};VS_OUTPUT T(VS_INPUT In){  VS_OUTPUT Out = (VS_OUTPUT)0;  float4x4 viewProj = mul(view, proj);                float4x4 worldViewProj= mul(world, viewProj);             float height = tex2Dlod(dS, float4(In.uv.xy , 0 , 0 ) );  In.position.y = height * maxHeight;  Out.worldPos = mul(In.position, world);                             Out.position = mul( In.position , worldViewProj);  Out.uv = In.uv;  Out.normal=In.normal;  return Out;}float4 P(in float4 worldPos : TEXCOORD1, in float4 normal : NORMAL0, in float4 uv : TEXCOORD0) : COLOR{  float4 c=0;    if(xState==1)      c=float4(0,0.1,0.4,1)+tex2D(dS,uv);    if(xState==2)      c=tex2D(ts,uv*texscale);float4 l;l.x=tex2D(dS,float2(uv.x+0.007,uv.y)).r;l.y=tex2D(dS,float2(uv.x,uv.y)).r;l.z=tex2D(dS,float2(uv.x-0.007,uv.y)).r;if(l.x<l.y && l.z>l.y){c.rgb*=1-float3(l.y-l.x,l.y-l.x,l.y-l.x)*10;}return c;}technique GridDraw{  pass P0  {    vertexShader = compile vs_3_0 T();    pixelShader = compile ps_3_0 P();  }}";
            dispFxComp = Effect.CompileEffectFromSource(displacementShader, null, null, CompilerOptions.None, TargetPlatform.Windows);
            dispFx = new Effect(this.GraphicsDevice, dispFxComp.GetEffectCode(), CompilerOptions.None, null);

            // Reflection strength follows the Schlick Fresnel term with R0 = 0.02037 plus 0.007
            // per unit of eye height, capped at 1. For example, at eye height 70 looking straight
            // down, f = 0.02 + 0.49 ≈ 0.51. Below the surface f is 0, so only refraction shows,
            // and the sun highlight uses factor 7 and power 55.
            waterShader = @"float4x4 World;float4x4 WorldViewProj;float4 WaterColor;float3 SunDirection;float4 SunColor;float SunFactor;float  SunPower;float3 EyePos;texture WaveMap0;texture ReflectMap;texture RefractMap;float TexScale;static const float  R0 = 0.02037f;sampler WaveMapS0 = sampler_state{ Texture = <WaveMap0>; MinFilter = LINEAR; MagFilter = LINEAR; MipFilter = LINEAR; AddressU = WRAP; AddressV = WRAP;};sampler ReflectMapS = sampler_state{ Texture = <ReflectMap>; MinFilter = LINEAR; MagFilter = LINEAR; MipFilter = LINEAR; AddressU = CLAMP; AddressV = CLAMP;};sampler RefractMapS = sampler_state{ Texture = <RefractMap>; MinFilter = LINEAR; MagFilter = LINEAR; MipFilter = LINEAR; AddressU = CLAMP; AddressV = CLAMP;};struct OutputVS{ float4 posH   : POSITION0; float3 toEyeW  : TEXCOORD0; float2 tex0   : TEXCOORD1; float4 projTexC  : TEXCOORD3; float4 pos   : TEXCOORD4;};OutputVS WaterVS( float3 posL : POSITION0, float2 texC  : TEXCOORD0){ OutputVS outVS = (OutputVS)0;  float3 posW = mul(float4(posL, 1.0f), World).xyz; outVS.pos.xyz = posW; outVS.pos.w = 1.0f;  outVS.toEyeW = posW - EyePos;  outVS.posH = mul(float4(posL, 1.0f), WorldViewProj);  outVS.tex0 = (texC * TexScale);  outVS.projTexC = outVS.posH;  return outVS;}float4 WaterPS( float3 toEyeW : TEXCOORD0, float2 tex0 : TEXCOORD1, float4 projTexC : TEXCOORD3, float4 pos : TEXCOORD4) : COLOR{ projTexC.xyz /= projTexC.w;       projTexC.x = 0.5f*projTexC.x + 0.5f;  projTexC.y = -0.5f*projTexC.y + 0.5f; projTexC.z = .1f / projTexC.z;  toEyeW  = normalize(toEyeW);  float3 lightVecW = -SunDirection;  float3 normalT0 = tex2D(WaveMapS0, tex0);  normalT0.yz = normalT0.zy;   normalT0 = 2.0f*normalT0 - 1.0f;  float3 normalT = normalize(0.5f*(normalT0)); float3 n1 = float3(0,1,0);  float3 R = normalize(reflect(toEyeW,normalT));  float4 finalColor; finalColor.a = 1; float ang = saturate(dot(-toEyeW,n1)); float f = R0 + (1.0f-R0) * pow(1.0f-ang,5.0);  f = min(1.0f, f + 0.007f * EyePos.y);  float sunFactor = SunFactor; float sunPower = SunPower;  if(EyePos.y < pos.y) {  sunFactor = 7.0f;  sunPower = 55.0f; } float3 sunlight = sunFactor * pow(saturate(dot(R, lightVecW)), sunPower) * SunColor; float4 refl = tex2D(ReflectMapS, projTexC.xy + projTexC.z * normalT.xz); float4 refr = tex2D(RefractMapS, projTexC.xy - projTexC.z * normalT.xz);  if(EyePos.y < pos.y) {  f = 0.0f; }  finalColor.rgb = WaterColor * lerp( refr, refl, f) + sunlight;  return finalColor;}technique WaterTech{ pass Pass1 {  vertexShader = compile vs_2_0 WaterVS();  pixelShader = compile ps_2_0 WaterPS(); }  }";
            waterFxComp = Effect.CompileEffectFromSource(waterShader, null, null, CompilerOptions.None, TargetPlatform.Windows);
            waterFx = new Effect(this.GraphicsDevice, waterFxComp.GetEffectCode(), CompilerOptions.None, null);

                // Averages a 3×3 neighbourhood 0.002 UV wide and adds 0.03 of that average per
                // bright sample. It then darkens the image by |v − 0.5| × 0.6 per channel, scaled
                // 0.4 for red, 1.2 for green and 1.1 for blue. Finally it raises contrast: grey
                // 0.5 has luma 0.5, and 0.5 × 1.6 − 0.15 gives 0.65.
                ppOne=@"texture2D xTexture;sampler2D input = sampler_state{  Texture=<xTexture>;  MinFilter=Anisotropic;  MagFilter=Anisotropic;  MipFilter=Anisotropic;  AddressU=wrap;  AddressV=wrap;};struct VP{  float4 Position : POSITION;  float2 TextureCoords : TEXCOORD0;}; struct PF{  float4 Color : COLOR0;};float4 getBleachBypass(float4 color, float contrast, float offset){float3 color_value;float brightness=0.30 * color.r + 0.59 * color.g + 0.11*color.b; color_value.r=color.r-brightness; color_value.g=color.g-brightness; color_value.b=color.b-brightness; brightness=brightness*contrast-offset; float4 final=0;final.r=brightness+color_value.r; final.g=brightness+color_value.g; final.b=brightness+color_value.b;final.a=1;return final; }float4 getShillouette(float2 uv){ float2 center=float2(0.5,0.5); uv=center-uv; float r=sqrt(uv.x*uv.x+uv.y*uv.y); float4 final=float4(1,1,1,0); final.a=abs(uv.y)*0.6;  return final;}VP PV(float4 inPos:POSITION,float2 intC: TEXCOORD){  VP Output = (VP) 0;  Output.Position=inPos;  Output.TextureCoords=intC;  return Output;}PF PP(VP PSIn){  PF Output = (PF)0;float threshold=0.5f;float width=.002;float2 c[9] = { float2(-width, -width), float2( 0.00 , -width),float2(width, -width),float2(-width, 0.00 ),float2( 0.0, 0.0),float2( width, 0 ),float2(-width, width),float2( 0.00 , width),float2( width,width)};float4 col[9];bool bloom[9];float4 final=0.0;for (int i=0; i < 9; i++) {col[i] = tex2D(input, PSIn.TextureCoords + c[i]);final+=col[i];bloom[i]=col[i]>threshold; }final=final/9;final.a=1; float4 original=tex2D(input,PSIn.TextureCoords);for(int y=0;y<9;y++){if(bloom[y]){original+=0.03*final; }}original.b-=getShillouette(PSIn.TextureCoords).a*1.1;original.r-=getShillouette(PSIn.TextureCoords).a*0.4;original.g-=getShillouette(PSIn.TextureCoords).a*1.2;original=getBleachBypass(original,1.6,0.15);  Output.Color=original;Output.Color.a=1;  return Output;}technique PerlinNoise{  pass Pass0{    VertexShader = compile vs_1_1 PV();    PixelShader=compile ps_3_0 PP();  }}";
                ppOComp = Effect.CompileEffectFromSource(ppOne, null, null, CompilerOptions.None, TargetPlatform.Windows);
                ppO = new Effect(this.GraphicsDevice, ppOComp.GetEffectCode(), CompilerOptions.None, null);

                // grb averages seven samples scaled toward the centre from 1 down to 0.96, a
                // slight radial blur. Red and blue are re-sampled 0.0016 UV to either side and
                // blended in at 0.82, then xBrightness is subtracted from every channel.
                ppTwo = @"texture2D xTexture;float xBrightness=0;sampler2D input = sampler_state{  Texture=<xTexture>;  MinFilter=Anisotropic;  MagFilter=Anisotropic;  MipFilter=Anisotropic;  AddressU=wrap;  AddressV=wrap;};struct VP{  float4 Position : POSITION;  float2 TextureCoords : TEXCOORD0;}; struct PF{  float4 Color : COLOR0;};float4 grb(float2 uv){ int samples=7; half4 c = 0; uv-=float2(0.5,0.5); float2 Center = float2(0.5,0.5); for(int i=0; i<samples; i++) {  float scale = 1 + (-0.04) * (i/(float)(samples-1.0));  c += tex2D(input, uv.xy*scale + Center ); } c /= samples; return c;}VP PV(float4 inPos:POSITION,float2 intC: TEXCOORD){  VP Output = (VP) 0;  Output.Position=inPos;  Output.TextureCoords=intC;  return Output;}PF PP(VP PSIn){  PF Output = (PF)0;float shift=0.0016f;float factor=0.82f;  float4 color=grb(PSIn.TextureCoords);float r_shift=grb(float2((PSIn.TextureCoords.x+shift),PSIn.TextureCoords.y)).r;  float b_shift=grb(float2((PSIn.TextureCoords.x-shift),PSIn.TextureCoords.y)).b;color.r=color.r*(1-factor)+r_shift*factor;color.b=color.b*(1-factor)+b_shift*factor;color.a=1;Output.Color=color;Output.Color-=xBrightness;Output.Color.a=1;return Output;}technique PerlinNoise{  pass Pass0{    VertexShader = compile vs_1_1 PV();    PixelShader=compile ps_3_0 PP();  }}";
                ppTComp = Effect.CompileEffectFromSource(ppTwo, null, null, CompilerOptions.None, TargetPlatform.Windows);
                ppT = new Effect(this.GraphicsDevice, ppTComp.GetEffectCode(), CompilerOptions.None, null);
        }
    }
}
