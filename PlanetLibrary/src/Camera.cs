/*
 * A camera at fLocalPosition looking at a target point, with a perspective projection built from
 * the viewport's aspect ratio and the near and far clip planes. UpdateCamera (run by Update each
 * frame) rebuilds both matrices from the current position and target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlanetLibrary
{
    public class Camera : GameComponent
    {
        private Vector3 target;

        public Viewport fViewport;
        public Vector3 fLocalPosition;
        public float NearClip { get; set; }
        public float FarClip { get; set; }
        public bool AcceptInput { get; set; }
        public Matrix ViewMatrix { get; private set; }
        public Matrix ProjectionMatrix { get; private set; }
        public Vector3 Position { get { return fLocalPosition; } }

        public Camera(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Point the camera at a target; the view follows it from wherever the camera moves.
        /// </summary>
        public void LookAt(Vector3 target)
        {
            this.target = target;
        }

        public void UpdateCamera(float elapsedTime)
        {
            ViewMatrix = Matrix.CreateLookAt(fLocalPosition, target, Vector3.Up);
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, fViewport.AspectRatio, NearClip, FarClip);
        }

        public override void Update(GameTime gameTime)
        {
            UpdateCamera((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }
    }
}
