using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    /// <summary>
    /// The effect that renders the nebula background's Perlin noise; NebulaBackground walks its
    /// passes and ends it.
    /// </summary>
    public class PerlinNoiseShader
    {
        Game game;

        public Effect PerlinEffect { get; private set; }

        public PerlinNoiseShader(Game game)
        {
            this.game = game;
        }

        public void LoadContent()
        {
            PerlinEffect = game.Content.Load<Effect>(@"effects\perlinnoise");
        }

        public void StartEffect(Vector2 origin, Vector4 baseColor, float time)
        {
            PerlinEffect.Parameters["Origin"].SetValue(origin);
            PerlinEffect.Parameters["BaseColor"].SetValue(baseColor);
            PerlinEffect.Parameters["Time"].SetValue(time);
            PerlinEffect.Begin();
        }
    }
}
