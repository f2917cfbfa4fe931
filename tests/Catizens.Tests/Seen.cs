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
            return Services.CharacterManager.GetAllCharacters().FirstOrDefault(c => c.name.StartsWith(name));
        }

        public static string Screen(params string[] lines)
        {
            StringWriter output = new StringWriter();
            TextWriter before = Play.Output;
            Play.Output = output;
            Play.Lines(lines);
            Play.Output = before;
            return output.ToString();
        }
    }
}
