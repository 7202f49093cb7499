/*
 * Holds a look-at camera's position, target and up vector, builds the view and projection matrices
 * from them on each read, and moves the position along the world axes from keyboard input on every
 * update. The target is never changed here, so moving the position swings the view around a fixed
 * point rather than panning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CloudDemo
{
    public class Camera : GameComponent
    {
        public Vector3 vPosition = new Vector3(2000f, 53f, -1390f);
        public Vector3 vTarget = Vector3.Zero;
        public Vector3 UpVector = Vector3.Up;
        /// <summary>
        /// Stored in degrees and converted to radians only when the projection is built.
        /// </summary>
        public float FieldOfView = 100f;

        public Matrix View
        {
            get
            {
                return Matrix.CreateLookAt(vPosition, vTarget, UpVector);
            }
        }

        public Matrix Projection
        {
            get
            {
                // Read from the window on every access, so the projection follows window resizes.
                float aspectRatio = (float)Game.Window.ClientBounds.Width / Game.Window.ClientBounds.Height;
                // The near plane is 1 unit and the far plane is 10000 units.
                return Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(FieldOfView), aspectRatio, 1f, 10000f);
            }
        }

        private KeyboardState currentKeyboardState = new KeyboardState();

        public Camera(Game game)
            : base(game)
        { }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            currentKeyboardState = Keyboard.GetState();
            // The speed is 0.1 units per millisecond. For example, a 16 ms frame moves the camera
            // 1.6 units, so speed does not depend on frame rate.
            float frameTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // move forward and back
            if (currentKeyboardState.IsKeyDown(Keys.Up) || currentKeyboardState.IsKeyDown(Keys.W))
                vPosition.Z += frameTime * 0.1f;
            // If opposite keys are held together, both branches run and the moves cancel out.
            if (currentKeyboardState.IsKeyDown(Keys.Down) || currentKeyboardState.IsKeyDown(Keys.S))
                vPosition.Z -= frameTime * 0.1f;

            // move left and right
            if (currentKeyboardState.IsKeyDown(Keys.Right) || currentKeyboardState.IsKeyDown(Keys.D))
                vPosition.X += frameTime * 0.1f;
            if (currentKeyboardState.IsKeyDown(Keys.Left) || currentKeyboardState.IsKeyDown(Keys.A))
                vPosition.X -= frameTime * 0.1f;

            // altitude movements
            if (currentKeyboardState.IsKeyDown(Keys.Q))
                vPosition.Y += frameTime * 0.1f;
            if (currentKeyboardState.IsKeyDown(Keys.E))
                vPosition.Y -= frameTime * 0.1f;

            base.Update(gameTime);
        }
    }
}
