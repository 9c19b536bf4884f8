/*
 * Turns a sphere into a lumpy asteroid. Initialize installs its own device, shader and position
 * hooks, picks a random offset into noise space, and then builds the faces. Each vertex direction
 * is shifted by that offset and fed to fractal noise, which raises or lowers the surface.
 * SetCameraValues must supply the matrices and eye position before Draw, which passes them to the
 * shader.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PlanetLibrary
{
    public class Asteroid : Sphere
    {
        private Vector3 offset;

        public Asteroid(GraphicsDevice device, float radius, Effect shader) 
            : base(device, radius, shader)
        {
        }

        public void Initialize()
        {
            Random rnd = new Random();
            // Each component lies in [0, 1), so each build samples a different part of the noise
            // field and gets a different shape.
            offset = new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble());
            SetDeviceParameters = new SetDeviceParametersDelegate(AsteroidSetDeviceParameters);
            SetShaderParameters = new SetShaderParametersDelegate(AsteroidSetShaderParameters);
            CreatePosition = new CreatePositionDelegate(AsteroidCreatePosition);
            base.Initialize();
        }

        public void Rebuild()
        {
            Initialize();
        }

        public void SetCameraValues(Vector3 cameraPosition, Matrix world, Matrix view, Matrix projection)
        {
            CameraPosition = cameraPosition;
            // World, then view, then projection: the order that XNA's row-vector matrices need.
            WorldViewProjectionMatrix = world * view * projection;
            WorldMatrix = world;
            ViewMatrix = view;
            ProjectionMatrix = projection;
        }

        public void AsteroidSetDeviceParameters(Sphere sphere)
        {
            // Culls counter-clockwise faces and draws opaque, with depth testing and depth writing
            // on.
            Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            Device.RenderState.AlphaBlendEnable = false;
            Device.RenderState.DepthBufferEnable = true;
            Device.RenderState.DepthBufferWriteEnable = true;
            Device.VertexDeclaration = CubeFace.CubeFaceVertexDeclaration;
        }

        public void AsteroidSetShaderParameters(Sphere sphere)
        {
            Shader.Parameters["WorldViewProjectionMatrix"].SetValue(WorldViewProjectionMatrix);
            Shader.Parameters["WorldMatrix"].SetValue(WorldMatrix);
            Shader.Parameters["EyePosition"].SetValue(CameraPosition);
            Shader.Parameters["LightPosition"].SetValue(LightPosition);
            Shader.Parameters["Color"].SetValue(Color.ToVector4());
            Shader.Parameters["RockTexture"].SetValue(Texture);
        }

        protected void AsteroidCreatePosition(ref Vector3 InPosition, out Vector3 OutPosition)
        {
            Vector3 base_pos = InPosition;
            base_pos.Normalize();
            Vector3 noise_point = base_pos;
            noise_point *= 1.0f;
            noise_point += offset;
            // Only the direction of the input counts, not its length. Example: radius 100 and
            // noise 0.25 give 0.25 × 12 = 3, so the vertex ends up 103 units out along its
            // direction.
            float noise = (float)Noise.FractalBrownianMotion(noise_point.X, noise_point.Y, noise_point.Z, 8);
            noise *= 12.0f;
            OutPosition = base_pos * (Radius + noise);
        }
    }
}
