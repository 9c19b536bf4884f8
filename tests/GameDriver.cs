using System.Text.RegularExpressions;
using Guardian;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Guardian.Tests
{
    /// <summary>
    /// Runs GuardianGame as the program does, fed the stand-in's standard-input commands, and
    /// returns what it printed (the output of each `look`).
    /// </summary>
    static class GameDriver
    {
        public static string Play(string commands, string storageRoot = null, GuardianGame game = null)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", storageRoot ?? NewStorageRoot());
            // A new process starts with no owner; the last game's would otherwise stay in Globals.
            Globals.GameOwner = null;
            Globals.ControllingPlayer = null;
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(commands));
            Console.SetOut(output);
            try
            {
                using (GuardianGame running = game ?? new GuardianGame())
                {
                    running.Run();
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        /// <summary>How often a string was printed by the looks (wrapped text compared as one line).</summary>
        public static int Count(string screen, string text)
        {
            return Regex.Matches(Regex.Replace(screen, @"(?<!\))[ \t]*\r?\n", " "), Regex.Escape(text) + @"\s* @").Count;
        }

        public static string NewStorageRoot()
        {
            return Directory.CreateTempSubdirectory("guardian-storage").FullName;
        }
    }
}
