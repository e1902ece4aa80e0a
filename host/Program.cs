// Host: starts the game at its first scene as the built game would, runs Unity's frame loop and
// feeds it typed input, one command a line:
//   tap NAME[@TEXT] | press NAME[@TEXT] | release NAME[@TEXT] | tile N | drag DX DY [NAME] | key KEY | type TEXT | gui LABEL | wait SECONDS | frames N | show | quit
// Options: --scene NAME, --prefs DIR, --language English|French|German|Spanish, --frame-ms N and
// the servers' addresses (--stats-url, --master-server, --news-url, --promo-url).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Program
{
    private static int frameMs = 2;

    public static int Main(string[] args)
    {
        string scene = "Logo";
        PlayerPrefs.Folder = "prefs";
        UseLocalServers(8700);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--scene": scene = value; break;
                case "--prefs": PlayerPrefs.Folder = value; break;
                case "--language": Application.systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), value); break;
                case "--frame-ms": frameMs = int.Parse(value); break;
                default:
                    if (!SetAddress(args[i], value))
                    {
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                    }
                    break;
            }
        }
        Scenes.Register();
        Engine.SceneLoaded += name => Console.WriteLine("[scene] " + name);
        Engine.LoadScene(scene, false);
        Frames(1);
        string line;
        while (!Application.quitRequested && (line = NextLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            if (!Run(line))
                return 0;
        }
        Engine.Quit();
        return 0;
    }

    private static System.Collections.Concurrent.BlockingCollection<string> typed;

    /// <summary>The next command. Typed at a terminal, the game runs on in real time while it
    /// waits for one, as a player's game does; piped input runs frames only when told.</summary>
    private static string NextLine()
    {
        if (Console.IsInputRedirected)
            return Console.ReadLine();
        if (typed == null)
        {
            typed = new System.Collections.Concurrent.BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null)
                    typed.Add(l);
                typed.CompleteAdding();
            }) { IsBackground = true }.Start();
        }
        string next;
        while (!typed.TryTake(out next, (int)(Time.FrameStep * 1000)))
        {
            if (typed.IsCompleted || Application.quitRequested)
                return null;
            Engine.Frame();
        }
        return next;
    }

    /// <summary>No run reaches the game's fixed addresses: the servers' stand-in on this machine
    /// is the default.</summary>
    public static void UseLocalServers(int port)
    {
        string local = "http://127.0.0.1:" + port;
        SetAddress("--stats-url", local + "/commands.php");
        SetAddress("--master-server", "127.0.0.1");
        SetAddress("--news-url", local + "/news");
        SetAddress("--promo-url", local + "/promo");
    }

    /// <summary>Sets the game's address settings from the host's options.</summary>
    private static bool SetAddress(string option, string value)
    {
        switch (option)
        {
            case "--stats-url": ServerCommunication.URL = value; return true;
            case "--master-server": PlayerCommon.MasterServerAddress = value; return true;
            case "--news-url": NewsService.BaseUrl = value.TrimEnd('/') + "/get_news/{0}{1}/{2}/{3}"; return true;
            case "--promo-url":
                Crosspromo.crosspromoListURL = value.TrimEnd('/') + "/add_device/xml/";
                Crosspromo.crosspromoURL = value.TrimEnd('/') + "/show/game/{0}/device/{1}/platform/{2}/type/{3}/os/{4}/version/{5}";
                return true;
        }
        return false;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Application.quitRequested; i++)
        {
            Engine.Frame();
            if (frameMs > 0)
                Thread.Sleep(frameMs);
        }
    }

    /// <summary>Runs one command; false ends the run. As in Unity, an exception thrown by a
    /// script's handler is logged and the game goes on.</summary>
    public static bool Run(string line)
    {
        try
        {
            return Command(line);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return true;
        }
    }

    private static bool Command(string line)
    {
        int space = line.IndexOf(' ');
        string cmd = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (cmd)
        {
            case "quit":
                Engine.Quit();
                return false;
            case "wait":
                Frames((int)Math.Ceiling(float.Parse(arg, CultureInfo.InvariantCulture) / Time.FrameStep));
                return true;
            case "frames":
                Frames(int.Parse(arg));
                return true;
            case "show":
                Show();
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                break;
            case "type":
                if (!UIManager.TypeText(arg))
                    Console.WriteLine("(no text field has the focus)");
                break;
            case "gui":
                GUI.Click(arg);
                break;
            case "tap":
            case "press":
            case "release":
                AutoSpriteControlBase control = Control(arg);
                if (control == null)
                {
                    Console.WriteLine("(no active control " + arg + ")");
                    return true;
                }
                if (cmd == "tap")
                    control.Tap();
                else
                    control.Send(cmd == "press" ? POINTER_INFO.INPUT_EVENT.PRESS : POINTER_INFO.INPUT_EVENT.RELEASE);
                break;
            case "tile":
                if (!TapTile(int.Parse(arg)))
                    Console.WriteLine("(no tile " + arg + ")");
                break;
            case "drag":
                Drag(arg);
                break;
            default:
                Console.WriteLine("(unknown command " + cmd + ")");
                return true;
        }
        Frames(3);
        return true;
    }

    /// <summary>The newest active control whose object is named so, or whose path ends so; with
    /// NAME@TEXT, the one beside (under the same parent as) something showing TEXT.</summary>
    private static AutoSpriteControlBase Control(string name)
    {
        string beside = null;
        int at = name.IndexOf('@');
        if (at > 0)
        {
            beside = name.Substring(at + 1);
            name = name.Substring(0, at);
        }
        List<GameObject> all = Engine.Objects();
        GameObject eater = all.LastOrDefault(o => o.name == "btn_InputEater" && Visible(o));
        for (int i = all.Count - 1; i >= 0; i--)
        {
            GameObject go = all[i];
            if ((go.name != name && !Path(go).EndsWith("/" + name)) || !Reachable(go, eater))
                continue;
            if (beside != null && !Shows(go.transform.parent != null ? go.transform.parent : go.transform, beside))
                continue;
            AutoSpriteControlBase c = go.GetComponent<AutoSpriteControlBase>();
            if (c != null)
                return c;
        }
        return null;
    }

    /// <summary>What the player sees: active, not parked far off the screen and not behind its
    /// panel's background (btn_Bgr), where the news lines and article hide.</summary>
    private static bool Visible(GameObject go)
    {
        Vector3 at = go.transform.position;
        if (!go.activeInHierarchy || Mathf.Abs(at.x) >= 5000f || Mathf.Abs(at.y) >= 5000f)
            return false;
        for (Transform t = go.transform; t.parent != null; t = t.parent)
        {
            Transform background = t.parent.Find("btn_Bgr");
            if (background != null && t.localPosition.z > background.localPosition.z)
                return false;
        }
        return true;
    }

    /// <summary>What a tap reaches: a visible control that neither the newest open popup's input
    /// eater nor a shown web view (below its header margin) covers.</summary>
    private static bool Reachable(GameObject go, GameObject eater)
    {
        if (!Visible(go))
            return false;
        if (eater != null)
        {
            Transform t = go.transform;
            while (t != null && t != eater.transform.parent)
                t = t.parent;
            if (t == null)
                return false;
        }
        Camera gui = UIManager.instance != null ? UIManager.instance.GetComponent<Camera>() : null;
        foreach (WebViewObject web in Object.FindObjectsOfType(typeof(WebViewObject)).Cast<WebViewObject>())
            if (web.Visibility && gui != null && gui.WorldToScreenPoint(go.transform.position).y < Screen.height - web.MarginTop)
                return false;
        return true;
    }

    private static bool Shows(Transform root, string text)
    {
        foreach (Component c in root.GetComponentsInChildren<Component>())
            if ((c is SpriteText t && t.Text == text) || (c is AutoSpriteControlBase b && b.Text == text) || (c is TextMesh m && m.text == text))
                return true;
        return false;
    }

    private static bool TapTile(int index)
    {
        foreach (Object o in Object.FindObjectsOfType(typeof(Tile)))
        {
            Tile tile = (Tile)o;
            if (tile.TileIndex != index)
                continue;
            Collider hit = tile.GetComponentInChildren<Collider>();
            if (hit == null)
                hit = tile.gameObject.AddComponent<MeshCollider>();
            Physics.PointerHit = hit;
            UIManager.instance.Tap(hit);
            return true;
        }
        return false;
    }

    public static string Path(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
            path = t.gameObject.name + "/" + path;
        return path;
    }

    /// <summary>Prints the active objects that show something, with their texts and states.</summary>
    private static void Show()
    {
        Console.WriteLine("scene " + Engine.CurrentScene);
        foreach (GameObject go in Engine.Objects())
        {
            if (!Visible(go))
                continue;
            string state = State(go);
            if (state != null)
                Console.WriteLine("  " + Path(go) + ": " + state);
        }
        foreach (string item in GUI.LastFrame)
            Console.WriteLine("  gui " + item);
        ShowGame();
    }

    private static string State(GameObject go)
    {
        StringBuilder sb = new StringBuilder();
        foreach (Component c in go.GetComponents<Component>())
        {
            string s = null;
            if (c is UIRadioBtn radio)
                s = "radio \"" + radio.Text + "\"" + (radio.CurAnimIndex == 0 ? " on" : " off");
            else if (c is UIStateToggleBtn toggle)
                s = "toggle \"" + toggle.Text + "\" state " + toggle.StateNum;
            else if (c is UITextField field)
                s = "field \"" + field.Text + "\"";
            else if (c is AutoSpriteControlBase control)
                s = c.GetType().Name + " \"" + control.Text + "\"" + (control.controlIsEnabled ? "" : " disabled");
            else if (c is SpriteText text && !string.IsNullOrEmpty(text.Text) && (go.transform.parent == null || go.transform.parent.GetComponent<AutoSpriteControlBase>() == null))
                s = "text \"" + text.Text + "\"";
            else if (c is TextMesh mesh && !string.IsNullOrEmpty(mesh.text))
                s = "text \"" + mesh.text + "\"";
            else if (c is WebViewObject web)
                s = "web view " + web.Url + (web.Visibility ? " visible" : " hidden");
            if (s != null)
                sb.Append(sb.Length > 0 ? "; " : "").Append(s);
        }
        return sb.Length > 0 ? Shown(sb.ToString()) : null;
    }

    /// <summary>A text as the player sees it: EZ GUI draws a colour tag such as
    /// RGBA(1.000, 0.000, 0.000, 1.000) as the colour of the text after it, not as text.</summary>
    public static string Shown(string text)
    {
        return System.Text.RegularExpressions.Regex.Replace(text, @"RGBA\([^)]*\)", "");
    }

    /// <summary>The game's state as the map shows it, when a game runs.</summary>
    static partial void ShowGame();
}
