// The example host: does Unity's part for this game. It registers the Lobby and GameScene, loads Lobby,
// runs frames of simulated time, takes one command a line from standard input and prints what changed on screen.
//   key K | hold K S | wait S | click NAME | slide NAME V | type NAME TEXT | look
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Console.Write(Boot());
        string line;
        while (!Host.HasQuit && (line = Console.ReadLine()) != null)
        {
            try { Console.Write(Execute(line)); }
            catch (FormatException) { Console.Write($"? not a number: {line}\n"); }
        }
        if (!Host.HasQuit) Host.Quit();
    }

    static bool _registered;

    // From the start: loads Lobby, runs its first frame and returns the whole screen
    public static string Boot()
    {
        if (!_registered)
        {
            _registered = true;
            Scenes.Register();
            Host.SoundStarted += (source, clip) => Screen.Sound(clip);
        }
        Host.Start("Lobby");
        Host.Step();
        return Screen.Changes(look: true);
    }

    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string Arg(int i) => words.Length > i ? words[i] : "";
        float Seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        string note = "";
        switch (words[0])
        {
            case "key":
                Keyboard.current.Press(Arg(1));
                Keyboard.current.Release(Arg(1));
                Host.Step();
                break;
            case "hold":
                float held = Seconds(Arg(2));
                Keyboard.current.Press(Arg(1));
                Host.Run(held);
                Keyboard.current.Release(Arg(1));
                Host.Step();
                break;
            case "wait":
                Host.Run(Seconds(Arg(1)));
                break;
            case "click":
                note = Use<Button>(Arg(1), b => b.interactable, b => b.onClick.Invoke());
                break;
            case "slide":
                note = Use<Slider>(Arg(1), s => true, s => s.value = Seconds(Arg(2)));
                break;
            case "type":
                note = Use<TMP_InputField>(Arg(1), f => true, f => f.text = Arg(2));
                break;
            case "look":
                Host.Step();
                return Screen.Changes(look: true);
            default:
                return $"? unknown command: {line}\n";
        }
        // A new scene gets one more frame: the screen after its Start
        if (Screen.SceneChanged && !Host.HasQuit) Host.Step();
        return note + Screen.Changes(look: false) + (Host.HasQuit ? "(quit)\n" : "");
    }

    // Only what is shown can be clicked or changed
    static string Use<T>(string name, Func<T, bool> usable, Action<T> use) where T : Behaviour
    {
        var target = Screen.Find(name)?.GetComponent<T>();
        string note = target == null ? $"? no {typeof(T).Name} named {name}\n"
            : !target.isActiveAndEnabled || !usable(target) ? $"? {name} can't be used now\n" : "";
        if (note == "") use(target);
        Host.Step();
        return note;
    }
}
