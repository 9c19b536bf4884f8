/*
 * Coherent 3-D gradient noise and the fractals built on it. Initialize fills a permutation table
 * and a table of unit gradients from a fixed seed, so running it again builds the same tables and
 * a point always gives the same value. The noise is zero on every integer lattice point and varies
 * smoothly between them, within about -1 to 1.
 */
using System;

namespace PlanetLibrary
{
    public static class Noise
    {
        private const int TableSize = 256;
        private static int[] permutation;
        private static double[] gradients;

        /// <summary>
        /// Build the permutation table (doubled, so lookups need no wrapping) and one random unit
        /// gradient per entry.
        /// </summary>
        public static void Initialize()
        {
            Random random = new Random(1);
            permutation = new int[TableSize * 2];
            gradients = new double[TableSize * 3];
            for (int i = 0; i < TableSize; i++)
            {
                permutation[i] = i;
                // Pick a point inside the unit ball and scale it onto the sphere, so directions
                // are spread evenly.
                double x, y, z, length;
                do
                {
                    x = random.NextDouble() * 2 - 1;
                    y = random.NextDouble() * 2 - 1;
                    z = random.NextDouble() * 2 - 1;
                    length = x * x + y * y + z * z;
                } while (length > 1 || length < 0.0001);
                length = Math.Sqrt(length);
                gradients[i * 3] = x / length;
                gradients[i * 3 + 1] = y / length;
                gradients[i * 3 + 2] = z / length;
            }
            for (int i = TableSize - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = permutation[i];
                permutation[i] = permutation[j];
                permutation[j] = swap;
            }
            Array.Copy(permutation, 0, permutation, TableSize, TableSize);
        }

        /// <summary>
        /// Ridged multifractal: each octave folds the noise about zero into sharp ridges, and is
        /// weighted by the octave before it, so detail gathers on the ridges.
        /// </summary>
        /// <param name="H">Fractal increment: octave i is scaled by lacunarity^(-i*H)</param>
        /// <param name="lacunarity">Frequency step between octaves</param>
        /// <param name="octaves">Number of octaves</param>
        /// <param name="offset">Ridge height the folded noise is taken from</param>
        /// <param name="gain">Scale of the weight each octave hands to the next</param>
        public static double RidgedMultiFractal3(double x, double y, double z, double H, double lacunarity, int octaves, double offset, double gain)
        {
            double signal = offset - Math.Abs(GradientNoise3(x, y, z));
            signal *= signal;
            double result = signal;
            double frequency = 1.0;
            for (int i = 1; i < octaves; i++)
            {
                x *= lacunarity;
                y *= lacunarity;
                z *= lacunarity;
                frequency *= lacunarity;
                double weight = Math.Clamp(signal * gain, 0.0, 1.0);
                signal = offset - Math.Abs(GradientNoise3(x, y, z));
                signal *= signal * weight;
                result += signal * Math.Pow(frequency, -H);
            }
            return result;
        }

        /// <summary>
        /// Fractional Brownian motion: octaves of noise, each at twice the frequency and half the
        /// amplitude of the one before.
        /// </summary>
        public static double FractalBrownianMotion(double x, double y, double z, int octaves)
        {
            double result = 0.0;
            double amplitude = 1.0;
            for (int i = 0; i < octaves; i++)
            {
                result += GradientNoise3(x, y, z) * amplitude;
                x *= 2.0;
                y *= 2.0;
                z *= 2.0;
                amplitude *= 0.5;
            }
            return result;
        }

        // Gradient noise: the dot products of the eight surrounding lattice gradients with the
        // offsets to the point, blended with a smooth fade curve.
        private static double GradientNoise3(double x, double y, double z)
        {
            double floorX = Math.Floor(x), floorY = Math.Floor(y), floorZ = Math.Floor(z);
            int ix = (int)((long)floorX & (TableSize - 1));
            int iy = (int)((long)floorY & (TableSize - 1));
            int iz = (int)((long)floorZ & (TableSize - 1));
            double fx = x - floorX, fy = y - floorY, fz = z - floorZ;
            double u = Fade(fx), v = Fade(fy), w = Fade(fz);

            return Lerp(w,
                Lerp(v,
                    Lerp(u, Lattice(ix, iy, iz, fx, fy, fz), Lattice(ix + 1, iy, iz, fx - 1, fy, fz)),
                    Lerp(u, Lattice(ix, iy + 1, iz, fx, fy - 1, fz), Lattice(ix + 1, iy + 1, iz, fx - 1, fy - 1, fz))),
                Lerp(v,
                    Lerp(u, Lattice(ix, iy, iz + 1, fx, fy, fz - 1), Lattice(ix + 1, iy, iz + 1, fx - 1, fy, fz - 1)),
                    Lerp(u, Lattice(ix, iy + 1, iz + 1, fx, fy - 1, fz - 1), Lattice(ix + 1, iy + 1, iz + 1, fx - 1, fy - 1, fz - 1))));
        }

        private static double Lattice(int ix, int iy, int iz, double fx, double fy, double fz)
        {
            int index = permutation[permutation[permutation[ix] + iy] + iz] * 3;
            return gradients[index] * fx + gradients[index + 1] * fy + gradients[index + 2] * fz;
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double t, double a, double b)
        {
            return a + t * (b - a);
        }
    }
}
