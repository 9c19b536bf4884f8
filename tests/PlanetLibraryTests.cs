/*
 * Tests the planet library directly. Subclasses expose the protected surface-position functions,
 * so terrain heights can be measured along many directions. Draw is checked by loading effects
 * written from uniform declarations into a temporary content folder, then reading the values Draw
 * set on their parameters and the vertices of the device's last bound vertex buffer. Camera
 * matrices, noise repeatability and cube-face texture coordinates are covered too. NewGame gives
 * each drawing test its own device and content folder.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PlanetComponentLibrary;
using PlanetLibrary;
using Xunit;

namespace Guardian.Tests
{
    public class PlanetLibraryTests
    {
        // Uniforms the planet's hooks set on every effect, and one the atmosphere sets.
        const string SphereFx = "float4x4 WorldViewProj; float4x4 WorldMatrix; float3 LightPosition; float3 v3CameraPos; float3 v3LightPos; float fCameraHeight; float fCameraHeight2; float Alpha; float fOuterRadius;";
        /// <summary>
        /// Ground and water effects add their own textures and uniforms to the shared sphere set.
        /// </summary>
        const string GroundFx = SphereFx + " texture GrassTexture; texture RockTexture; texture SandTexture; texture SnowTexture; texture Slopemap;";
        const string WaterFx = SphereFx + " texture WaterBumpTexture; float xWaveLength; float xWaveHeight; float xWindForce; float xTime;";
        // A 1x1 PNG for the planet's textures.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        /// <summary>
        /// Makes the planet's position function callable, so a test can turn a unit direction into
        /// its surface point.
        /// </summary>
        class TestPlanet : Planet
        {
            public TestPlanet(GraphicsDevice device, float radius, Effect ground, Effect sky, Effect water)
                : base(device, radius, ground, sky, water) { }

            public Vector3 Surface(Vector3 direction)
            {
                Vector3 position;
                // The direction is a local copy, so whatever the function does to it through the
                // ref stays here.
                PlanetCreatePosition(ref direction, out position);
                return position;
            }
        }

        class TestAsteroid : Asteroid
        {
            /// <summary>
            /// Surface positions need no effect, so none is given.
            /// </summary>
            public TestAsteroid(GraphicsDevice device, float radius) : base(device, radius, null) { }

            public Vector3 Surface(Vector3 direction)
            {
                Vector3 position;
                AsteroidCreatePosition(ref direction, out position);
                return position;
            }
        }

        // A game whose GraphicsDeviceManager has made its device, loading content from a new
        // temporary folder.
        static Game NewGame()
        {
            Game game = new Game();
            // The device is made at once so GraphicsDevice is usable before any content is loaded.
            new GraphicsDeviceManager(game).CreateDevice();
            string folder = Directory.CreateTempSubdirectory("planet-content").FullName;
            // The root is kept relative to the base directory; ContentFile joins the two again, so
            // the files it writes lie under that root.
            game.Content.RootDirectory = Path.GetRelativePath(AppContext.BaseDirectory, folder);
            return game;
        }

        static string ContentFile(Game game, string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, game.Content.RootDirectory, name);
            // Names such as "shaders/sky" need their subfolder made before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        static Effect LoadEffect(Game game, string name, string source)
        {
            // The source is written as a .fx file, then loaded by its name without the extension.
            File.WriteAllText(ContentFile(game, name + ".fx"), source);
            return game.Content.Load<Effect>(name);
        }

        static VertexPositionNormalTextureColor[] LastDrawnVertices(GraphicsDevice device)
        {
            // The buffer bound at stream 0 holds the vertices of the most recent draw; the cast
            // takes for granted that vertex type.
            return (VertexPositionNormalTextureColor[])device.Vertices[0].VertexBuffer.Data;
        }

        static IEnumerable<Vector3> Directions(int count)
        {
            // A fixed seed gives the same directions on every run; each component is drawn from
            // [-0.5, 0.5) before normalizing.
            Random random = new Random(7);
            for (int i = 0; i < count; i++)
                yield return Vector3.Normalize(new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f));
        }

        [Fact]
        public void PlanetTerrainLiesBetweenSeaLevelAndHighestRidge()
        {
            using Game game = NewGame();
            // Only positions are needed, so no effects are given.
            TestPlanet planet = new TestPlanet(game.GraphicsDevice, 40f, null, null, null);
            planet.Initialize();
            // Every octave of the ridged fractal adds at most lacunarity^(-i*H); noise is scaled by 0.15.
            double highest = 40 + 0.15 * Enumerable.Range(0, 20).Sum(i => Math.Pow(2.0114159, -i * 0.094143));

            List<float> heights = new List<float>();
            foreach (Vector3 direction in Directions(2000))
            {
                Vector3 position = planet.Surface(direction);
                // The surface point stays on the line of its direction, a dot product above 0.9999
                // after normalizing.
                Assert.True(Vector3.Dot(Vector3.Normalize(position), direction) > 0.9999f);
                heights.Add(position.Length());
            }
            // The lowest of 2000 points sits at 40 × 1.006 = 40.24, so terrain below that level is
            // raised to it.
            Assert.InRange(heights.Min(), 40f * 1.006f - 1e-4f, 40f * 1.006f + 1e-4f);
            // Some terrain rises at least 0.1 above that level, to 40.34, but no higher than the
            // summed octave bound.
            Assert.InRange(heights.Max(), 40f * 1.006f + 0.1f, highest);
        }

        [Fact]
        public void AsteroidSurfaceIsDisplacedByFractalNoise()
        {
            using Game game = NewGame();
            TestAsteroid asteroid = new TestAsteroid(game.GraphicsDevice, 100f);
            asteroid.Initialize();

            List<float> radii = new List<float>();
            foreach (Vector3 direction in Directions(500))
            {
                Vector3 position = asteroid.Surface(direction);
                // The point must stay on the line of its direction, as on the planet.
                Assert.True(Vector3.Dot(Vector3.Normalize(position), direction) > 0.9999f);
                radii.Add(position.Length());
                // Coherent: a direction a hair away lies at nearly the same radius.
                Assert.InRange(asteroid.Surface(Vector3.Normalize(direction + new Vector3(1e-4f, 0, 0))).Length() - position.Length(), -0.05f, 0.05f);
            }
            // Eight octaves of noise within [-1, 1] at halving amplitudes, scaled by 12.
            Assert.InRange(radii.Min(), 100f - 24f, 99f);
            // A minimum of at most 99 and a maximum of at least 101 show displacement of one unit
            // or more each way from the radius of 100.
            Assert.InRange(radii.Max(), 101f, 100f + 24f);
        }

        [Fact]
        public void AsteroidDrawHandsItsWorldMatrixToTheShader()
        {
            using Game game = NewGame();
            // Declares the uniforms the asteroid's Draw sets, so each one exists as a parameter to
            // read back.
            Effect rock = LoadEffect(game, "asteroid", "float4x4 WorldViewProjectionMatrix; float4x4 WorldMatrix; float3 EyePosition; float3 LightPosition; float4 Color; texture RockTexture;");
            Asteroid asteroid = new Asteroid(game.GraphicsDevice, 10f, rock);
            asteroid.Initialize();
            // Patch indices are built before any draw.
            CubeFace.CreatePatchIndices(game.GraphicsDevice);

            Vector3 camera = new Vector3(0, 0, 100);
            Matrix world = Matrix.CreateRotationY(0.5f) * Matrix.CreateTranslation(30f, 0f, 0f);
            Matrix view = Matrix.CreateLookAt(camera, Vector3.Zero, Vector3.Up);
            // With an identity projection, the expected WorldViewProjection is just world × view.
            asteroid.SetCameraValues(camera, world, view, Matrix.Identity);
            asteroid.Draw();

            // Draw hands world and camera values to the effect unchanged.
            Assert.Equal(world, rock.Parameters["WorldMatrix"].Value);
            Assert.Equal(world * view, rock.Parameters["WorldViewProjectionMatrix"].Value);
            Assert.Equal(camera, rock.Parameters["EyePosition"].Value);
        }

        [Fact]
        public void EarthPlanetDrawsGroundAndWaterWithItsAlpha()
        {
            using Game game = NewGame();
            // A ContentManager gives back the same Effect for a name it has loaded, so these are
            // the effects EarthPlanet gets when it loads them.
            Effect ground = LoadEffect(game, "shaders/groundfromspace", GroundFx);
            Effect water = LoadEffect(game, "shaders/waterfromspace", WaterFx);
            foreach (string texture in new[] { "grass", "rock", "sand", "snow", "slopemap", "waterbump" })
                File.WriteAllBytes(ContentFile(game, "textures/" + texture + ".png"), Convert.FromBase64String(Png));
            EarthPlanet earth = new EarthPlanet(game);
            earth.Initialize();

            Vector3 camera = new Vector3(0, 0, 100);
            earth.SetCameraValues(camera, Matrix.Identity, Matrix.CreateLookAt(camera, Vector3.Zero, Vector3.Up), Matrix.Identity);
            earth.SetLightPosition(new Vector3(-9000f, 0f, -9000f));
            earth.Alpha = 0.25f;
            earth.Draw(new GameTime());

            foreach (Effect effect in new[] { ground, water })
            {
                Assert.Equal(0.25f, effect.Parameters["Alpha"].Value);
                Assert.Equal(camera, effect.Parameters["v3CameraPos"].Value);
                // The atmosphere's outer radius is 40 × 1.025 = 41.
                Assert.Equal(40f * 1.025f, effect.Parameters["fOuterRadius"].Value);
            }
            // The water's wave length of 0.2 comes from EarthPlanet itself.
            Assert.Equal(0.2f, water.Parameters["xWaveLength"].Value);
            // Water is drawn last (there is no sky), as a sphere on the level the ground is raised to.
            Assert.All(LastDrawnVertices(game.GraphicsDevice), v => Assert.InRange(v.Position.Length(), 40f * 1.006f - 1e-3f, 40f * 1.006f + 1e-3f));
        }

        [Fact]
        public void SkySphereIsDrawnAtTheEdgeOfTheAtmosphere()
        {
            using Game game = NewGame();
            Effect sky = LoadEffect(game, "sky", SphereFx);
            Planet planet = new Planet(game.GraphicsDevice, 40f, LoadEffect(game, "ground", GroundFx), sky, LoadEffect(game, "water", WaterFx));
            planet.Initialize();
            CubeFace.CreatePatchIndices(game.GraphicsDevice);

            // The camera sits at (0, 60, 80), 100 from the centre, which is the expected
            // fCameraHeight.
            planet.SetCameraValues(new Vector3(0, 60, 80), Matrix.Identity, Matrix.Identity, Matrix.Identity);
            planet.SetLightPosition(new Vector3(-9000f, 0f, -9000f));
            // The argument to Draw is the alpha the sky is expected to get.
            planet.Draw(0.5f);

            Assert.Equal(0.5f, sky.Parameters["Alpha"].Value);
            Assert.Equal(100f, sky.Parameters["fCameraHeight"].Value);
            // The last buffer drawn is the sky sphere, every vertex at radius 41.
            Assert.All(LastDrawnVertices(game.GraphicsDevice), v => Assert.InRange(v.Position.Length(), 41f - 1e-3f, 41f + 1e-3f));
        }

        [Fact]
        public void CameraViewLooksAtItsTarget()
        {
            using Game game = new Game();
            Camera camera = new Camera(game);
            // A 1280 × 720 viewport gives the projection its aspect ratio.
            camera.fViewport = new Viewport { Width = 1280, Height = 720 };
            camera.NearClip = 19.1f;
            camera.FarClip = 500f;
            camera.Initialize();
            Vector3 target = new Vector3(5f, 0f, 0f);
            camera.LookAt(target);
            // The position is set after LookAt, and Update builds the view from both.
            camera.fLocalPosition = new Vector3(-20f, 10f, 60f);
            camera.Update(new GameTime());

            float distance = (camera.fLocalPosition - target).Length();
            // In view space the target lies straight ahead on negative Z, at the camera's distance
            // from it.
            Vector3 inView = Vector3.Transform(target, camera.ViewMatrix);
            Assert.Equal(0f, inView.X, 3);
            Assert.Equal(0f, inView.Y, 3);
            Assert.Equal(-distance, inView.Z, 3);
            // The camera's own position maps to the view-space origin.
            Assert.Equal(0f, Vector3.Transform(camera.Position, camera.ViewMatrix).Length(), 3);
            // The target projects onto the centre of the screen.
            Vector3 projected = Vector3.Transform(target, camera.ViewMatrix * camera.ProjectionMatrix);
            // X and Y are zero before any divide by W, so the divide cannot change them.
            Assert.Equal(0f, projected.X, 3);
            Assert.Equal(0f, projected.Y, 3);
        }

        [Fact]
        public void NoiseIsCoherentAndRepeatsAfterInitialize()
        {
            // Calling Initialize twice and getting equal values shows its noise tables come out
            // the same every time.
            Noise.Initialize();
            double fbm = Noise.FractalBrownianMotion(0.3, 0.7, 0.1, 8);
            // The same H, lacunarity and octave count as the planet bound at 483.
            double ridged = Noise.RidgedMultiFractal3(0.3, 0.7, 0.1, 0.094143, 2.0114159, 20, 1, 1);
            Noise.Initialize();
            Assert.Equal(fbm, Noise.FractalBrownianMotion(0.3, 0.7, 0.1, 8));
            Assert.Equal(ridged, Noise.RidgedMultiFractal3(0.3, 0.7, 0.1, 0.094143, 2.0114159, 20, 1, 1));

            // Gradient noise is zero on the lattice and changes smoothly between points.
            Assert.Equal(0.0, Noise.FractalBrownianMotion(1, -2, 3, 8));
            // A step of 1e-5 changes the value by at most 1e-3.
            Assert.InRange(Noise.FractalBrownianMotion(0.3 + 1e-5, 0.7, 0.1, 8) - fbm, -1e-3, 1e-3);
            // Twenty points 0.37 apart give more than 15 different values, so the noise is not
            // flat.
            Assert.True(Enumerable.Range(0, 20).Select(i => Noise.FractalBrownianMotion(i * 0.37, 0.5, 0.5, 8)).Distinct().Count() > 15);
        }

        [Fact]
        public void CubeFaceTextureCoordinatesReachOneAtTheLastColumnAndRow()
        {
            using Game game = NewGame();
            // A front face of size 1; its corners fix the texture range.
            CubeFace face = new CubeFace(game.GraphicsDevice, Face.Front, 1f);
            // Patch indices must exist before the face's Draw.
            CubeFace.CreatePatchIndices(game.GraphicsDevice);
            face.Draw(LoadEffect(game, "plain", SphereFx));

            VertexPositionNormalTextureColor[] vertices = LastDrawnVertices(game.GraphicsDevice);
            // The first vertex is at (0, 0). Index Width - 1 is the end of the first row, and the
            // last vertex ends the last row, so both reach 1.
            Assert.Equal(Vector2.Zero, vertices[0].TextureCoordinate);
            Assert.Equal(1f, vertices[CubeFace.Width - 1].TextureCoordinate.X, 4);
            Assert.Equal(1f, vertices[vertices.Length - 1].TextureCoordinate.X, 4);
            Assert.Equal(1f, vertices[vertices.Length - 1].TextureCoordinate.Y, 4);
        }
    }
}
