// Stand-in for the Godot engine (Godot 4 with C# can't be had here): the node tree, the frame
// step with its simulated clock, pause and scene changes.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    /// <summary>
    /// Imitates Godot's node tree and frame loop: added nodes enter and become ready, and
    /// SceneTree.Step runs one frame over the tree, then frees queued nodes and swaps in a pending
    /// scene.
    /// </summary>
    public class Node : GodotObject
    {
        public enum ProcessModeEnum
        {
            Inherit,
            Pausable,
            WhenPaused,
            Always,
            Disabled,
        }

        private readonly List<Node> _children = new();
        private Node _parent;
        private SceneTree _tree;
        private bool _isReady;

        public StringName Name { get; set; } = "";
        public ProcessModeEnum ProcessMode { get; set; }

        public virtual void _EnterTree()
        {
        }

        public virtual void _Ready()
        {
        }

        public virtual void _Process(double delta)
        {
        }

        public virtual void _PhysicsProcess(double delta)
        {
        }

        public virtual void _Input(InputEvent @event)
        {
        }

        public SceneTree GetTree() => _tree;
        public Node GetParent() => _parent;
        /// <summary>
        /// This always gives the root window, whereas Godot gives the nearest viewport among the
        /// node's ancestors.
        /// </summary>
        public Viewport GetViewport() => _tree.Root;
        public bool IsInsideTree() => _tree != null;
        public int GetChildCount() => _children.Count;
        /// <summary>
        /// A negative index throws here; Godot counts it from the end.
        /// </summary>
        public Node GetChild(int idx) => _children[idx];

        // In the tree, the subtree gets _EnterTree parents first, then _Ready children first.
        public void AddChild(Node node)
        {
            // There is no check that the node already has a parent, unlike Godot, which refuses to
            // add it.
            node._parent = this;
            _children.Add(node);
            if (_tree != null)
            {
                node.Enter(_tree);
                node.MakeReady();
            }
        }

        public void QueueFree()
        {
            // This does nothing outside the tree, while Godot still frees such a node.
            _tree?.FreeAtEndOfFrame(this);
        }

        public bool CanProcess()
        {
            ProcessModeEnum mode = EffectiveProcessMode();
            return mode == ProcessModeEnum.Always
                || mode == (_tree.Paused ? ProcessModeEnum.WhenPaused : ProcessModeEnum.Pausable);
        }

        private ProcessModeEnum EffectiveProcessMode()
        {
            if (ProcessMode != ProcessModeEnum.Inherit)
            {
                return ProcessMode;
            }
            return _parent?.EffectiveProcessMode() ?? ProcessModeEnum.Pausable;
        }

        internal IEnumerable<Node> Children() => _children;

        internal IEnumerable<Node> Descendants()
        {
            return _children.SelectMany(child => child.Descendants()).Prepend(this);
        }

        internal void Enter(SceneTree tree)
        {
            _tree = tree;
            _EnterTree();
            _children.ForEach(child => child.Enter(tree));
        }

        internal void MakeReady()
        {
            _children.ForEach(child => child.MakeReady());
            if (!_isReady)
            {
                _isReady = true;
                _Ready();
            }
        }

        internal void Remove()
        {
            // This only detaches the subtree; Godot also sends exit notifications and deletes
            // freed nodes.
            _parent?._children.Remove(this);
            _parent = null;
            foreach (Node node in Descendants())
            {
                node._tree = null;
            }
        }
    }

    public class Viewport : Node
    {
        public Vector2 GetMousePosition() => Input.MousePosition;
    }

    public class Window : Viewport
    {
    }

    public class SceneTree : GodotObject
    {
        internal static ulong Frames;
        internal static SceneTree Main;
        private readonly List<Node> _freeQueue = new();
        private PackedScene _scene;
        private PackedScene _nextScene;

        // A new tree is a new run of the engine: the window and the input start afresh.
        public SceneTree()
        {
            Main = this;
            Input.Reset();
            DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
            Root.Enter(this);
        }

        public Window Root { get; } = new Window { Name = "root" };
        public Node CurrentScene { get; private set; }
        public bool Paused { get; set; }

        // Stand-in only: set by Quit; the main loop ends.
        public bool HasQuit { get; private set; }

        public Error ChangeSceneToPacked(PackedScene packedScene)
        {
            _nextScene = packedScene;
            return Error.Ok;
        }

        public Error ChangeSceneToFile(string path) => ChangeSceneToPacked((PackedScene)Resource.Loaded[path]);
        public Error ReloadCurrentScene() => ChangeSceneToPacked(_scene);

        public void Quit(int exitCode = 0)
        {
            HasQuit = true;
        }

        // Stand-in only: one frame of 1/60 s: physics (areas, navigation, _PhysicsProcess), then
        // _Process and animations, then frees and scene changes.
        public void Step()
        {
            const double delta = 1.0 / 60;
            Frames++;
            List<Node> nodes = Root.Descendants().ToList();
            if (!Paused)
            {
                List<PhysicsBody3D> bodies = nodes.OfType<PhysicsBody3D>().ToList();
                foreach (Area3D area in nodes.OfType<Area3D>())
                {
                    area.Monitor(bodies);
                }
            }
            foreach (NavigationAgent3D agent in nodes.Where(Runs).OfType<NavigationAgent3D>())
            {
                agent.CheckFinished();
            }
            foreach (Node node in nodes.Where(Runs))
            {
                node._PhysicsProcess(delta);
            }
            foreach (Node node in nodes.Where(Runs))
            {
                node._Process(delta);
                (node as AnimationPlayer)?.Advance(delta);
            }
            _freeQueue.ForEach(node => node.Remove());
            _freeQueue.Clear();
            if (_nextScene != null)
            {
                CurrentScene?.Remove();
                _scene = _nextScene;
                _nextScene = null;
                CurrentScene = _scene.Instantiate();
                Root.AddChild(CurrentScene);
            }
        }

        internal void FreeAtEndOfFrame(Node node)
        {
            _freeQueue.Add(node);
        }

        internal void PushInput(InputEvent @event)
        {
            foreach (Node node in Root.Descendants().ToList().Where(Runs))
            {
                node._Input(@event);
            }
        }

        internal IEnumerable<PhysicsBody3D> Bodies() => Root.Descendants().OfType<PhysicsBody3D>();

        private static bool Runs(Node node) => node.IsInsideTree() && node.CanProcess();
    }
}
