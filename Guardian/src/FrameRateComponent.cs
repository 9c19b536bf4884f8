/*
 * Measures frames per second by counting Draw calls. Each Draw adds that frame's elapsed game time
 * to an accumulator, and once a full second has built up, the count becomes the reported rate and
 * restarts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Guardian
{
public class FrameRateComponent : DrawableGameComponent
{
    float fDeltaTime;
    float fFrameCount;
    float fFrameRate;

    public FrameRateComponent( Game game ) : base( game )
    {
    }
    
    // Returns the current frame rate
    public float GetFrameRate()
    {
        return fFrameRate;
    }
    
    // Initializes the component
    public override void Initialize()
    {
        base.Initialize();
    }

    // Updates the component
    public override void Update( GameTime gameTime )
    {
        base.Update( gameTime );
    }

    // Draws the component
    public override void Draw( GameTime gameTime )
    {
        // Determine and store frame rate
        float fElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        fDeltaTime += fElapsed;

        fFrameCount++;

        // Subtracting one second instead of zeroing keeps the overshoot, so 1.02 s carries 0.02 s
        // into the next window. GetFrameRate returns 0 until the first second passes.
        if ( fDeltaTime >= 1.0f )
        {
            fFrameRate = fFrameCount / 1.0f;
            fFrameCount = 0.0f;

            fDeltaTime -= 1.0f;
        }

        base.Draw( gameTime );
    }
}
}
