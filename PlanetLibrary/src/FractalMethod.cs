namespace PlanetLibrary
{
    // highest level fractal to use
    public enum FractalMethod { Turbulence3, HybridMultifractal3, RidgedMultifractal3, HeteroTerrain3, FractalBrownianMotion3 };
}
