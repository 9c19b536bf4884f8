/*
 * Builds a game and its graphics device, loads two shader effects from the Content folder, then
 * calls CubeFace.CreatePatchIndices before constructing the planet, since the planet is built
 * right after it on the same device. The planet is then initialized, given a light position and
 * camera matrices, and drawn once. The test passes if a vertex buffer is bound to the device after
 * the draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PlanetLibrary;
using Xunit;

namespace Guardian.Tests
{
    public class ReadmeExampleTests
    {
        [Fact]
        public void ReadmeExampleBuildsAndDrawsAPlanet()
        {
            Game game = new Game();
            new GraphicsDeviceManager(game).CreateDevice();
            GraphicsDevice device = game.GraphicsDevice;
            game.Content.RootDirectory = "Content";

            CubeFace.CreatePatchIndices(device);
            Planet planet = new Planet(device, 40f,
                game.Content.Load<Effect>(@"shaders\groundfromspace"), null,
                game.Content.Load<Effect>(@"shaders\waterfromspace"));
            planet.Initialize();
            planet.SetLightPosition(new Vector3(-9000f, 0f, -9000f));

            Vector3 eye = new Vector3(0f, 0f, 120f);
            planet.SetCameraValues(eye, Matrix.Identity,
                Matrix.CreateLookAt(eye, Vector3.Zero, Vector3.Up),
                Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f / 9f, 1f, 500f));
            planet.Draw(1f);

            Assert.NotNull(device.Vertices[0].VertexBuffer);
        }
    }
}
