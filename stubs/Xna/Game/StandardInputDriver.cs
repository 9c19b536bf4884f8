// Stand-in for XNA Framework 3.1: the driver that reads one command a line from standard input and plays it on the pads, profiles and screen record.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Commands, one a line, each taking game time before the next is read:
    /// "[p1|p2|p3|p4] Button[+Button...] [seconds]" holds the buttons (default p1, 0.1 s) then
    /// releases them for one frame; "wait SECONDS"; "look" prints the strings drawn in the last
    /// frame; "signin [pN] GAMERTAG", "signout [pN]", "unplug [pN]", "plug [pN]"; "quit" or the
    /// end of input exits. When standard input is a terminal, lines are read on a thread and the
    /// game keeps running meanwhile; otherwise the next line is read once the last command's time
    /// has passed.
    /// </summary>
    internal sealed class StandardInputDriver
    {
        /// <summary>Lines read from a terminal by a thread; shared by the games of one process reading the same reader.</summary>
        private static TextReader queuedReader;
        private static BlockingCollection<string> queue;

        private readonly Game game;
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly TextWriter error;
        private readonly bool interactive;

        private int framesLeft;
        private PlayerIndex heldPad;
        private bool releasePending;

        internal StandardInputDriver(Game game)
        {
            this.game = game;
            input = Console.In;
            output = Console.Out;
            error = Console.Error;
            // Text handed to Console.SetIn (as tests do) is read like redirected input, even from a terminal.
            interactive = !Console.IsInputRedirected && !(Unwrap(input) is StringReader);
            if (interactive)
                StartReader(input);
        }

        /// <summary>Whether frames keep wall-clock pace: standard input is a terminal.</summary>
        internal bool Interactive
        {
            get { return interactive; }
        }

        /// <summary>Runs before each frame: counts down the current command and starts the next ones.</summary>
        internal void BeginFrame()
        {
            if (framesLeft > 0)
            {
                framesLeft--;
                if (framesLeft > 0)
                    return;
            }
            if (releasePending)
            {
                // The held buttons are let go for one frame before the next command.
                releasePending = false;
                GamePad.Hold(heldPad, 0);
                framesLeft = 1;
                return;
            }

            while (framesLeft == 0)
            {
                string line;
                if (!NextLine(out line))
                    return;
                if (line == null)
                {
                    game.Exit();
                    return;
                }
                Execute(line);
            }
        }

        /// <summary>False when no line is ready yet (terminal only); a null line is the end of input.</summary>
        private bool NextLine(out string line)
        {
            if (!interactive)
            {
                line = input.ReadLine();
                return true;
            }
            if (queue.TryTake(out line))
                return true;
            if (queue.IsAddingCompleted)
            {
                line = null;
                return true;
            }
            return false;
        }

        private void Execute(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            string command = words[0].ToLowerInvariant();
            int next = 1;
            PlayerIndex pad;
            switch (command)
            {
                case "quit":
                    game.Exit();
                    framesLeft = 1;
                    return;
                case "wait":
                    double seconds;
                    if (words.Length == 2 && TryParseSeconds(words[1], out seconds))
                    {
                        framesLeft = Frames(seconds);
                        return;
                    }
                    break;
                case "look":
                    if (words.Length == 1)
                    {
                        foreach (string text in DrawnText.LastFrame)
                            output.WriteLine(text);
                        output.Flush();
                        framesLeft = 1;
                        return;
                    }
                    break;
                case "signin":
                    pad = ReadPad(words, ref next, words.Length - 1);
                    if (next < words.Length)
                    {
                        Gamer.SignIn(pad, string.Join(" ", words, next, words.Length - next));
                        framesLeft = 1;
                        return;
                    }
                    break;
                case "signout":
                case "unplug":
                case "plug":
                    pad = ReadPad(words, ref next, words.Length);
                    if (next == words.Length)
                    {
                        if (command == "signout")
                            Gamer.SignOut(pad);
                        else
                            GamePad.SetConnected(pad, command == "plug");
                        framesLeft = 1;
                        return;
                    }
                    break;
                default:
                    next = 0;
                    pad = ReadPad(words, ref next, words.Length);
                    Buttons buttons;
                    double holdSeconds = 0.1;
                    if (next < words.Length && TryParseButtons(words[next], out buttons)
                        && (next + 1 == words.Length
                            || (next + 2 == words.Length && TryParseSeconds(words[next + 1], out holdSeconds))))
                    {
                        GamePad.Hold(pad, buttons);
                        heldPad = pad;
                        releasePending = true;
                        framesLeft = Math.Max(1, Frames(holdSeconds));
                        return;
                    }
                    break;
            }
            error.WriteLine("Unknown command: " + line.Trim());
            error.Flush();
        }

        /// <summary>Reads "p1".."p4" at words[next] when that word is before limit; otherwise pad one.</summary>
        private static PlayerIndex ReadPad(string[] words, ref int next, int limit)
        {
            if (next < limit && words[next].Length == 2 && (words[next][0] == 'p' || words[next][0] == 'P')
                && words[next][1] >= '1' && words[next][1] <= '4')
            {
                PlayerIndex pad = (PlayerIndex)(words[next][1] - '1');
                next++;
                return pad;
            }
            return PlayerIndex.One;
        }

        private static bool TryParseButtons(string word, out Buttons buttons)
        {
            buttons = 0;
            foreach (string name in word.Split('+'))
            {
                Buttons button;
                if (name.Length == 0 || !char.IsLetter(name[0])
                    || !Enum.TryParse(name, true, out button) || !Enum.IsDefined(typeof(Buttons), button))
                    return false;
                buttons |= button;
            }
            return true;
        }

        private static bool TryParseSeconds(string word, out double seconds)
        {
            return double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)
                && seconds >= 0 && seconds < 1e6;
        }

        private static int Frames(double seconds)
        {
            return (int)Math.Round(seconds * TimeSpan.TicksPerSecond / Game.FrameStep.Ticks);
        }

        /// <summary>The reader that Console.SetIn was given: Console.In wraps it for thread safety.</summary>
        private static TextReader Unwrap(TextReader reader)
        {
            FieldInfo inner = reader.GetType().GetField("_in", BindingFlags.Instance | BindingFlags.NonPublic);
            TextReader wrapped = inner == null ? null : inner.GetValue(reader) as TextReader;
            return wrapped ?? reader;
        }

        /// <summary>Starts the thread that queues the terminal's lines, once per reader.</summary>
        private static void StartReader(TextReader reader)
        {
            lock (typeof(StandardInputDriver))
            {
                if (queuedReader == reader && queue != null)
                    return;
                queuedReader = reader;
                BlockingCollection<string> lines = new BlockingCollection<string>();
                queue = lines;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            lines.Add(line);
                    }
                    catch (IOException)
                    {
                    }
                    lines.CompleteAdding();
                });
                thread.IsBackground = true;
                thread.Name = "Standard input";
                thread.Start();
            }
        }
    }
}
