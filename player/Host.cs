/*
 * Drives the game without a device. Start registers the coded scenes, clears the quit flag, loads
 * a scene and takes one Engine.Step. Execute then turns each text command into input state, a
 * reflected method call or a wait, and steps the engine after most inputs. Click finds a component
 * by type name among all objects under Engine.roots, active ones first, and invokes a public
 * method with arguments parsed from the rest of the line. Show writes a text picture of the
 * screen: a play-state line and moving objects in the Game scene, then the canvas tree.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for a player: runs the frames and feeds what a phone would, one typed
/// command at a time (see README).
/// </summary>
public static class Host
{
    public static void Start(string _scene)
    {
        Scenes.Register();
        // Cleared before loading, so a quit requested by an earlier run does not make the first
        // Execute return false.
        Application.isQuitRequested = false;
        SceneManager.LoadScene(_scene);
        // One step after loading, so the scene has had a step before any command runs.
        Engine.Step();
    }

    // Runs one command; false once the game should end.
    public static bool Execute(string _line, TextWriter _output)
    {
        // Splits on spaces with empty entries dropped, so " click  A.B " gives the same words as
        // "click A.B"; a blank line or a first word starting with # is skipped and keeps the game
        // running.
        string[] words = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        string[] args = words.Skip(1).ToArray();
        switch (words[0])
        {
            case "click":
                // The first argument is the target and the rest are method arguments; a missing
                // target throws IndexOutOfRangeException, which Program prints as a "?" line.
                Click(args[0], args.Skip(1).ToArray());
                Engine.Step();
                break;
            case "drag":
                // One finger carries the drag as its scaled delta, so "drag 1.5" gives (1.5, 0);
                // the finger is removed right after the step, so a drag lasts exactly one step.
                Lean.Touch.LeanTouch.fingers.Add(new Lean.Touch.LeanFinger { ScaledDelta = new Vector2(Number(args[0]), args.Length > 1 ? Number(args[1]) : 0) });
                Engine.Step();
                Lean.Touch.LeanTouch.fingers.Clear();
                break;
            case "key":
                // The name must match a KeyCode member, or Enum.Parse throws ArgumentException.
                Input.keysDown.Add(Enum.Parse<KeyCode>(args[0]));
                Engine.Step();
                break;
            case "button":
                Input.buttonsDown.Add(args[0]);
                Engine.Step();
                break;
            case "axis":
                // Only stores the value and takes no step, so it acts in the steps of later
                // commands.
                Input.axes[args[0]] = Number(args[1]);
                break;
            case "wait":
                // Passes the parsed number to Engine.Run instead of taking a single step.
                Engine.Run(Number(args[0]));
                break;
            case "show":
                _output.Write(Show());
                break;
            case "quit":
                return false;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }
        // After the command, a quit request from game code makes this false, so Program stops
        // reading.
        return !Application.isQuitRequested;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on every machine; a bad number throws
    /// FormatException.
    /// </summary>
    static float Number(string _text) => float.Parse(_text, CultureInfo.InvariantCulture);

    // "Component.Method" or "object name/Component.Method", as a button wired in the scene calls it.
    static void Click(string _target, string[] _args)
    {
        // Everything before the last '/' names the object, and the rest splits on '.' into type
        // and method, so "Panel/MenuManager.Open" gives objectName "Panel" and call {MenuManager,
        // Open}.
        string objectName = _target.Contains('/') ? _target.Substring(0, _target.LastIndexOf('/')) : null;
        string[] call = _target.Substring(_target.LastIndexOf('/') + 1).Split('.');
        // Filters by object name when one is given, then puts active objects first, so an active
        // match wins over an inactive one; a type name not found in GameManager's assembly falls
        // back to asking for Component, and the name check keeps only a component whose simple
        // type name equals call[0].
        Component component = Objects()
            .Where(g => objectName == null || g.name == objectName)
            .OrderBy(g => !g.activeInHierarchy)
            .Select(g => g.GetComponent(typeof(GameManager).Assembly.GetType(call[0]) ?? typeof(Component)))
            .FirstOrDefault(c => c != null && c.GetType().Name == call[0]);
        if (component == null)
        {
            throw new ArgumentException("no " + _target + " in the scene");
        }
        // Takes the first public method with that name that has at least as many parameters as
        // arguments given.
        MethodInfo method = component.GetType().GetMethods().First(m => m.Name == call[1] && m.GetParameters().Length >= _args.Length);
        // Given arguments are converted in order; parameters past them take their declared default
        // values.
        object[] values = method.GetParameters().Select((p, i) => i >= _args.Length ? p.DefaultValue : Convert(_args[i], p.ParameterType)).ToArray();
        // An exception inside the method arrives wrapped in TargetInvocationException, and Program
        // prints its inner message.
        method.Invoke(component, values);
    }

    static object Convert(string _text, Type _type)
    {
        if (_type == typeof(Vector2))
        {
            string[] xy = _text.Split(',');
            // A Vector2 is written "x,y" with no space, since the line was split on spaces; "1,-2"
            // gives (1, -2).
            return new Vector2(Number(xy[0]), Number(xy[1]));
        }
        // Other types go through float first, so "3" becomes 3 for an int parameter and
        // Convert.ChangeType rounds "2.7" to 3.
        return _type == typeof(string) ? _text : System.Convert.ChangeType(Number(_text), _type, CultureInfo.InvariantCulture);
    }

    public static GameObject[] Objects()
    {
        // Depth-first, each root before its children, inactive objects included.
        return Engine.roots.ToList().SelectMany(Tree).ToArray();
    }

    static GameObject[] Tree(GameObject _go)
    {
        // Recurses through the Transform's children, keeping each object before its subtree.
        return new[] { _go }.Concat(_go.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject))).ToArray();
    }

    // What the screen would show: the play state, and every active object on the canvas that
    // shows a text, a button or a fill.
    public static string Show()
    {
        var text = new StringBuilder();
        GameManager game = GameManager.instance;
        // The play-state line needs the Game scene and a GameManager instance; any other scene
        // prints its name, plus the game-over flag for MainGame.
        if (SceneManager.activeScene == "Game" && game)
        {
            // Counts only direct children of the level container that are active, carry a Brick,
            // are not destroyed and are breakable, so unbreakable bricks never count toward bricks
            // left.
            int bricks = game.currentLevelBrickContainer ? game.currentLevelBrickContainer.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.GetComponent<Brick>() && !t.GetComponent<Brick>().isDestroyed && t.GetComponent<Brick>().isBreakable) : 0;
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: coins {1}, lives {2}, bricks left {3}, balls {4}{5}", game.playState, game.coins, game.lifes, bricks, game.activeBalls.Count,
                game.paddleGO ? string.Format(CultureInfo.InvariantCulture, ", paddle x {0:0.00}", game.paddleGO.transform.position.x) : ""));
            // What moves in play: balls, falling elements, butterflies, dragons and boss elements.
            foreach (GameObject go in Objects().Where(g => g.activeInHierarchy))
            {
                // The first matching kind wins, and ball membership is checked before any
                // component; objects matching no kind are skipped.
                string what = game.activeBalls.Contains(go) ? "ball" : go.GetComponent<FallingElement>() ? "falling " + go.GetComponent<FallingElement>().fallingElementType
                    : go.GetComponent<Butterfly>() ? "butterfly" : go.GetComponent<Dragon>() ? "dragon" : go.GetComponent<BossElement>() ? "boss element" : null;
                if (what != null)
                {
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} at {1:0.00},{2:0.00}", what, go.transform.position.x, go.transform.position.y));
                }
            }
        }
        else
        {
            text.AppendLine("scene " + SceneManager.activeScene + (SceneManager.activeScene == "MainGame" ? ", game over: " + GameManager_script.gameOver : ""));
        }
        // The canvas tree is written in every scene, from the first root holding a Canvas.
        GameObject canvas = Engine.roots.FirstOrDefault(g => g.GetComponent<Canvas>());
        if (canvas)
        {
            Show(canvas, 0, text);
        }
        return text.ToString();
    }

    static void Show(GameObject _go, int _depth, StringBuilder _text)
    {
        // Two spaces per depth level; the canvas root is at depth 0.
        string indent = new string(' ', _depth * 2);
        LevelButton levelButton = _go.GetComponent<LevelButton>();
        if (levelButton)
        {
            Func<GameObject, bool> on = g => g.activeSelf;
            // Stars count only while starsGO is active, then one per active star object, giving 0
            // to 3.
            _text.AppendLine(indent + "level " + levelButton.level + (on(levelButton.lockGO) ? " locked" : " open") + " stars " + new[] { levelButton.stars1GO, levelButton.stars2GO, levelButton.stars3GO }.Count(s => on(s) && on(levelButton.starsGO))
                + (on(levelButton.pinGO) ? " pin" : "") + (on(levelButton.timedLevelImageGo) ? " timed" : "") + (on(levelButton.colorizedLevelImageGo) ? " colour" : "") + (on(levelButton.bossBackgroundGO) ? " boss" : ""));
            // A level button is one line; its children are not listed.
            return;
        }
        // Children render into their own builder first and are appended after this object's line,
        // so a parent prints above its children; inactive children and their subtrees are left
        // out.
        var children = new StringBuilder();
        foreach (Transform child in _go.transform)
        {
            if (child.gameObject.activeSelf)
            {
                Show(child.gameObject, _depth + 1, children);
            }
        }
        // When an object has several of these, Text wins over Button and Button over Image.
        if (_go.GetComponent<Text>())
        {
            _text.AppendLine(indent + _go.name + ": " + _go.GetComponent<Text>().text);
        }
        else if (_go.GetComponent<Button>())
        {
            _text.AppendLine(indent + "[" + _go.name + (_go.GetComponent<Button>().interactable ? "]" : " (disabled)]"));
        }
        else if (_go.GetComponent<Image>() && _go.GetComponent<Image>().fillAmount < 1)
        {
            // An Image shows its fill only below 1, as with the preloading bar that Scenes sets to
            // 0; a full Image prints as a plain name.
            _text.AppendLine(indent + _go.name + ": fill " + _go.GetComponent<Image>().fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
        }
        else
        {
            _text.AppendLine(indent + _go.name);
        }
        _text.Append(children);
    }
}
