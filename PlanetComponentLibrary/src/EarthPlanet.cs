/*
 * Wraps a Planet in an XNA drawable game component. LoadContent loads the shaders and terrain
 * textures through the game's content manager, builds the planet and initializes it. The Rebuild,
 * SetLightPosition, SetCameraValues, Update and Draw members all use the planet, so LoadContent
 * must run before any of them. Update keeps a running total of game time on the planet, and Draw
 * passes Alpha along.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PlanetLibrary;

namespace PlanetComponentLibrary
{
   public partial class EarthPlanet : Microsoft.Xna.Framework.DrawableGameComponent 
   {
      ContentManager content;
      Effect groundFromSpaceEffect, skyFromSpaceEffect, waterFromSpaceEffect;
      Texture2D grassTexture, rockTexture, sandTexture, snowTexture, slopeTexture, waterBumpTexture;
      Planet planet;

      public float Alpha { get; set; }

      public EarthPlanet(Game game) : base(game)
      {
         // The game's content manager is stored here so that LoadContent can load the shaders and
         // textures later.
         content = game.Content;
      }

      public override void Initialize()
      {
         // Alpha starts fully opaque and is forwarded to planet.Draw each frame.
         Alpha = 1.0f;

         base.Initialize();
      }

      protected override void LoadContent()
      {
         base.LoadContent();

         // Create the index buffers for the planet.
         CubeFace.CreatePatchIndices(GraphicsDevice);

         groundFromSpaceEffect = content.Load<Effect>("shaders\\groundfromspace");
         waterFromSpaceEffect = content.Load<Effect>("shaders\\waterfromspace");

         // No sky shader is loaded, so the Planet receives null for it.
         skyFromSpaceEffect = null;

         grassTexture = content.Load<Texture2D>("textures\\grass");
         rockTexture = content.Load<Texture2D>("textures\\rock");
         sandTexture = content.Load<Texture2D>("textures\\sand");
         snowTexture = content.Load<Texture2D>("textures\\snow");
         slopeTexture = content.Load<Texture2D>("textures\\slopemap");
         waterBumpTexture = content.Load<Texture2D>("textures\\waterbump");

         planet = new Planet(GraphicsDevice, 40f, groundFromSpaceEffect, skyFromSpaceEffect,
            waterFromSpaceEffect);
         // The textures are attached after the planet is built and before it is initialized.
         planet.SetTextures(grassTexture, rockTexture, sandTexture, snowTexture, slopeTexture, waterBumpTexture);
         planet.Initialize();
      }

      public void Rebuild()
      {
         // Re-initializes the existing planet without reloading its content.
         planet.Initialize();
      }

      public void SetLightPosition(Vector3 lightPosition)
      {
         planet.SetLightPosition(lightPosition);
      }

      public void SetCameraValues(Vector3 position,Matrix world,Matrix view,Matrix projection)
      {
         planet.SetCameraValues(position, world, view, projection);
      }

      public override void Update(GameTime gameTime)
      {
         // Adds each frame's elapsed seconds to the total, so three frames at 1/60 s add 0.05.
         planet.ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
      }

      public override void Draw(GameTime gameTime)
      {
         planet.Draw(Alpha);
      }
   }
}
