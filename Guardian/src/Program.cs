using Microsoft.Xna.Framework;
using AlvaVio.Sprites;
using PlanetLibrary;
using PlanetComponentLibrary;

namespace Guardian
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            Tools.Run<GuardianGame>();
        }
    }

}
