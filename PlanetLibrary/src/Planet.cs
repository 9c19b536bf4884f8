using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlanetLibrary
{
	/// <summary>
	/// Class to store a planet containing a ground and water sphere, normal textures and optional atmosphere
	/// </summary>
	public class Planet
	{
		// The random offsets for the noise for this planet
		private Vector3 offset;

		// Spheres to draw
		private Sphere planetSphere;
		private Sphere waterSphere;
		private Sphere skySphere;

		// Textures
		private Texture2D grassTexture;
		private Texture2D rockTexture;
		private Texture2D sandTexture;
		private Texture2D snowTexture;
		private Texture2D slopeTexture;
		private Texture2D waterBumpTexture;

		// Shader values
		private AtmosphereShaderParameters atmosphereParameters;

		public float ElapsedTime { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device to render to</param>
		/// <param name="radius">Radius of the planet</param>
		/// <param name="groundFromSpaceShader">Shader to use for the ground</param>
		/// <param name="skyFromSpaceShader">Shader to use for the sky</param>
		/// <param name="waterFromSpaceShader">Shader to use for the water</param>
		public Planet(GraphicsDevice device, float radius, Effect groundFromSpaceShader, Effect skyFromSpaceShader, Effect waterFromSpaceShader)
		{
			// Initialize the noise
			Noise.Initialize();

			// Create the planet sphere
			planetSphere = new Sphere(device, radius, groundFromSpaceShader);
			planetSphere.SetDeviceParameters = PlanetSetDeviceParameters;
			planetSphere.SetShaderParameters = PlanetSetShaderParameters;
			planetSphere.CreatePosition = PlanetCreatePosition;

			// Create the water sphere on the level the ground is raised to at least
			waterSphere = new Sphere(device, radius * 1.006f, waterFromSpaceShader);
			waterSphere.SetDeviceParameters = WaterSetDeviceParameters;
			waterSphere.SetShaderParameters = WaterSetShaderParameters;
			waterSphere.Initialize();

			// Create the atmosphere
			atmosphereParameters = new AtmosphereShaderParameters(radius);
			atmosphereParameters.Initialize();

			// Create the sky sphere at the outer edge of the atmosphere, if there is a sky shader
			if (skyFromSpaceShader != null)
			{
				skySphere = new Sphere(device, atmosphereParameters.OuterRadius, skyFromSpaceShader);
				skySphere.SetDeviceParameters = SkySetDeviceParameters;
				skySphere.SetShaderParameters = SkySetShaderParameters;
				skySphere.Initialize();
			}
		}

		/// <summary>
		/// Call to reinitialize the planet sphere
		/// </summary>
		public void Initialize()
		{
			Random random = new Random();
			offset = new Vector3((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
			planetSphere.Initialize();
		}

		/// <summary>
		/// Set the textures to be used for this planet
		/// </summary>
		/// <param name="grassTexture">Grass Texture</param>
		/// <param name="rockTexture">Rock Texture</param>
		/// <param name="sandTexture">Sand Texture</param>
		/// <param name="snowTexture">Snow Texture</param>
		/// <param name="slopeTexture">Slope Texture</param>
		/// <param name="waterBumpTexture">Water Bump Texture</param>
		public void SetTextures(Texture2D grassTexture, Texture2D rockTexture, Texture2D sandTexture, Texture2D snowTexture, Texture2D slopeTexture, Texture2D waterBumpTexture)
		{
			this.grassTexture = grassTexture;
			this.rockTexture = rockTexture;
			this.sandTexture = sandTexture;
			this.snowTexture = snowTexture;
			this.slopeTexture = slopeTexture;
			this.waterBumpTexture = waterBumpTexture;
		}

		/// <summary>
		/// Set the position of the light sources in the planets shaders
		/// </summary>
		/// <param name="lightPosition"></param>
		public void SetLightPosition(Vector3 lightPosition)
		{
			planetSphere.LightPosition = lightPosition;
		}

		/// <summary>
		/// Set the camera values for viewing this planet
		/// </summary>
		/// <param name="cameraPosition">Position of the camera</param>
		/// <param name="world">World matrix</param>
		/// <param name="view">View matrix</param>
		/// <param name="projection">Projection matrix</param>
		public void SetCameraValues(Vector3 cameraPosition, Matrix world, Matrix view, Matrix projection)
		{
			planetSphere.CameraPosition = cameraPosition;
			planetSphere.WorldViewProjectionMatrix = world * view * projection;
			planetSphere.WorldMatrix = world;
			planetSphere.ViewMatrix = view;
			planetSphere.ProjectionMatrix = projection;
		}

		/// <summary>
		/// Set the device parameters for the ground sphere
		/// </summary>
		/// <param name="sphere"></param>
		protected void PlanetSetDeviceParameters(Sphere sphere)
		{
            sphere.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			if (sphere.Alpha < 1.0f)
				sphere.Device.RenderState.AlphaBlendEnable = true;
			else
				sphere.Device.RenderState.AlphaBlendEnable = false;

			// Enable depth buffering
			sphere.Device.RenderState.DepthBufferEnable = true;
			sphere.Device.RenderState.DepthBufferWriteEnable = true;

			// Set the vertex declaration to use in the shader
			sphere.Device.VertexDeclaration = CubeFace.CubeFaceVertexDeclaration;
		}

		/// <summary>
		/// Set the values for the ground shader
		/// </summary>
		/// <param name="sphere"></param>
		protected void PlanetSetShaderParameters(Sphere sphere)
		{
			float fCameraHeight = (sphere.CameraPosition - Vector3.Zero).Length();

			Vector3 lightPosition = planetSphere.LightPosition;
			Vector3 lightDirection = -lightPosition;
			lightDirection.Normalize();
			sphere.Shader.Parameters["WorldViewProj"].SetValue(sphere.WorldMatrix * sphere.ViewMatrix * sphere.ProjectionMatrix);
			sphere.Shader.Parameters["WorldMatrix"].SetValue(sphere.WorldMatrix);
			sphere.Shader.Parameters["LightPosition"].SetValue(lightPosition);
			sphere.Shader.Parameters["v3CameraPos"].SetValue(sphere.CameraPosition);
			sphere.Shader.Parameters["v3LightPos"].SetValue(lightDirection);
			sphere.Shader.Parameters["fCameraHeight"].SetValue(fCameraHeight);
			sphere.Shader.Parameters["fCameraHeight2"].SetValue(fCameraHeight * fCameraHeight);
			sphere.Shader.Parameters["GrassTexture"].SetValue(grassTexture);
			sphere.Shader.Parameters["RockTexture"].SetValue(rockTexture);
			sphere.Shader.Parameters["SandTexture"].SetValue(sandTexture);
			sphere.Shader.Parameters["SnowTexture"].SetValue(snowTexture);
			sphere.Shader.Parameters["Slopemap"].SetValue(slopeTexture);
			sphere.Shader.Parameters["Alpha"].SetValue(sphere.Alpha);

			atmosphereParameters.ResolveParameters(sphere.Shader);
		}

		/// <summary>
		/// Set the device parameters for the sky
		/// </summary>
		/// <param name="sphere"></param>
		protected void SkySetDeviceParameters(Sphere sphere)
		{
			sphere.Device.RenderState.CullMode = CullMode.CullClockwiseFace;

			if (sphere.Alpha < 1.0f)
				sphere.Device.RenderState.AlphaBlendEnable = true;
			else
				sphere.Device.RenderState.AlphaBlendEnable = false;

			// Disable depth buffer writes
			sphere.Device.RenderState.DepthBufferWriteEnable = false;
		}

		/// <summary>
		/// Set the values for the sky shader
		/// </summary>
		/// <param name="sphere"></param>
		protected void SkySetShaderParameters(Sphere sphere)
		{
			float fCameraHeight = (sphere.CameraPosition - Vector3.Zero).Length();

			Vector3 lightPosition = sphere.LightPosition;
			Vector3 lightDirection = -lightPosition;
			lightDirection.Normalize();
			sphere.Shader.Parameters["WorldViewProj"].SetValue(sphere.WorldMatrix * sphere.ViewMatrix * sphere.ProjectionMatrix);
			sphere.Shader.Parameters["WorldMatrix"].SetValue(sphere.WorldMatrix);
			sphere.Shader.Parameters["v3CameraPos"].SetValue(planetSphere.CameraPosition);
			sphere.Shader.Parameters["v3LightPos"].SetValue(lightDirection);
			sphere.Shader.Parameters["fCameraHeight"].SetValue(fCameraHeight);
			sphere.Shader.Parameters["fCameraHeight2"].SetValue(fCameraHeight * fCameraHeight);
			sphere.Shader.Parameters["Alpha"].SetValue(sphere.Alpha);

			atmosphereParameters.ResolveParameters(sphere.Shader);
		}

		/// <summary>
		/// Create the position for a planet cube face
		/// </summary>
		/// <param name="InPosition">Initial position</param>
		/// <param name="OutPosition">Resulting position</param>
		protected void PlanetCreatePosition(ref Vector3 InPosition, out Vector3 OutPosition)
		{
			Vector3 normalised = InPosition;
			normalised.Normalize();
			Vector3 noisePos = normalised;
			noisePos *= 1.0f;
			noisePos += offset;

			// Get the noise at this position
			float noise = (float)Noise.RidgedMultiFractal3(noisePos.X, noisePos.Y, noisePos.Z, 0.094143, 2.0114159, 20, 1, 1);

			// Make the noise value sensible and less impactful
			noise *= 0.15f;

			// Apply it to the distance of the point
			float magnitude = planetSphere.Radius + noise;
			if (magnitude < planetSphere.Radius * 1.006f)
				magnitude = planetSphere.Radius * 1.006f;

			OutPosition = normalised * magnitude;
		}

		/// <summary>
		/// Set the device parameters for the water
		/// </summary>
		/// <param name="sphere"></param>
		protected void WaterSetDeviceParameters(Sphere sphere)
		{
            sphere.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			if (sphere.Alpha < 1.0f)
				sphere.Device.RenderState.AlphaBlendEnable = true;
			else
				sphere.Device.RenderState.AlphaBlendEnable = false;

			// Enable depth buffering
			sphere.Device.RenderState.DepthBufferEnable = true;
			sphere.Device.RenderState.DepthBufferWriteEnable = true;
		}

		/// <summary>
		/// Set the shader parameters for the water
		/// </summary>
		/// <param name="sphere"></param>
		protected void WaterSetShaderParameters(Sphere sphere)
		{
			float fCameraHeight = (sphere.CameraPosition - Vector3.Zero).Length();

			Vector3 lightPosition = sphere.LightPosition;
			Vector3 lightDirection = -lightPosition;
			lightDirection.Normalize();
			sphere.Shader.Parameters["WorldViewProj"].SetValue(sphere.WorldMatrix * sphere.ViewMatrix * sphere.ProjectionMatrix);
			sphere.Shader.Parameters["WorldMatrix"].SetValue(sphere.WorldMatrix);
			sphere.Shader.Parameters["LightPosition"].SetValue(lightPosition);
			sphere.Shader.Parameters["v3CameraPos"].SetValue(sphere.CameraPosition);
			sphere.Shader.Parameters["v3LightPos"].SetValue(lightDirection);
			sphere.Shader.Parameters["fCameraHeight"].SetValue(fCameraHeight);
			sphere.Shader.Parameters["fCameraHeight2"].SetValue(fCameraHeight * fCameraHeight);
			sphere.Shader.Parameters["WaterBumpTexture"].SetValue(waterBumpTexture);
            sphere.Shader.Parameters["Alpha"].SetValue(sphere.Alpha);

			sphere.Shader.Parameters["xWaveLength"].SetValue(0.2f); // wave length
			sphere.Shader.Parameters["xWaveHeight"].SetValue(0.5f); // wave height
			sphere.Shader.Parameters["xWindForce"].SetValue(0.5f); // wind force
			sphere.Shader.Parameters["xTime"].SetValue(ElapsedTime * 0.1f);

			atmosphereParameters.ResolveParameters(sphere.Shader);
		}

		/// <summary>
		/// Draw the planet
		/// </summary>
		/// <param name="alpha">Alpha value</param>
		public void Draw(float alpha)
		{
			planetSphere.Alpha = alpha;
			planetSphere.Draw();
			DrawWithPlanetValues(waterSphere, alpha);
			if (skySphere != null)
				DrawWithPlanetValues(skySphere, alpha);
		}

		/// <summary>
		/// Draw a water or sky sphere with the camera and light values of the ground sphere
		/// </summary>
		/// <param name="sphere">Sphere to draw</param>
		/// <param name="alpha">Alpha value</param>
		private void DrawWithPlanetValues(Sphere sphere, float alpha)
		{
			sphere.CameraPosition = planetSphere.CameraPosition;
			sphere.WorldViewProjectionMatrix = planetSphere.WorldViewProjectionMatrix;
			sphere.WorldMatrix = planetSphere.WorldMatrix;
			sphere.ViewMatrix = planetSphere.ViewMatrix;
			sphere.ProjectionMatrix = planetSphere.ProjectionMatrix;
			sphere.LightPosition = planetSphere.LightPosition;
			sphere.Alpha = alpha;
			sphere.Draw();
		}
	}
}
