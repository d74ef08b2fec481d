/*
 * Turns one line of text into a player action or a printout. The first word picks the command, the
 * second word is an object name for GameObject.Find or a number or key, and a third word holds the
 * rest of the line. key, scroll and drag only queue input on Engine for later frames, while wait
 * runs those frames before it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The host's commands: click NAME, slide NAME VALUE, type NAME TEXT, key KEYCODE, scroll DELTA,
/// drag DX DY, wait SECONDS, show [NAME] and quit. NAME is found as GameObject.Find finds it.
/// </summary>
public static class Commands
{
    public static void Run(string line)
    {
        // A count of 3 keeps the rest of the line whole, so "type questionInputField what is it"
        // sets the text to "what is it".
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        string arg = words.Length > 1 ? words[1] : null;
        // show takes the rest of the line, as the scripts' own names hold spaces.
        if (words[0] == "show" && arg != null)
            arg = line.Trim().Substring(4).Trim();
        // target is null both when no name was given and when Find matched nothing, and later
        // cases tell these two apart by testing arg.
        GameObject target = arg == null ? null : GameObject.Find(arg);
        // A failed when guard falls through to the later cases. "click X" on a found X that has no
        // Button skips the not-found case, because target is set, and ends at Unknown command.
        switch (words[0])
        {
            case "click" when target?.GetComponent<Button>() != null:
                target.GetComponent<Button>().Click();
                break;
            case "slide" when target?.GetComponent<Slider>() is Slider s && words.Length > 2:
                // A non-interactable slider is reported and left unchanged.
                if (s.interactable)
                    s.value = Number(words[2]);
                else
                    Console.WriteLine(arg + " is locked");
                break;
            case "type" when target?.GetComponent<TMP_InputField>() is TMP_InputField field:
                field.Select();
                field.text = words.Length > 2 ? words[2] : "";
                break;
            // The name must match a KeyCode member exactly, case included, and a null arg fails
            // the parse.
            case "key" when Enum.TryParse(arg, out KeyCode key):
                Engine.Press(key);
                break;
            case "scroll" when arg != null:
                Engine.Scroll(Number(arg));
                break;
            case "drag" when words.Length > 2:
                // "drag 10 -5" queues a press, a move of (10, -5) and a release for three
                // successive frames.
                Engine.Drag(Number(arg), Number(words[2]));
                break;
            case "wait" when arg != null:
                // This blocks the calling thread, so no further command runs until the time is up
                // or quit is requested.
                Engine.Run(Number(arg));
                break;
            case "show" when arg == null || target != null:
                foreach (GameObject g in arg == null ? Engine.Roots().Where(g => g.activeInHierarchy) : new[] { target })
                    Show(g, "");
                break;
            case "quit":
                Application.Quit();
                break;
            // This case is reached only when a name was given and Find matched nothing, so "show
            // NoSuch" prints "No active object named NoSuch".
            case "click" or "slide" or "type" or "show" when arg != null && target == null:
                Console.WriteLine("No active object named " + arg);
                break;
            default:
                Console.WriteLine("Unknown command: " + line.Trim());
                break;
        }
    }

    /// <summary>
    /// The invariant culture makes '.' the decimal point on any machine, and text that is not a
    /// number makes float.Parse throw out of Run.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// One line an active object: its texts, slider, button, sprite, colour, mesh, video and position.
    /// </summary>
    static void Show(GameObject g, string indent)
    {
        List<string> parts = new List<string> { indent + g.name };
        foreach (Component c in g.GetComponents<Component>())
        {
            switch (c)
            {
                case TMP_Text t:
                    // Newlines are escaped so that a two-line label such as START\nTRAINING stays
                    // on one output line.
                    parts.Add($"text \"{t.text.Replace("\n", "\\n")}\"");
                    break;
                case TMP_InputField f:
                    parts.Add($"input \"{f.text}\"");
                    break;
                case Slider s:
                    // The 0.### format prints up to three decimals and drops trailing zeros, so
                    // 0.05 prints as 0.05 and 16 prints as 16.
                    parts.Add($"slider {s.value:0.###} in [{s.minValue:0.###}, {s.maxValue:0.###}]" + (s.interactable ? "" : " locked"));
                    break;
                case Button b:
                    parts.Add(b.interactable ? "button" : "button locked");
                    break;
                case Image i:
                    parts.Add($"image {i.sprite?.name ?? "-"} {i.color}");
                    break;
                case Renderer r when r.sharedMaterial != null:
                    parts.Add($"material {r.sharedMaterial.name} {r.sharedMaterial.color}");
                    break;
                case MeshFilter m when m.mesh != null:
                    parts.Add($"mesh {m.mesh.vertices.Length} vertices");
                    break;
                case VideoPlayer v:
                    parts.Add($"video {v.clip?.name ?? v.url} " + (v.isPlaying ? "playing" : "stopped"));
                    break;
                case Camera cam:
                    parts.Add($"camera size {cam.orthographicSize:0.##}");
                    break;
            }
        }
        parts.Add("at " + g.transform.position);
        Console.WriteLine(string.Join("  ", parts));
        // Only active children are visited, so a hidden panel hides its whole subtree, and each
        // level indents two more spaces.
        foreach (Transform child in g.transform)
            if (child.gameObject.activeInHierarchy)
                Show(child.gameObject, indent + "  ");
    }
}
