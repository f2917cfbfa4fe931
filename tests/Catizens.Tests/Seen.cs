// What a test reads of the running game: a citizen by name (as `town` prints it, or its start) and what input lines print.
using System.IO;
using System.Linq;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;

namespace Catizens.Tests
{
    public static class Seen
    {
        public static GameObject Citizen(string name)
        {
            // Returns the first character whose name starts with the text, and null if there is
            // none.
            return Services.CharacterManager.GetAllCharacters().FirstOrDefault(c => c.name.StartsWith(name));
        }

        // The errors and exceptions the game logs while the player plays.
        public static string Errors(System.Action play)
        {
            string errors = "";
            // Only errors and exceptions are gathered; warnings and ordinary log lines add
            // nothing.
            Application.LogCallback hear = (text, stack, type) => errors += type == LogType.Error || type == LogType.Exception ? text + "\n" : "";
            Application.logMessageReceived += hear;
            play();
            Application.logMessageReceived -= hear;
            return errors;
        }

        public static string Screen(params string[] lines)
        {
            StringWriter output = new StringWriter();
            TextWriter before = Play.Output;
            Play.Output = output;
            Play.Lines(lines);
            // The previous writer is put back so that a test's own screen writer keeps getting the
            // lines that follow.
            Play.Output = before;
            return output.ToString();
        }
    }
}
