/*
 * Plays the Unity player's part: loads the front end, runs frames of frameTime seconds and turns
 * input lines into devices, clicks and waits, one action a line:
 *   key P | hold W 0.5 | click <button object> | mouse <x> <y> | mouse <object> [left|right|middle]
 *   [double] | drag <x> <y> left|right|middle [seconds] | scroll <amount> | over <UI object>|none
 *   | put <object> <x> <y> <z> | wait <seconds> | show <object> | seed <n> (makes the run repeatable)
 * "mouse <object>" aims the pointer at the object through the main camera, following it as it moves;
 * "drag" holds the button while the pointer moves from where it is to x y (over one frame or the
 * seconds). A click reaches only a button that a player could click, and an exception that a
 * handler throws is logged, as Unity's event system does.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

public class Player
{
    public float frameTime = 0.05f;
    readonly TextWriter output;
    static readonly string[] buttons = { "left", "right", "middle" };

    /// <summary>
    /// Starts the game afresh: an empty world, the scenes registered, the front end loaded.
    /// </summary>
    public Player(TextWriter output)
    {
        this.output = output;
        Engine.Reset();
        GameScenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Frame();
    }

    public void Frame()
    {
        Engine.Frame(frameTime);
    }

    public void Wait(float seconds)
    {
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / frameTime)); i++)
        {
            Frame();
        }
    }

    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            Do(line);
        }
    }

    public void Do(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return;
        }
        string rest = string.Join(" ", w.Skip(1));
        switch (w[0])
        {
            case "key":
                Devices.Press(w[1]);
                Frame();
                Devices.Release(w[1]);
                Frame();
                break;
            case "hold":
                Devices.Press(w[1]);
                Wait(Num(w[2]));
                Devices.Release(w[1]);
                Frame();
                break;
            case "click":
                Click(rest);
                break;
            case "mouse":
                Mouse(w.Skip(1).ToArray());
                break;
            case "drag":
                Drag(Num(w[1]), Num(w[2]), Array.IndexOf(buttons, w[3]), w.Length > 4 ? Num(w[4]) : frameTime);
                break;
            case "scroll":
                Devices.Scroll(Num(w[1]));
                Frame();
                break;
            case "over":
                EventSystem.current.SetPointerOver(rest == "none" ? null : Find(rest));
                Frame();
                break;
            case "put":
                Find(string.Join(" ", w.Skip(1).Take(w.Length - 4))).transform.position =
                    new Vector3(Num(w[w.Length - 3]), Num(w[w.Length - 2]), Num(w[w.Length - 1]));
                Frame();
                break;
            case "seed":
                UnityEngine.Random.InitState((int)Num(w[1]));
                break;
            case "wait":
                Wait(Num(w[1]));
                break;
            case "show":
                Show(rest);
                break;
            default:
                output.WriteLine("unknown action: " + line);
                break;
        }
    }

    void Click(string name)
    {
        GameObject go = GameObject.Find(name);
        Button button = go ? go.GetComponent<Button>() : null;
        if (button && button.enabled && button.interactable && Interactable(go.transform))
        {
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            output.WriteLine("no active button " + name);
        }
        Frame();
    }

    /// <summary>
    /// Whether no canvas group above the object (such as a closed menu's) stops its input.
    /// </summary>
    static bool Interactable(Transform t)
    {
        for (; t; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group && !group.interactable)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Holds the mouse button while the pointer moves in even steps from where it is to x y, one
    /// step a frame, then lets go.
    /// </summary>
    void Drag(float x, float y, int b, float seconds)
    {
        Vector3 from = Input.mousePosition;
        int steps = Math.Max(1, (int)Math.Round(seconds / frameTime));
        Devices.PressMouse(b);
        Frame();
        for (int i = 1; i <= steps; i++)
        {
            Devices.MoveMouse(from.x + (x - from.x) * i / steps, from.y + (y - from.y) * i / steps);
            Frame();
        }
        Devices.ReleaseMouse(b);
        Frame();
    }

    /// <summary>
    /// Moves the pointer, lets the game see it, then presses and releases the button once or twice
    /// and waits long enough that the next click counts as a new one.
    /// </summary>
    void Mouse(string[] w)
    {
        int n = w.TakeWhile(t => !buttons.Contains(t) && t != "double").Count();
        float x = 0f, y = 0f;
        bool atPoint = n == 2 && float.TryParse(w[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        GameObject go = atPoint ? null : Find(string.Join(" ", w.Take(n)));
        Action aim = () =>
        {
            if (atPoint)
            {
                Devices.MoveMouse(x, y);
                return;
            }
            Collider c = go.GetComponent<Collider>();
            Vector3 p = ScreenPoint(c ? c.bounds.center : go.transform.position);
            Devices.MoveMouse(p.x, p.y);
        };
        aim();
        Frame();
        int b = Array.IndexOf(buttons, w.Skip(n).FirstOrDefault());
        if (b < 0)
        {
            return;
        }
        for (int i = w.Contains("double") ? 2 : 1; i > 0; i--)
        {
            aim();
            Devices.PressMouse(b);
            Frame();
            Devices.ReleaseMouse(b);
            Frame();
        }
        Wait(0.35f);
    }

    static Vector3 ScreenPoint(Vector3 world)
    {
        Camera cam = Camera.main;
        Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
        float h = (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector3((local.x / local.z / (h * cam.aspect) + 1f) * 0.5f * Screen.width,
            (local.y / local.z / h + 1f) * 0.5f * Screen.height, 0f);
    }

    /// <summary>
    /// Prints the object's active state and position, and the texts of the active labels under it.
    /// </summary>
    void Show(string name)
    {
        GameObject go = Find(name);
        if (!go)
        {
            output.WriteLine(name + ": not found");
            return;
        }
        output.WriteLine(name + ": " + (go.activeInHierarchy ? "active" : "inactive") + " at " + go.transform.position);
        Labels(go.transform);
    }

    void Labels(Transform t)
    {
        TMP_Text label = t.GetComponent<TMP_Text>();
        if (label && t.gameObject.activeInHierarchy)
        {
            output.WriteLine("  " + label.name + ": " + label.text);
        }
        foreach (Transform child in t)
        {
            Labels(child);
        }
    }

    /// <summary>
    /// The object of that name, active or not.
    /// </summary>
    public static GameObject Find(string name)
    {
        return Scenes.AllObjects().FirstOrDefault(go => go.name == name);
    }

    static float Num(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }
}
