// What the example host's screen shows: texts, images, sprites, sliders, locked buttons, objects shown or hidden,
// the camera and the sounds started, by object name; printed whole (look) or as what changed since the last print.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Names are rebuilt from Host.Objects on every Find and Snapshot, so a lookup sees the objects as
/// they are now.
/// </summary>
public static class Screen
{
    /// <summary>
    /// The snapshot printed last, keyed "name|kind" (state, text, image…); Changes compares the new
    /// snapshot against it so only differences print.
    /// </summary>
    static Dictionary<string, string> _last = new Dictionary<string, string>();
    /// <summary>
    /// Scene name as of the last print; when Host.Scene differs, the next Changes prints a heading
    /// and the whole screen.
    /// </summary>
    static string _scene;

    /// <summary>
    /// Stays true from a scene load until the next Changes call catches _scene up.
    /// </summary>
    public static bool SceneChanged => Host.Scene != _scene;
    static readonly List<string> _sounds = new List<string>();

    /// <summary>
    /// A null clip is listed as "none"; sounds collect here until the next Changes prints and
    /// clears them.
    /// </summary>
    public static void Sound(AudioClip clip) => _sounds.Add(clip != null ? clip.name : "none");

    /// <summary>
    /// Takes the display names built by Names, such as "Slot[1]" or "Panel/Slot[0]", not the raw
    /// object name.
    /// </summary>
    public static GameObject Find(string name) => Names().TryGetValue(name, out var go) ? go : null;

    public static string Changes(bool look)
    {
        var now = Snapshot();
        var text = new StringBuilder();
        if (Host.Scene != _scene)
        {
            _scene = Host.Scene;
            text.AppendLine($"== {_scene} ==");
            look = true;
        }
        foreach (var (key, value) in now)
        {
            string name = key.Substring(0, key.IndexOf('|'));
            bool state = key.EndsWith("|state");
            bool invisible = value.EndsWith("hidden") || value == "\"\"";
            // A full print skips shown/hidden lines and empty or hidden values. Otherwise, an
            // entry equal to its last value is skipped, and so is a new entry that is a state line
            // or empty or hidden. A text that goes from "3" to "" still prints, because it
            // changed. An entry that has vanished prints nothing.
            if (look ? state || invisible : _last.TryGetValue(key, out var old) ? old == value : state || invisible)
                continue;
            text.AppendLine(state ? $"{name} {value}" : $"{name}: {value}");
        }
        foreach (var sound in _sounds) text.AppendLine($"♪ {sound}");
        _sounds.Clear();
        _last = now;
        return text.ToString();
    }

    static Dictionary<string, string> Snapshot()
    {
        var shown = new Dictionary<string, string>();
        foreach (var (name, go) in Names())
        {
            // The state line is kept for every object, inactive ones too, so hiding and showing
            // again both print. Every other kind is read only for objects active in the hierarchy.
            shown[name + "|state"] = go.activeSelf ? "shown" : "hidden";
            if (!go.activeInHierarchy) continue;
            if (go.GetComponent<Camera>() != null)
                shown["camera|position"] = ((Vector2)go.transform.position).ToString();
            if (go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t)
                shown[name + "|text"] = !t.enabled ? "text hidden" : $"\"{t.text}\"" + (t.color.Equals(Color.white) ? "" : $" ({t.color})");
            if (go.GetComponent<TMP_InputField>() is TMP_InputField field)
                shown[name + "|input"] = $"[{field.text}]";
            if (go.GetComponent<Image>() is Image image)
                shown[name + "|image"] = image.enabled ? $"image {image.sprite?.name ?? "none"}" : "image hidden";
            if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sprite)
                shown[name + "|sprite"] = sprite.enabled ? $"sprite {sprite.sprite?.name ?? "none"}" + (sprite.flipX ? " flipped" : "") : "sprite hidden";
            if (go.GetComponent<Slider>() is Slider slider)
                shown[name + "|slider"] = slider.value.ToString("F2", CultureInfo.InvariantCulture);
            if (go.GetComponent<Button>() is Button button)
                shown[name + "|button"] = button.interactable ? "button" : "button locked";
        }
        return shown;
    }

    // A name shared by siblings gets their index; one still shared gets its parent's name in front
    static Dictionary<string, GameObject> Names()
    {
        // Two siblings named "Slot" become "Slot[0]" and "Slot[1]". If another parent also has a
        // "Slot[0]", both get their parent's name in front, as "Left/Slot[0]".
        var objects = Host.Objects.ToList();
        var own = objects.ToDictionary(go => go, go => go.name);
        foreach (var parent in objects)
            foreach (var same in Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).gameObject)
                .GroupBy(child => child.name).Where(g => g.Count() > 1))
                foreach (var (child, i) in same.Select((child, i) => (child, i)))
                    own[child] = $"{child.name}[{i}]";
        // Counts each name across all objects, not just among siblings, to find the ones still
        // shared.
        var counts = objects.Select(go => own[go]).GroupBy(n => n).ToDictionary(g => g.Key, g => g.Count());
        var names = new Dictionary<string, GameObject>();
        foreach (var go in objects)
        {
            // The prefix is added only when the parent is itself among Host.Objects; otherwise the
            // shared name stays bare.
            string name = counts[own[go]] > 1 && go.transform.parent != null && own.ContainsKey(go.transform.parent.gameObject)
                ? own[go.transform.parent.gameObject] + "/" + own[go] : own[go];
            // If a name still collides, TryAdd keeps the first object listed and later ones cannot
            // be found by that name.
            names.TryAdd(name, go);
        }
        return names;
    }
}
