/*
 * Draws a sphere as six cube faces that share one radius and one position callback. Set
 * CreatePosition before Initialize, because each face receives it when it is built. Call
 * Initialize before Draw, because Draw uses the faces it creates. Draw runs the optional device
 * and shader hooks, passing them this sphere, and then draws each face with the shared shader.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PlanetLibrary
{
    public class Sphere
    {
        private CubeFace front;
        private CubeFace back;
        private CubeFace left;
        private CubeFace right;
        private CubeFace top;
        private CubeFace bottom;
        private float radius;

        public GraphicsDevice Device { get; set; }
        public Effect Shader { get; set; }
        public Matrix WorldViewProjectionMatrix;
        public Matrix WorldMatrix;
        public Matrix ViewMatrix;
        public Matrix ProjectionMatrix;
        public Vector3 CameraPosition;
        public Vector3 LightPosition;
        public Texture2D Texture;
        public SetDeviceParametersDelegate SetDeviceParameters { get; set; }
        public SetShaderParametersDelegate SetShaderParameters { get; set; }
        public CreatePositionDelegate CreatePosition { get; set; }
        public float Radius { get { return radius; } }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        
        public Sphere(GraphicsDevice device, float radius, Effect shader)
        {
            this.Device = device;
            this.Shader = shader;
            this.radius = radius;
            // Color starts white, while Alpha gets no value here and so stays zero.
            this.Color = Color.White;
        }

        /// <summary>
        /// Builds a new set of faces every time it runs, replacing any earlier ones.
        /// </summary>
        public virtual void Initialize()
        {
            front = new CubeFace(Device, Face.Front, radius, CreatePosition);
            back = new CubeFace(Device, Face.Back, radius, CreatePosition);
            left = new CubeFace(Device, Face.Left, radius, CreatePosition);
            right = new CubeFace(Device, Face.Right, radius, CreatePosition);
            top = new CubeFace(Device, Face.Top, radius, CreatePosition);
            bottom = new CubeFace(Device, Face.Bottom, radius, CreatePosition);
        }

        public void Draw()
        {
            // A null hook is skipped, so whatever device state or shader values were set before
            // stay in place.
            if (SetDeviceParameters != null)
                SetDeviceParameters(this);
            if (SetShaderParameters != null)
                SetShaderParameters(this);
            // The faces draw after both hooks, so they use the state and values just set.
            front.Draw(Shader);
            back.Draw(Shader);
            left.Draw(Shader);
            right.Draw(Shader);
            top.Draw(Shader);
            bottom.Draw(Shader);
        }
    }
}
