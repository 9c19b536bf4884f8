using System;
using Microsoft.Xna.Framework;

namespace Guardian
{
    // Save data for an explosion sprite
    [Serializable()]
    public class ExplosionSaveData
    {
        public Vector2SaveData Position;
        public Vector2SaveData Velocity;
        public int ExplosionIndex;
        public RectangleSaveData Frame;
        public float FrameElapsed;
        public float TargetScale;
        public float TargetScaleProgress;
        public float RadiusScale;
        public float MaxRadiusScale;
        public float Radius;
        public bool RadiusIncrease;
        public bool Collidable;
    }
}
