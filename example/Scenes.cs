using Godot;

/// <summary>
/// The scenes that Godot would load from .tscn files: nodes, [Export] values set with Set, and
/// the signals a scene connects to private handlers.
/// </summary>
public static class Scenes
{
    public static readonly PackedScene StoneScene = new PackedScene(BuildStone);
    public static readonly PackedScene LevelScene = new PackedScene(BuildLevel);
    /// <summary>
    /// Setting ResourcePath registers this scene among the stub's loaded resources, which is how
    /// Session's ChangeSceneToFile call on the same path finds it.
    /// </summary>
    public static readonly PackedScene MainMenuScene = new PackedScene(BuildMainMenu) { ResourcePath = "res://MainMenu.tscn" };

    /// <summary>
    /// Each name given to Set must be a non-public field declared on MainMenu itself, because Set
    /// finds it by reflection. The button names are the ones Session's button command matches.
    /// </summary>
    private static Node BuildMainMenu()
    {
        var menu = new MainMenu { Name = "MainMenu" };
        menu.Set("_playButton", Add(menu, new Button(), "Play"));
        menu.Set("_fullscreenButton", Add(menu, new Button(), "Fullscreen"));
        menu.Set("_exitButton", Add(menu, new Button(), "Exit"));
        menu.Set("_gameScene", LevelScene);
        return menu;
    }

    private static Node BuildLevel()
    {
        var app = new App { Name = "Level" };
        // ProcessMode Always keeps the pause menu running while the tree is paused. Session only
        // presses buttons that can process, so these buttons stay usable during a pause.
        var pauseMenu = Add(app, new PauseMenu { ProcessMode = Node.ProcessModeEnum.Always }, "PauseMenu");
        var inGame = Add(pauseMenu, new Control(), "InGame");
        // Pause and End start hidden. IsVisibleInTree checks parents, so the labels and buttons
        // under them stay off the screen text and out of the button command's reach until these
        // menus are shown.
        var pause = Add(pauseMenu, new Control { Visible = false }, "Pause");
        var end = Add(pauseMenu, new Control { Visible = false }, "End");
        pauseMenu.Set("_inGameMenu", inGame);
        pauseMenu.Set("_pauseMenu", pause);
        pauseMenu.Set("_gameEndMenu", end);
        pauseMenu.Set("_timeLabel", Add(inGame, new Label(), "Time"));
        pauseMenu.Set("_resumeButton", Add(pause, new Button(), "Resume"));
        pauseMenu.Set("_fullscreenButton", Add(pause, new Button(), "Fullscreen"));
        // Two buttons are named MainMenu, this one and one under End. Session presses the first
        // visible one in tree order, so the typed name reaches whichever menu is showing.
        pauseMenu.Set("_mainMenuButton", Add(pause, new Button(), "MainMenu"));
        pauseMenu.Set("_winMessage", "You escaped!");
        pauseMenu.Set("_loseMessage", "You were caught!");
        pauseMenu.Set("_endGameLabel", Add(end, new Label(), "Message"));
        pauseMenu.Set("_endGameTimeLabel", Add(end, new Label(), "EndTime"));
        pauseMenu.Set("_retryButton", Add(end, new Button(), "Retry"));
        pauseMenu.Set("_endMainMenuButton", Add(end, new Button(), "MainMenu"));
        app.Set("_pauseMenu", pauseMenu);

        // Size 30 spans the 648-pixel viewport height, so one pixel is 30/648 m. For example,
        // mouse (792, 324) is 216 pixels right of centre, which puts the ray origin at (10, 20,
        // 0).
        var camera = Add(app, new Camera3D { Position = new Vector3(0, 20, 0), Size = 30 }, "Camera3D");
        // The box spans y -1 to 0, so its top is the plane that At stands bodies on. Its only
        // layer is bit value 16, so a body or ray query needs that bit in its mask to meet it.
        var floor = Add(app, new StaticBody3D { Position = new Vector3(0, -0.5f, 0), CollisionLayer = 0b10000 }, "Floor");
        Shape(floor, new BoxShape3D { Size = new Vector3(40, 1, 40) });

        var player = Add(app, new Player { Position = At(0, 0) }, "Player");
        Shape(player, new SphereShape3D());
        // Session fetches HiddenIcon and StonePreview by name as the first match in the tree.
        player.Set("_hiddenIcon", Add(player, new Sprite3D { Position = new Vector3(0, 1, 0) }, "HiddenIcon"));
        player.Set("_stoneThrowPivot", Add(player, new Node3D { Position = new Vector3(0, 0.5f, 0) }, "ThrowPivot"));
        player.Set("_stonePreview", Add(player, new Node3D { Visible = false }, "StonePreview"));
        player.Set("_camera", camera);
        player.Set("_stonePrefab", StoneScene);
        player.Set("_maxThrowRange", 6f);

        Shape(Add(app, new StoneFountain { Position = At(-3, 0) }, "StoneFountain"), Sphere(1));
        Shape(Add(app, new Bush { Position = At(7, 10) }, "Bush"), Sphere(1.5f));
        Shape(Add(app, new StaticBody3D { Position = At(7, 0) }, "Wall"), new BoxShape3D { Size = new Vector3(1, 2, 3) });

        var waypoints = Add(app, new Node3D(), "Waypoints");
        Add(waypoints, new Node3D { Position = At(10, 0) }, "A");
        Add(waypoints, new Node3D { Position = At(10, 10) }, "B");
        var guard = Add(app, new Enemy { Position = At(10, 0) }, "Guard");
        Shape(guard, new SphereShape3D());
        var nav = Add(guard, new NavAgent { AvoidanceEnabled = true }, "NavAgent");
        nav.Set("_agentRoot", guard);
        var range = Add(guard, new Area3D(), "Range");
        Connect(range, guard, "OnBodyEntered", "OnBodyExited");
        var detector = Add(range, new PlayerDetector { Shape = Sphere(4) }, "PlayerDetector");
        detector.Set("_parent", guard);
        detector.Set("_sprite", Add(guard, new Sprite3D(), "Ring"));
        detector.Set("_fillSprite", Add(guard, new Sprite3D(), "Fill"));
        detector.Set("_detectionRadius", 4f);
        detector.Set("_chaseDetectionRadius", 7f);
        detector.Set("_searchingColor", new Color(1, 1, 0));
        detector.Set("_chasingColor", new Color(1, 0, 0));
        detector.Set("_alarmedColor", new Color(1, 0.5f, 0));
        guard.Set("_speed", 2f);
        guard.Set("_nav", nav);
        guard.Set("_pathParent", waypoints);
        guard.Set("_detector", detector);

        var sentry = Add(app, new Sentry { Position = At(-6, -6) }, "Sentry");
        Shape(sentry, new SphereShape3D());
        var view = Add(sentry, new Area3D(), "View");
        Shape(view, Sphere(2.5f));
        Connect(view, sentry, "OnBodyEntered", "OnBodyExited");
        sentry.Set("_detectionSprite", Add(sentry, new Sprite3D(), "Detection"));

        var rocket = Add(app, new Rocket { Position = At(0, -10) }, "Rocket");
        var approach = Add(rocket, new Area3D(), "Approach");
        Shape(approach, Sphere(1.5f));
        approach.Connect(Area3D.SignalName.BodyEntered, new Callable(rocket, "OnRocketApproached"));
        var flights = new AnimationLibrary();
        // At the stub's default speed of 1, this two-second animation ends, and animation_finished
        // is emitted, after two seconds of advance.
        flights.AddAnimation("FlyOff", new Animation { Length = 2 });
        var animation = Add(rocket, new AnimationPlayer(), "AnimationPlayer");
        animation.AddAnimationLibrary("", flights);
        rocket.Set("_anim", animation);
        return app;
    }

    private static Node BuildStone()
    {
        var stone = new Stone { Name = "Stone" };
        var range = Add(stone, new Area3D(), "Range");
        Shape(range, Sphere(4));
        Connect(range, stone, "OnEnemyEnteredRange", "OnEnemyExitedRange");
        return stone;
    }

    /// <summary>
    /// Names the child before adding it, and returns it with its own type so the result can go
    /// straight into Set.
    /// </summary>
    private static T Add<T>(Node parent, T child, string name) where T : Node
    {
        child.Name = name;
        parent.AddChild(child);
        return child;
    }

    private static void Shape(Node parent, Shape3D shape)
    {
        Add(parent, new CollisionShape3D { Shape = shape }, "CollisionShape3D");
    }

    /// <summary>
    /// The handler names are looked up by reflection, non-public methods included, only when a
    /// signal fires. A misspelt name therefore fails at that moment rather than here.
    /// </summary>
    private static void Connect(Area3D area, Node target, string entered, string exited)
    {
        area.Connect(Area3D.SignalName.BodyEntered, new Callable(target, entered));
        area.Connect(Area3D.SignalName.BodyExited, new Callable(target, exited));
    }

    private static SphereShape3D Sphere(float radius) => new SphereShape3D { Radius = radius };

    /// <summary>
    /// A point of the layout: bodies stand at y 1 over the floor, whose top is y 0.
    /// </summary>
    private static Vector3 At(float x, float z) => new Vector3(x, 1, z);
}
