namespace PlanetLibrary
{
    /// <summary>
    /// This enumberation is used when referring to a particular coherent noise function to use.
    /// </summary>
    public enum NoiseMethod { ImprovedPerlin3, ImprovedPerlin3a, Simplex3, FastPerlin3};
}
