// The host program: the engine's part of running the game here. It builds the scene, then reads
// commands from standard input until it ends, one a line:
//   wait S               run frames for S seconds
//   press METHOD [ARG]   what a UI button does: call that public method of the scene's scripts
//   click N              a pointer click on the object numbered N by the last `show`
//   show                 what the screen holds
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the built scene from text commands, one per line. Run splits each line into at most three
/// words and then does one of four things: it steps the frame loop, calls a public method on a
/// scene script by reflection, fires the click handlers of one object, or prints the visible object
/// tree. Show numbers each printed object that has click handlers and keeps those handlers in
/// _clickable, so `click N` refers to the numbering of the latest show.
/// </summary>
public class Host {
    readonly TextWriter _output;
    readonly List<IPointerClickHandler[]> _clickable = new List<IPointerClickHandler[]>();

    public Host(TextWriter output) {
        _output = output;
    }

    static void Main() {
        SceneBuilder.Build();
        var host = new Host(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null) {
            host.Run(line);
        }
        // The engine writes the player's settings when the game quits.
        PlayerPrefs.Save();
    }

    public void Run(string line) {
        // Splitting into at most three pieces lets the argument after press keep its inner spaces,
        // so "press SetName Big Bob" gives "SetName" and "Big Bob"; a blank line gives an empty
        // array, which reaches the null case.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault()) {
            case "wait":
                // Seconds become frames at 60 per second, rounded: "wait 0.5" runs 30 steps, "wait
                // 0.01" rounds 0.6 up to 1 step, and a zero or negative time runs none.
                for (int frame = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * 60f); frame > 0; frame--) {
                    SceneLoop.Step();
                }
                break;
            case "press":
                Press(words[1], words.Length > 2 ? words[2] : null);
                break;
            case "click":
                // N counts from 1 as Show printed it, and every click handler on that object gets
                // the same empty event.
                foreach (IPointerClickHandler handler in _clickable[int.Parse(words[1]) - 1]) {
                    handler.OnPointerClick(new PointerEventData());
                }
                break;
            case "show":
                Show();
                break;
            case null:
                break;
            default:
                _output.WriteLine("commands: wait S | press METHOD [ARG] | click N | show");
                break;
        }
    }

    /// <summary>MenuHandler's buttons first, then the other scripts'.</summary>
    void Press(string method, string argument) {
        // Only active roots are searched, and GetComponentsInChildren skips inactive children;
        // OrderBy is stable, so scripts keep scene order within each of the two groups.
        IEnumerable<MonoBehaviour> scripts = SceneLoop.Roots.Where(root => root.gameObject.activeSelf)
            .SelectMany(root => root.gameObject.GetComponentsInChildren<MonoBehaviour>())
            .OrderBy(script => script is MenuHandler ? 0 : 1);
        foreach (MonoBehaviour script in scripts) {
            // DeclaredOnly matches only methods written on the script's own class, not ones it
            // inherits.
            MethodInfo target = script.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (target == null) {
                continue;
            }
            // Each parameter receives the same argument converted to its type, so "press SetLevel
            // 7" passes 7 to an int parameter, and a method with no parameters gets an empty
            // array.
            object[] arguments = target.GetParameters()
                .Select(p => Convert.ChangeType(argument, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            try {
                target.Invoke(target.IsStatic ? null : script, arguments);
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException);
            }
            // The first script that has the method takes the call, so at most one script is
            // invoked per press.
            return;
        }
        _output.WriteLine("no button calls " + method);
    }

    void Show() {
        // Numbering restarts on every show, so numbers from an earlier show no longer apply.
        _clickable.Clear();
        _output.WriteLine($"time {Time.time:0.00}  time scale {Time.timeScale}");
        foreach (Transform root in SceneLoop.Roots.ToList()) {
            Show(root, 0);
        }
        _output.WriteLine($"music {MasterAudio.playlistName}  volume {MasterAudio.playlistVolume:0.00}  {(MasterAudio.muted ? "muted" : "sound on")}");
    }

    void Show(Transform item, int depth) {
        // An inactive object hides its whole subtree, which is how the inactive Prefabs holder
        // stays out of the listing.
        if (!item.gameObject.activeSelf) {
            return;
        }
        Vector3 at = item.position;
        var line = new StringBuilder($"{new string(' ', depth * 2)}{item.gameObject.name} ({at.x:0.00}, {at.y:0.00})");
        // The scale is printed only when it is not 1, and it is the accumulated lossy scale, so a
        // child of a scaled parent shows it too.
        if (item.lossyScale.x != 1f) {
            line.Append($" scale {item.lossyScale.x:0.00}");
        }
        // Only RectTransforms with a positive width print a size.
        if (item is RectTransform rect && rect.rect.width > 0f) {
            line.Append($" size {rect.rect.width:0.##}x{rect.rect.height:0.##}");
        }
        foreach (Component part in item.gameObject.GetComponents<Component>()) {
            switch (part) {
                case Text text:
                    // Newlines are escaped so that each object stays on one output line.
                    line.Append($" text \"{text.text.Replace("\n", "\\n")}\" rgb {text.color.r:0.#}/{text.color.g:0.#}/{text.color.b:0.#} alpha {text.color.a:0.00}");
                    break;
                case Image image:
                    line.Append($" image {image.sprite?.name} alpha {image.color.a:0.00}");
                    break;
                // The when guards leave disabled renderers and stopped particle systems out of the
                // line.
                case SpriteRenderer renderer when renderer.enabled:
                    line.Append($" sprite {renderer.sprite?.name}");
                    break;
                case ParticleSystem particles when particles.isPlaying:
                    line.Append(" particles");
                    break;
            }
        }
        IPointerClickHandler[] handlers = item.gameObject.GetComponents<IPointerClickHandler>();
        if (handlers.Length > 0) {
            _clickable.Add(handlers);
            // The number is the list's count after the add, so the first clickable object is 1.
            line.Append($" [click {_clickable.Count}]");
        }
        _output.WriteLine(line);
        // Children are printed after their parent, indented two more spaces per level.
        for (int i = 0; i < item.childCount; i++) {
            Show(item.GetChild(i), depth + 1);
        }
    }
}
