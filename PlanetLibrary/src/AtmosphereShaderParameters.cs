/*
 * The constants of the atmospheric scattering shaders, derived from the planet radius. The
 * atmosphere reaches 2.5% past the ground and its average density lies a quarter of the way up;
 * light scatters by Rayleigh (inversely to the fourth power of each colour's wavelength) and by
 * Mie (with the forward-scattering asymmetry g). ResolveParameters sets the values on any effect,
 * skipping the names it does not declare.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlanetLibrary
{
    public class AtmosphereShaderParameters
    {
        private const float Kr = 0.0025f;   // Rayleigh scattering constant
        private const float Km = 0.0010f;   // Mie scattering constant
        private const float ESun = 20.0f;   // Brightness of the sun
        private const float G = -0.95f;     // Mie asymmetry

        private float radius;
        private float innerRadius;
        private float outerRadius;
        private float scale;
        private float scaleDepth;
        private Vector3 invWavelength;

        public float OuterRadius { get { return outerRadius; } }

        public AtmosphereShaderParameters(float radius)
        {
            this.radius = radius;
        }

        public void Initialize()
        {
            // Wavelengths of red, green and blue light in micrometres
            Vector3 wavelength = new Vector3(0.650f, 0.570f, 0.475f);

            innerRadius = radius;
            outerRadius = radius * 1.025f;
            scale = 1.0f / (outerRadius - innerRadius);
            scaleDepth = 0.25f;
            invWavelength = new Vector3(1.0f / (float)Math.Pow(wavelength.X, 4), 1.0f / (float)Math.Pow(wavelength.Y, 4), 1.0f / (float)Math.Pow(wavelength.Z, 4));
        }

        /// <summary>
        /// Set the scattering values on an effect
        /// </summary>
        /// <param name="effect">Effect to set them on</param>
        public void ResolveParameters(Effect effect)
        {
            SetValue(effect, "fInnerRadius", innerRadius);
            SetValue(effect, "fInnerRadius2", innerRadius * innerRadius);
            SetValue(effect, "fOuterRadius", outerRadius);
            SetValue(effect, "fOuterRadius2", outerRadius * outerRadius);
            SetValue(effect, "fScale", scale);
            SetValue(effect, "fScaleDepth", scaleDepth);
            SetValue(effect, "fScaleOverScaleDepth", scale / scaleDepth);
            SetValue(effect, "fKrESun", Kr * ESun);
            SetValue(effect, "fKmESun", Km * ESun);
            SetValue(effect, "fKr4PI", Kr * 4.0f * MathHelper.Pi);
            SetValue(effect, "fKm4PI", Km * 4.0f * MathHelper.Pi);
            SetValue(effect, "g", G);
            SetValue(effect, "g2", G * G);
            if (effect.Parameters["v3InvWavelength"] != null)
                effect.Parameters["v3InvWavelength"].SetValue(invWavelength);
        }

        private static void SetValue(Effect effect, string name, float value)
        {
            if (effect.Parameters[name] != null)
                effect.Parameters[name].SetValue(value);
        }
    }
}
