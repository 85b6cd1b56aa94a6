// The host's commands: what a player's taps and keys do, and the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;

static class Commands
{
    /// <summary>Runs one command line; answers how long to run the loop before the next, or -1 to quit.</summary>
    public static double Run(string line)
    {
        // Split breaks the line on spaces outside double quotes, so an empty or blank line gives
        // no parts; it runs nothing and answers 0, and the loop takes the next line at once.
        var parts = Split(line);
        if (parts.Count == 0) return 0;
        // Any failure is printed, and the loop goes on with the next line: a missing argument, an
        // unparsable number, an absent object, or a throw inside an invoked method. Invoke wraps
        // the method's own exception, which is why the inner message is preferred.
        try
        {
            switch (parts[0])
            {
                // Seconds are read in invariant culture: "wait 1.5" answers 1.5, and the caller
                // runs frames for 1.5 s before taking another line.
                case "wait": return double.Parse(parts[1], CultureInfo.InvariantCulture);
                case "quit": return -1;
                case "call": Call(Require(parts[1]), parts[2], parts.Skip(3).ToList()); break;
                case "click": Click(Require(parts[1])); break;
                case "type": Type(Require(parts[1]), string.Join(" ", parts.Skip(2))); break;
                case "key": Input.Press(Enum.Parse<KeyCode>(parts[1])); break;
                case "mouse": Mouse(parts.Skip(1).ToList()); break;
                // This guarded case must come before the general push. Bare "push" fetches the
                // kept pushes. With arguments, each part splits at its first '=' only, so
                // "url=a=b" gives the key url and the value "a=b", and a part with no '=' gets an
                // empty value.
                case "push" when parts.Count == 1: Pushes(); break;
                case "push": Firebase.Messaging.FirebaseMessaging.Deliver(parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "")); break;
                // With no path, every scene's roots are printed.
                case "show": Console.Write(Show(parts.Count > 1 ? Require(parts[1]) : null)); break;
                default: Console.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) { Console.WriteLine("command failed: " + line + ": " + (e.InnerException ?? e).Message); }
        // Every command but wait and quit answers 0, so the next command comes on the next frame.
        return 0;
    }

    /// <summary>Delivers the pushes that the server stand-in kept for this device's user (push_message), as the push service would.</summary>
    static void Pushes()
    {
        // The server option replaces only the base address. The user id is read from the connected
        // account, so this needs a login first.
        var url = (Scenes.Options.TryGetValue("server", out var server) ? server : "http://127.0.0.1:7350") + "/pushes/" + NakamaConnection.Instance.account.user_id;
        using var http = new System.Net.Http.HttpClient();
        // Result blocks the frame loop until the reply arrives. A missing notification title or
        // body reaches Deliver as null.
        foreach (var push in JsonNode.Parse(http.GetStringAsync(url).Result).AsArray())
            Firebase.Messaging.FirebaseMessaging.Deliver(push["data"].AsObject().ToDictionary(p => p.Key, p => p.Value?.ToString()),
                (string)push["notification"]?["title"], (string)push["notification"]?["body"]);
    }

    /// <summary>
    /// Quotes toggle the quoted state and are dropped, runs of spaces collapse, and an unclosed
    /// quote keeps the rest as one part. For example, call a/b X.Y "two words" 3 gives the parts
    /// call, a/b, X.Y, two words, 3.
    /// </summary>
    static List<string> Split(string line)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        foreach (var ch in line.Trim())
        {
            if (ch == '"') { quoted = !quoted; continue; }
            if (ch == ' ' && !quoted) { if (current.Length > 0) { result.Add(current.ToString()); current.Clear(); } continue; }
            current.Append(ch);
        }
        if (current.Length > 0) result.Add(current.ToString());
        return result;
    }

    /// <summary>Finds an object by path, inactive ones too: the first part names any object, the rest its children.</summary>
    public static GameObject Find(string path)
    {
        // Leading and trailing slashes are ignored.
        var parts = path.Trim('/').Split('/');
        var all = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true));
        // Candidates for the first part come active first, each in hierarchy order, and each is
        // tried down the rest of the path. A same-named inactive object wins only when no active
        // one has the full path.
        foreach (var t in all.Where(t => t.name == parts[0]).OrderBy(t => t.gameObject.activeInHierarchy ? 0 : 1))
        {
            // Once a part misses, null is carried through the remaining parts.
            var found = parts.Skip(1).Aggregate(t, (at, part) => at == null ? null : Child(at, part));
            if (found != null) return found.gameObject;
        }
        return null;
    }

    /// <summary>The child named <paramref name="part"/>, an active one first; "name[n]" is the n-th (from 0) of the children so named.</summary>
    static Transform Child(Transform t, string part)
    {
        // A bracket counts only at the end: for "slot[2]", index is 4, the name is "slot" and the
        // number is 2.
        var index = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
        var named = t.Cast<Transform>().Where(c => c.name == (index < 0 ? part : part.Substring(0, index)));
        // Without an index, an active child comes before an inactive one; with none so named, the
        // result is null.
        if (index < 0) return named.OrderBy(c => c.gameObject.activeSelf ? 0 : 1).FirstOrDefault();
        // With an index, all children so named are counted, active or not, in sibling order; past
        // the end gives null.
        return named.ElementAtOrDefault(int.Parse(part.Substring(index + 1, part.Length - index - 2)));
    }

    static GameObject Require(string path) => Find(path) ?? throw new ArgumentException("no object at " + path);

    static void Call(GameObject target, string member, List<string> args)
    {
        // The last dot splits the type from the method: "Game.MainMenu" gives Game and MainMenu.
        var dot = member.LastIndexOf('.');
        var typeName = member.Substring(0, dot);
        var methodName = member.Substring(dot + 1);
        // IsOf also matches base classes by simple name, so a base type's name finds a derived
        // component; the first in component order wins.
        var component = target.GetComponents<Component>().FirstOrDefault(c => IsOf(c.GetType(), typeName))
            ?? throw new ArgumentException(target.name + " has no " + typeName);
        // The overload is picked by name and argument count alone, with required parameters at
        // most the count and all parameters at least it. Static and non-public methods count too.
        var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count)
            ?? throw new ArgumentException(typeName + " has no " + methodName + " taking " + args.Count);
        var parameters = method.GetParameters();
        // Trailing parameters without an argument take their defaults: for (int a, bool b = true)
        // and one argument, the values are [a, true].
        var values = parameters.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        method.Invoke(method.IsStatic ? null : component, values);
    }

    static bool IsOf(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType) if (t.Name == name) return true;
        return false;
    }

    static object Convert(string value, Type type)
    {
        // "@path" passes the object itself or its component of the parameter's type.
        if (value.StartsWith("@"))
        {
            var go = Require(value.Substring(1));
            return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
        }
        // An enum takes a number or a member name: "2" gives value 2.
        if (type.IsEnum) return int.TryParse(value, out var n) ? Enum.ToObject(type, n) : Enum.Parse(type, value);
        if (type == typeof(string)) return value;
        if (type == typeof(object)) return value;
        // The invariant culture keeps "1.5" the same everywhere, and a nullable parameter is
        // converted to its underlying type.
        return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    /// <summary>The pointer at screen x y (or over an object) going down, up, or only moving.</summary>
    static void Mouse(List<string> args)
    {
        // The action is always the last argument: "mouse 10 20 move" or "mouse @ball down". The @
        // form projects the object's world position through the main camera.
        Input.mousePosition = args[0].StartsWith("@")
            ? Camera.main.WorldToScreenPoint(Require(args[0].Substring(1)).transform.position)
            : new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture));
        var action = args.Last();
        // "move" only sets the position; down and up press or release button 0.
        if (action == "down" || action == "up") Input.PressMouse(0, action == "down");
    }

    static void Click(GameObject target)
    {
        // A Button takes the click even when it is not interactable, then nothing happens.
        // Otherwise the EventTrigger's PointerClick entries run, else every click handler on the
        // object.
        var button = target.GetComponent<Button>();
        if (button != null) { if (button.interactable) button.onClick.Invoke(); return; }
        var trigger = target.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (trigger != null) { trigger.Raise(UnityEngine.EventSystems.EventTriggerType.PointerClick, new UnityEngine.EventSystems.PointerEventData(null)); return; }
        foreach (var handler in target.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>())
            handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
    }

    /// <summary>
    /// The TextMeshPro field is tried first, then the legacy InputField; an object with neither
    /// fails, and Run prints it.
    /// </summary>
    static void Type(GameObject target, string text)
    {
        var field = target.GetComponent<TMPro.TMP_InputField>();
        if (field != null) { field.text = text; return; }
        target.GetComponent<InputField>().text = text;
    }

    /// <summary>The active objects under <paramref name="root"/> (all scenes when null), one a line, indented.</summary>
    public static string Show(GameObject root)
    {
        var text = new StringBuilder();
        void Write(Transform t, int depth)
        {
            // An inactive object is skipped with its whole subtree, since its children are never
            // visited.
            if (!t.gameObject.activeSelf) return;
            text.Append(new string(' ', depth * 2)).Append(t.name);
            // Each component adds at most one note, from its first matching case.
            foreach (var c in t.gameObject.GetComponents<Component>())
                switch (c)
                {
                    // Newlines are escaped so that each object keeps to one line.
                    case TMPro.TMP_Text tmp when !string.IsNullOrEmpty(tmp.text): text.Append(" \"").Append(tmp.text.Replace("\n", "\\n")).Append('"'); break;
                    case TMPro.TMP_InputField input: text.Append(" [input \"").Append(input.text).Append("\"]"); break;
                    case Text legacy when !string.IsNullOrEmpty(legacy.text): text.Append(" \"").Append(legacy.text).Append('"'); break;
                    case Image image:
                        if (image.sprite != null) text.Append(" [").Append(image.sprite.name).Append(']');
                        // "0.##" prints 0.5 as "0.5" and 1 as "1".
                        if (image.type == Image.Type.Filled) text.Append(" fill=").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
                        break;
                    case SpriteRenderer sprite when sprite.sprite != null: text.Append(" [").Append(sprite.sprite.name).Append(']'); break;
                    // Only track 0's current animation is named.
                    case Spine.Unity.SkeletonGraphic spine when spine.AnimationState.GetCurrent(0) != null: text.Append(" [").Append(spine.AnimationState.GetCurrent(0).Animation.Name).Append(']'); break;
                    case Slider slider: text.Append(" value=").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case Toggle toggle: text.Append(toggle.isOn ? " [on]" : " [off]"); break;
                    case Animator animator when animator.lastTrigger != null: text.Append(" <").Append(animator.lastTrigger).Append('>'); break;
                    case AudioSource audio: text.Append(audio.mute ? " [muted]" : " [audible]"); break;
                    // Only disabled buttons are marked.
                    case Button button when !button.interactable: text.Append(" (disabled)"); break;
                }
            text.AppendLine();
            foreach (Transform child in t) Write(child, depth + 1);
        }
        if (root != null) Write(root.transform, 0);
        else foreach (var r in Engine.Roots()) Write(r.transform, 0);
        return text.ToString();
    }
}
