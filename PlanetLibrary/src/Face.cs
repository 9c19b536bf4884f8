namespace PlanetLibrary
{
    // Enumeration for the cube faces
    public enum Face { Front, Back, Top, Bottom, Left, Right };
}
