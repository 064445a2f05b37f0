// The stdin commands, fed to the Input stand-in as a keyboard, pad or mouse would feed Unity's input:
//   key <KeyCode> down|up     button <name> down|up     axis <name> <value>     mouse <x> <y>
//   wait <frames>             status                    quit
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    public static class Commands
    {
        /// <summary>Applies one command; returns an error message, or null.</summary>
        public static string Apply(string[] words, Session session)
        {
            // Expects at least one word; an empty array throws here.
            switch (words[0].ToLowerInvariant())
            {
                case "key":
                {
                    KeyCode key;
                    bool down;
                    if (words.Length != 3 || !UpDown(words[2], out down))
                    {
                        return "usage: key <KeyCode> down|up (e.g. key W down)";
                    }
                    // TryParse also accepts numbers and comma lists that name no KeyCode;
                    // IsDefined rejects them.
                    if (!Enum.TryParse(words[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                    {
                        return "no key '" + words[1] + "' (keys: " + string.Join(" ", Enum.GetNames(typeof(KeyCode))) + ")";
                    }
                    Input.SetKey(key, down);
                    return null;
                }
                case "button":
                {
                    bool down;
                    if (words.Length != 3 || !UpDown(words[2], out down))
                    {
                        return "usage: button <name> down|up (e.g. button Jump down)";
                    }
                    Input.SetButton(words[1], down);
                    return null;
                }
                case "axis":
                {
                    float value;
                    // An axis name may hold spaces, so the last word is the value and the words
                    // between are the name: "axis Mouse Y 1" sets "Mouse Y" to 1.
                    if (words.Length < 3 || !Number(words[words.Length - 1], out value))
                    {
                        return "usage: axis <name> <value> (e.g. axis Horizontal 1, axis Mouse Y 1)";
                    }
                    Input.SetAxis(string.Join(" ", words, 1, words.Length - 2), value);
                    return null;
                }
                case "mouse":
                {
                    float x;
                    float y;
                    if (words.Length != 3 || !Number(words[1], out x) || !Number(words[2], out y))
                    {
                        return "usage: mouse <x> <y>";
                    }
                    Input.SetMousePosition(new Vector3(x, y, 0f));
                    return null;
                }
                case "wait":
                {
                    int frames;
                    // A negative count is rejected along with unparsable input.
                    if (words.Length != 2 || !int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out frames) || frames < 0)
                    {
                        return "usage: wait <frames>";
                    }
                    session.Wait(frames);
                    return null;
                }
                case "status":
                    session.PrintStatus();
                    return null;
                case "quit":
                    session.Quit();
                    return null;
            }
            return "unknown command '" + words[0] + "' (key, button, axis, mouse, wait, status, quit)";
        }

        static bool UpDown(string s, out bool down)
        {
            // down is true only for "down". Any word other than "down" or "up" returns false.
            down = s.Equals("down", StringComparison.OrdinalIgnoreCase);
            return down || s.Equals("up", StringComparison.OrdinalIgnoreCase);
        }

        static bool Number(string s, out float value)
        {
            // The invariant culture, so "0.5" parses the same whatever the machine's locale.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
