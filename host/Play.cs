// The player at the keyboard and mouse: plays input lines (shared/PLAY.md) through the devices the Input stand-in reads, and prints
// what the screen shows (`screen`) and the town (`town`).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;

namespace Catizens.Host
{
    /// <summary>
    /// Turns text commands into input. Each command sets Devices state and advances Player frames,
    /// and every recognised line ends with Game.Settle.
    /// </summary>
    public static class Play
    {
        /// <summary>
        /// All printing goes through this writer. It is public and can be replaced, for example to
        /// capture output.
        /// </summary>
        public static TextWriter Output = Console.Out;

        // Plays every line of the input, stopping when the game quits; false when there was none.
        public static bool Run(TextReader input)
        {
            // Becomes true once any line is handled, even one that is blank or only a comment.
            bool any = false;
            // The quit check runs after each read. A line read after the game quits ends the loop
            // without being played.
            for (string line = input.ReadLine(); line != null && !Player.QuitRequested; line = input.ReadLine())
            {
                Line(line);
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Unlike Run, this walks the whole array but skips every line once the game has asked to
        /// quit.
        /// </summary>
        public static void Lines(params string[] lines)
        {
            foreach (string line in lines)
            {
                if (!Player.QuitRequested)
                {
                    Line(line);
                }
            }
        }

        public static void Line(string line)
        {
            // Everything from the first '#' on is a remark. A line left empty returns before
            // Settle.
            int hash = line.IndexOf('#');
            // Splits into at most two parts, the command and the rest. For example, "left Shift+12
            // 30" gives "left" and "Shift+12 30".
            string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "wait":
                    // The argument is in seconds. With a frame time of 0.02, "wait 1" rounds 1 /
                    // 0.02 to 50 frames.
                    Frames((int)Math.Round(Number(arg) / Game.FrameTime));
                    break;
                case "hours":
                    if (Game.InLevel)
                    {
                        // Hours run only while a level is loaded; otherwise a note is printed and
                        // Settle still runs.
                        Level.RunGameHours(Number(arg));
                    }
                    else
                    {
                        Output.WriteLine("hours: not in a level");
                    }
                    break;
                case "click":
                    Click(arg);
                    break;
                case "type":
                    // The text is typed with a newline after it, then one frame lets the game read
                    // it.
                    Devices.Type(arg + "\n");
                    Frames(1);
                    break;
                case "key":
                    Key(arg);
                    break;
                case "left":
                    World(arg, 0);
                    break;
                case "right":
                    World(arg, 1);
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "town":
                    PrintTown();
                    break;
                // An unknown command is echoed and returns before Settle, so it changes nothing.
                default:
                    Output.WriteLine("unknown input line: " + line);
                    return;
            }
            // Runs after every known command, including screen, town and commands that only
            // printed an error.
            Game.Settle();
        }

        private static float Number(string text)
        {
            // Uses the invariant culture, so "1.5" means one and a half whatever the machine's
            // locale. Text that is not a number throws here.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static void Frames(int count)
        {
            // Stops early if the game quits in the middle of a wait.
            for (int i = 0; i < count && !Player.QuitRequested; i++)
            {
                Player.Frame(Game.FrameTime);
            }
        }

        // A left click on a UI object: the pointer is over it while the button goes down and up, then leaves.
        private static void Click(string path)
        {
            GameObject target = FindUi(path);
            if (target == null)
            {
                // FindUi has already printed why nothing was found, so the click is dropped.
                return;
            }
            // The pointer is over the target for the down frame and the up frame. Clearing it on
            // the third frame lets the UI see the pointer leave.
            Devices.PointerTarget = target;
            Devices.MousePosition = target.transform.position;
            Devices.PressButton(0);
            Frames(1);
            Devices.ReleaseButton(0);
            Frames(1);
            Devices.PointerTarget = null;
            Frames(1);
        }

        // KEY, or Shift+KEY / Ctrl+KEY / Alt+KEY: pressed for a frame and released the next, modifiers held around it.
        private static void Key(string text)
        {
            string[] parts = text.Split('+');
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string part in parts)
            {
                string name = part.Trim();
                // Shift, Ctrl or Control, and Alt map to the left-side keys. Every other part is
                // parsed as a KeyCode name, ignoring case.
                name = name == "Shift" ? "LeftShift" : name == "Ctrl" || name == "Control" ? "LeftControl" : name == "Alt" ? "LeftAlt" : name;
                // Any unknown part ends the command before a single key is pressed.
                if (!Enum.TryParse(name, true, out KeyCode key))
                {
                    Output.WriteLine("key: no key named " + part);
                    return;
                }
                keys.Add(key);
            }
            // The last part is the main key, and the ones before it are modifiers. "Ctrl+S" holds
            // LeftControl, taps S, then releases LeftControl, over four frames.
            KeyCode main = keys[keys.Count - 1];
            keys.RemoveAt(keys.Count - 1);
            keys.ForEach(Devices.PressKey);
            Frames(1);
            Devices.PressKey(main);
            Frames(1);
            Devices.ReleaseKey(main);
            Frames(1);
            keys.ForEach(Devices.ReleaseKey);
            Frames(1);
        }

        // The mouse moves over a world point (X Z, on the ground) or a named scene object through the main camera, and clicks there;
        // with a second point (X Z X2 Z2) the button is held while the mouse drags to it (a road laid out), and released there.
        // Shift+ / Ctrl+ / Alt+ before it holds that key during the click.
        private static void World(string arg, int button)
        {
            List<KeyCode> modifiers = new List<KeyCode>();
            // Strips leading modifiers for as long as the text before a '+' names one.
            // "Shift+Alt+10 20" leaves LeftShift, LeftAlt and "10 20". The check plus > 0 stops at
            // a leading '+'.
            for (int plus = arg.IndexOf('+'); plus > 0 && Modifier(arg.Substring(0, plus)) != KeyCode.None; plus = arg.IndexOf('+'))
            {
                modifiers.Add(Modifier(arg.Substring(0, plus)));
                arg = arg.Substring(plus + 1);
            }
            string[] xz = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Vector3 point;
            Vector3? dragTo = null;
            // Two or four numbers are ground points. Anything else, such as three numbers, is
            // looked up as an object name.
            if ((xz.Length == 2 || xz.Length == 4) && Array.TrueForAll(xz, n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            {
                point = Ground(Number(xz[0]), Number(xz[1]));
                dragTo = xz.Length == 4 ? Ground(Number(xz[2]), Number(xz[3])) : (Vector3?)null;
            }
            else
            {
                // What the mouse can point at: the named object with a collider (a citizen's description object shares its name).
                GameObject target = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => go.name == arg)
                    .OrderBy(go => go.GetComponentInChildren<Collider>() == null).FirstOrDefault();
                // Objects with a collider are ordered first, because false sorts before true. A
                // name with no match prints a note.
                if (target == null)
                {
                    Output.WriteLine("no object named " + arg);
                    return;
                }
                Collider collider = target.GetComponentInChildren<Collider>();
                // Aims at the collider's bounds centre when there is one, and at the object's
                // position otherwise.
                point = collider != null ? collider.bounds.center : target.transform.position;
            }
            // Camera.main finds only a camera tagged MainCamera, so a scene without one cannot
            // take world clicks.
            Camera camera = Camera.main;
            if (camera == null)
            {
                Output.WriteLine("no camera looks at the world here");
                return;
            }
            // Clearing the UI pointer target keeps the press aimed at the world rather than at a
            // canvas object.
            Devices.PointerTarget = null;
            Devices.MousePosition = camera.WorldToScreenPoint(point);
            // Order of events: modifiers down, frame, button down, frame, optional drag move and
            // frame, button up, frame, then modifiers up.
            modifiers.ForEach(Devices.PressKey);
            Frames(1);
            Devices.PressButton(button);
            Frames(1);
            if (dragTo != null)
            {
                Devices.MousePosition = camera.WorldToScreenPoint(dragTo.Value);
                Frames(1);
            }
            Devices.ReleaseButton(button);
            Frames(1);
            modifiers.ForEach(Devices.ReleaseKey);
        }

        private static KeyCode Modifier(string name)
        {
            // Matches exactly, case included. Any other text gives None, which ends the modifier
            // loop in World.
            return name == "Shift" ? KeyCode.LeftShift : name == "Ctrl" ? KeyCode.LeftControl : name == "Alt" ? KeyCode.LeftAlt : KeyCode.None;
        }

        /// <summary>
        /// Without an active terrain the point stays at height 0.
        /// </summary>
        private static Vector3 Ground(float x, float z)
        {
            Vector3 point = new Vector3(x, 0f, z);
            Terrain terrain = Terrain.activeTerrain;
            if (terrain != null)
            {
                // SampleHeight is measured from the terrain's own origin, so the terrain's world y
                // is added.
                point.y = terrain.SampleHeight(point) + terrain.transform.position.y;
            }
            return point;
        }

        // The active root canvases that draw (a disabled canvas draws nothing), each with its objects' paths.
        private static IEnumerable<(GameObject go, string path, int depth)> UiObjects()
        {
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                // Only enabled root canvases are taken. A canvas under another canvas is reached
                // through its root's walk instead, which avoids listing it twice.
                if (canvas.enabled && (canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>() == null))
                {
                    foreach (var item in Walk(canvas.gameObject, canvas.name, 0))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the object, then its active children depth first, each path being the parent's
        /// path plus "/" plus the child's name.
        /// </summary>
        private static IEnumerable<(GameObject go, string path, int depth)> Walk(GameObject go, string path, int depth)
        {
            yield return (go, path, depth);
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (Transform child in go.transform)
            {
                // Siblings of the same name (a list's rows) are told apart by their place: Row, Row[2], Row[3]...
                seen[child.name] = seen.TryGetValue(child.name, out int n) ? n + 1 : 1;
                // Inactive siblings are counted too, so a hidden first Row still makes the next
                // visible one Row[2].
                string name = seen[child.name] > 1 ? child.name + "[" + seen[child.name] + "]" : child.name;
                // An inactive child is skipped together with its whole subtree.
                if (child.gameObject.activeInHierarchy)
                {
                    foreach (var item in Walk(child.gameObject, path + "/" + name, depth + 1))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static GameObject FindUi(string path)
        {
            // Matches the full path or a trailing part of it. "Close" matches every path ending in
            // "/Close", so exactly one match is required.
            List<(GameObject go, string path, int depth)> found = UiObjects().Where(o => o.path == path || o.path.EndsWith("/" + path)).ToList();
            if (found.Count == 1)
            {
                return found[0].go;
            }
            // Zero or several matches print why and return null, so the click does nothing.
            Output.WriteLine(found.Count == 0 ? "click: nothing shown at " + path : "click: " + path + " could be " + string.Join(", ", found.Select(o => o.path)));
            return null;
        }

        // The screen: each UI object that shows something or can be used, with its path, kind and text or value.
        public static void PrintScreen()
        {
            foreach ((GameObject go, string path, int depth) in UiObjects())
            {
                string shown = Describe(go);
                if (shown != null)
                {
                    // Indents two spaces per depth, and further lines of a multi-line text get
                    // four more.
                    string indent = new string(' ', depth * 2);
                    Output.WriteLine(indent + path + "  " + shown.TrimEnd('\n').Replace("\n", "\n" + indent + "    "));
                }
            }
        }

        private static string Describe(GameObject go)
        {
            Selectable selectable = go.GetComponent<Selectable>();
            // The " (disabled)" mark goes inside the bracket, for example "[button (disabled)]".
            string state = selectable != null && !selectable.IsInteractable() ? " (disabled)" : "";
            if (selectable is Button)
            {
                // A button holding other widgets shows its own image's sprite name, and its parts
                // get their own lines. A plain button shows its captions.
                return "[button" + state + "] " + (HoldsWidgets(go) ? go.GetComponent<Image>()?.sprite?.name : Captions(go));
            }
            if (selectable is Toggle toggle)
            {
                return "[toggle" + state + "] " + (toggle.isOn ? "on " : "off ") + Captions(go);
            }
            if (selectable is TMP_InputField tmpInput)
            {
                return "[input" + state + "] \"" + tmpInput.text + "\"";
            }
            if (selectable is InputField input)
            {
                return "[input" + state + "] \"" + input.text + "\"";
            }
            if (selectable is Slider slider)
            {
                return "[slider" + state + "] " + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
            }
            if (selectable is Dropdown dropdown)
            {
                // Guards the case where the selected index is beyond the options list, and prints
                // nothing after the kind then.
                return "[dropdown" + state + "] " + (dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : "");
            }
            // Parts of a plain button or of any toggle are skipped, since the owner's line already
            // shows their text.
            Button holder = go.GetComponentInParent<Button>();
            if ((holder != null && !HoldsWidgets(holder.gameObject)) || go.GetComponentInParent<Toggle>() != null)
            {
                return null;
            }
            // A TextMeshPro text wins over a legacy Text on the same object.
            string text = go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
            if (!string.IsNullOrEmpty(text))
            {
                return "[text] " + text;
            }
            Image image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
            {
                // A filled image is a bar (health, progress): how full it is.
                string fill = image.type == UnityEngine.UI.Image.Type.Filled ? " " + Mathf.RoundToInt(image.fillAmount * 100f) + "%" : "";
                return ("[image] " + image.sprite.name + fill).TrimEnd();
            }
            return null;
        }

        // A button that holds other widgets (a citizen's card) shows its parts, not a caption.
        private static bool HoldsWidgets(GameObject button)
        {
            // The button counts itself, and inactive children are included. So more than one means
            // at least one other selectable below it, even a hidden one.
            return button.GetComponentsInChildren<Selectable>(true).Length > 1;
        }

        // The texts a button or toggle shows, joined; a button without text shows its pictures (their sprites' names).
        private static string Captions(GameObject go)
        {
            // TextMeshPro texts come first, then legacy texts, with empty ones dropped.
            IEnumerable<string> texts = go.GetComponentsInChildren<TMP_Text>().Select(t => t.text)
                .Concat(go.GetComponentsInChildren<Text>().Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t));
            if (!texts.Any())
            {
                // Falls back to the sprite names of enabled images, the object's own image
                // included.
                texts = go.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite != null).Select(i => i.sprite.name);
            }
            // Joins the parts with " | ".
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        // The town: game day, hour, speed and weather; each citizen with position, current interaction and needs; each placed object
        // (and whether the fog of war hides it).
        public static void PrintTown()
        {
            if (!Game.InLevel)
            {
                Output.WriteLine("town: not in a level");
                return;
            }
            DateTimeService time = Services.DateTime;
            // Days is shifted by one so the first day prints as Day 1, and the hour prints with
            // two decimals.
            Output.WriteLine($"--- Day {time.Days + 1}, {time.GetHourOfDay():0.00} h, speed {time.CurrentGameSpeed}, weather {Services.Weather.CurrentWeatherType} ---");
            foreach (GameObject citizen in Services.CharacterManager.GetAllCharacters())
            {
                Interaction current = citizen.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
                MotiveComponent motives = citizen.GetComponent<MotiveComponent>();
                List<string> needs = new List<string>();
                // Goes through every Motive value and leaves out those the citizen has no data
                // for.
                foreach (Motive motive in Enum.GetValues(typeof(Motive)))
                {
                    MotiveIntensityPair need = motives.GetMotiveData(motive);
                    if (need != null)
                    {
                        needs.Add($"{motive} {need.Value:0.0}");
                    }
                }
                string doing = current != null ? current.GetLocalizedName() : "nothing";
                Output.WriteLine($"{citizen.name} at {Where(citizen)}: {doing}; {string.Join(", ", needs)}");
            }
            foreach (CatalogReferenceComponent placed in UnityEngine.Object.FindObjectsOfType<CatalogReferenceComponent>())
            {
                // (not the see-through copy that follows the mouse while the player places an object)
                if (placed.GetComponent<CharacterInstanceComponent>() == null && placed.GetComponent<CharacterDescriptionComponent>() == null && placed.CatalogInfo != null
                    && placed.GetComponent<Assets.Scripts.Service.Persistence.NotPersistedComponent>() == null)
                {
                    ObjectIdComponent id = placed.GetComponent<ObjectIdComponent>();
                    Vector3 p = placed.transform.position;
                    string fog = Services.FogOfWar.IsInCompleteFog(p) ? ", in complete fog" : Services.FogOfWar.IsInFog(p) ? ", in fog" : "";
                    // Prints #0 when the object has no ObjectIdComponent.
                    Output.WriteLine($"{placed.CatalogInfo.name} #{(id != null ? id.Id : 0)} at {Where(placed.gameObject)}{fog}");
                }
            }
        }

        private static string Where(GameObject go)
        {
            Vector3 p = go.transform.position;
            // Prints only x and z, to one decimal, with a '.' separator in any locale, for example
            // (12.3, -4.0).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", p.x, p.z);
        }
    }
}
