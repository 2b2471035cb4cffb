// The start: plays the engine's part and no more. It points the engine stand-in at the Resources
// folder and a save folder, loads the first scene (Splash, or the one given by --scene) and runs
// frames, reading the player's typed commands from standard input (--replay-server PORT also
// serves the replay server stand-in on 127.0.0.1:PORT):
//   wait S        run S seconds of frames
//   tap X Y       a tap at pixel (X, Y), from the bottom left of the screen
//   key NAME      a key press (Escape, Return, RightArrow, A ...)
//   hold NAME     a key held down until release NAME
//   swipe X1 Y1 X2 Y2  a finger drag from (X1, Y1) to (X2, Y2)
//   button NAME   a tap on the UI button on the object of that name (A/B/NAME: the end of its path)
//   scroll NAME I a finger drag on the scroll list of that name, bringing item I to its middle
//   gui LABEL     a press of the on-screen GUI button with that label
//   type TEXT     text typed into the on-screen text field (the one last tapped)
//   network on|off the device's network reachable or not
//   show          the active objects, the pages and the texts they show, where the bodies are,
//                 the hinges' angles, the sounds playing
//   quit          the end of the game
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        string saves = Path.Combine(Environment.CurrentDirectory, "saves");
        string scene = "Splash";
        Servers.ReplayServer replayServer = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--resources") resources = args[i + 1];
            if (args[i] == "--saves") saves = args[i + 1];
            if (args[i] == "--scene") scene = args[i + 1];
            if (args[i] == "--replay-server") replayServer = new Servers.ReplayServer(Path.Combine(Environment.CurrentDirectory, "replay-server"), int.Parse(args[i + 1]));
        }
        Engine.Init(resources, saves, typeof(SplashScreen).Assembly);
        Engine.FrameEnded += PrintDrawnChanges;
        Engine.Start(scene);
        Engine.Frame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                if (!Run(command, rest))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
        Engine.Quit();
        if (replayServer != null)
        {
            replayServer.Dispose();
        }
        return 0;
    }

    static bool Run(string command, string rest)
    {
        switch (command)
        {
            case "wait":
                Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "tap":
                string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Input.QueueTap(float.Parse(xy[0]), float.Parse(xy[1]));
                Engine.RunFrames(2);
                break;
            case "key":
                Input.QueueKey(KeyCodes.Parse(rest));
                Engine.RunFrames(2);
                break;
            case "hold":
            case "release":
                Input.HoldKey(KeyCodes.Parse(rest), command == "hold");
                Engine.RunFrames(1);
                break;
            case "swipe":
                string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Input.QueueDrag(new Vector2(float.Parse(p[0]), float.Parse(p[1])), new Vector2(float.Parse(p[2]), float.Parse(p[3])), 5);
                Engine.RunFrames(7);
                break;
            case "button":
                if (!Engine.PressButton(rest))
                {
                    Console.WriteLine("! no button " + rest);
                }
                Engine.RunFrames(2);
                break;
            case "scroll":
                string[] list = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (!UIScrollList.Drag(list[0], int.Parse(list[1])))
                {
                    Console.WriteLine("! no scroll list " + list[0] + " taking input");
                }
                Engine.Run(0.5f);
                break;
            case "gui":
                GUI.Press(rest);
                Engine.RunFrames(1);
                break;
            case "type":
                GUI.Type(rest);
                Engine.RunFrames(1);
                break;
            case "network":
                Application.internetReachability = rest == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "show":
                Show();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("! unknown command " + command);
                break;
        }
        return true;
    }

    static string s_lastDrawn = string.Empty;

    /// Prints what the game draws on screen with GUI whenever it changes.
    static void PrintDrawnChanges()
    {
        StringBuilder drawn = new StringBuilder();
        foreach (GUIDrawn d in GUI.Drawn)
        {
            drawn.AppendLine("[gui] " + d);
        }
        if (drawn.ToString() != s_lastDrawn)
        {
            s_lastDrawn = drawn.ToString();
            Console.Write(s_lastDrawn);
        }
    }

    static void Show()
    {
        Camera main = Camera.main;
        Console.WriteLine("scene " + Application.loadedLevelName + ", time " + Time.time.ToString("0.00") + (main == null ? string.Empty : ", camera at " + main.transform.position));
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
        {
            GameObject go = (GameObject)o;
            if (go.transform.parent == null)
            {
                ShowObject(go.transform, 1);
            }
        }
        foreach (GUIDrawn drawn in GUI.Drawn)
        {
            Console.WriteLine("  gui " + drawn);
        }
    }

    static void ShowObject(Transform t, int depth)
    {
        if (!t.gameObject.active)
        {
            return;
        }
        StringBuilder line = new StringBuilder(new string(' ', depth * 2) + t.name);
        List<string> parts = new List<string>();
        foreach (Component c in t.GetComponents(typeof(Component)))
        {
            if (c is Transform)
            {
                continue;
            }
            parts.Add(c.GetType().Name);
            PropertyInfo text = c.GetType().GetProperty("Text") ?? c.GetType().GetProperty("text");
            if (text != null && text.PropertyType == typeof(string))
            {
                parts.Add("\"" + text.GetValue(c) + "\"");
            }
            if (c is HingeJoint)
            {
                parts.Add("angle " + ((HingeJoint)c).angle.ToString("0"));
            }
            AudioSource source = c as AudioSource;
            if (source != null && source.isPlaying)
            {
                parts.Add("playing \"" + source.clip.name + "\"");
            }
            Animation animation = c as Animation;
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    if (state.enabled && state.weight > 0f)
                    {
                        parts.Add("\"" + state.name + "\"");
                    }
                }
            }
        }
        if (parts.Count > 0)
        {
            line.Append(" [" + string.Join(" ", parts) + "]");
        }
        if (t.GetComponent<Rigidbody>() != null)
        {
            line.Append(" at " + t.position);
        }
        Console.WriteLine(line);
        foreach (Transform child in t)
        {
            ShowObject(child, depth + 1);
        }
    }
}
