/*
 * Runs the game as text. The constructor loads the main menu into the shared SceneTree. Run turns
 * each typed command into a button signal, an input event, an action change, a mouse move or a run
 * of frames, then steps one frame. Screen renders the visible labels and buttons on one line and,
 * once a player exists, positions and states on a second line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Godot;

/// <summary>
/// The engine's part: the tree started on the main menu, the typed commands, and what the screen
/// shows after each.
/// </summary>
public class Session
{
    public readonly SceneTree Tree = new SceneTree();

    public Session()
    {
        // Reading the field runs Scenes' static initializers, which register the menu scene under
        // its path before ChangeSceneToFile looks it up.
        _ = Scenes.MainMenuScene;
        Tree.ChangeSceneToFile("res://MainMenu.tscn");
        Tree.Step();
    }

    /// <summary>
    /// Carries out one command, runs one frame (a wait, its frames), and gives the screen then.
    /// </summary>
    public string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            // A hidden button, or one that cannot process, counts as unknown: the command falls to
            // the default and no frame runs.
            case "button" when words.Length == 2 && Button(words[1]) != null:
                Button(words[1]).EmitSignal(BaseButton.SignalName.Pressed);
                break;
            case "key" when words.Length == 2 && words[1] == "escape":
                Input.ParseInputEvent(new InputEventKey { Keycode = Key.Escape, Pressed = true });
                break;
            case "press" when words.Length == 2:
                Input.ActionPress(words[1]);
                break;
            case "release" when words.Length == 2:
                Input.ActionRelease(words[1]);
                break;
            case "mouse" when words.Length == 3:
                Input.WarpMouse(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "click":
                Input.ParseInputEvent(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true });
                break;
            case "wait" when words.Length == 2:
                // Counting the final Step, wait s runs round(s × 60) frames, but at least one. For
                // example, wait 0.5 loops 29 times and then steps once, making 30 frames; wait 0
                // runs one.
                for (int frame = 1; frame < Math.Round(Number(words[1]) * 60) && !Tree.HasQuit; frame++)
                {
                    Tree.Step();
                }
                break;
            default:
                return $"can't do \"{command}\" (see the README's commands)";
        }
        Tree.Step();
        return Screen();
    }

    public string Screen()
    {
        // Controls come in depth-first tree order. A label gives its text, a button gives its name
        // in brackets, and empty texts are dropped.
        IEnumerable<string> shown = Nodes().OfType<Control>().Where(control => control.IsVisibleInTree())
            .Select(control => control is Label label ? label.Text : control is Button ? $"[{control.Name}]" : "")
            .Where(text => text != "");
        string screen = $"{string.Join(" ", shown)} | window {DisplayServer.WindowGetMode()}{(Tree.Paused ? " | paused" : "")}";
        Player player = Nodes().OfType<Player>().FirstOrDefault();
        if (player == null)
        {
            return screen;
        }
        // Get throws if no node has the name, so this line needs the level's StonePreview and
        // HiddenIcon.
        var preview = Get<Node3D>("StonePreview");
        var things = new List<string>
        {
            $"player {Place(player)} stamina {player.Stamina:0.00} stones {player.StoneCount} hidden {Get<Node3D>("HiddenIcon").Visible}",
            $"preview {(preview.Visible ? Place(preview) : "off")}",
        };
        things.AddRange(Nodes().OfType<Enemy>().Select(guard => $"{guard.Name} {guard.State} {Place(guard)}"));
        things.AddRange(Nodes().OfType<Sentry>().Select(sentry => $"{sentry.Name} sprite {Sprite(sentry)}"));
        return screen + "\n" + string.Join(" | ", things);
    }

    public IEnumerable<Node> Nodes() => Under(Tree.Root);

    public T Get<T>(string name) where T : Node => Nodes().OfType<T>().First(node => node.Name == name);

    private static IEnumerable<Node> Under(Node node)
    {
        // Lists a node before its descendants, depth first. The sequence is lazy, so each use
        // walks the tree again.
        return Enumerable.Range(0, node.GetChildCount()).SelectMany(index => Under(node.GetChild(index))).Prepend(node);
    }

    private Button Button(string name)
    {
        return Nodes().OfType<Button>().FirstOrDefault(button => button.Name == name && button.IsVisibleInTree() && button.CanProcess());
    }

    private static string Sprite(Node sentry)
    {
        Sprite3D sprite = Under(sentry).OfType<Sprite3D>().First();
        return sprite.Visible ? sprite.Scale.X.ToString("0.00", CultureInfo.InvariantCulture) : "off";
    }

    private static string Place(Node3D node) => FormattableString.Invariant($"({node.GlobalPosition.X:0.0}, {node.GlobalPosition.Z:0.0})");

    /// <summary>
    /// Invariant culture makes the decimal point a dot. Text that is not a number makes float.Parse
    /// throw.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
