/*
 * Drives a player body each physics tick: it updates the stone-aim preview, reads movement input,
 * updates stamina, turns to face the move direction and moves with MoveAndSlide. Stamina drains
 * while running and refills while resting; reaching zero sets IsExhausted, which blocks running
 * until stamina is full again. A left click throws a stone at the floor point under the mouse if
 * stones remain and the point is in range, and signals report exhaustion and stone-count changes.
 */
using Godot;
public partial class Player : CharacterBody3D
{
	[ExportGroup("Movement")]
	[Export] private float _speed = 3f;
	[Export] private float _runSpeed = 5f;
	[Export] private Sprite3D _hiddenIcon;

	[ExportGroup("Stamina")]
	[Export] private double _maxStamina = 2.0;
	[Export] private double _staminaRegen = 0.5;

	public double Stamina = 0.0;
	public double StaminaNormalized = 0.0;
	public bool IsExhausted = false;

	[Signal]
	public delegate void ExhaustedChangedEventHandler();

	[ExportGroup("Stones")]
	[Export] private PackedScene _stonePrefab;
	[Export] private Node3D _stoneThrowPivot;
	[Export] private int _maxStoneCount = 2;
	[Export] private float _maxThrowRange = 2f;
	[Export] private Node3D _stonePreview;
	[Export] private Camera3D _camera;

	public int StoneCount = 0;

	[Signal]
	public delegate void StoneCountChangedEventHandler();


	public override void _Ready()
	{
		App.Context.Player = this;
		Stamina = _maxStamina;
		StaminaNormalized = 1.0;
		_hiddenIcon.Visible = false;

		// Keeps the hidden icon in step with App.Context's hidden state each time that state
		// changes.
		App.Context.OnPlayerHiddenChanged += () =>
		{
			_hiddenIcon.Visible = App.Context.IsPlayerHidden();
		};
	}


	public override void _PhysicsProcess(double delta)
	{
		StoneUpdate();

		Vector2 input = Input.GetVector("ui_left", "ui_right", "ui_up", "ui_down");
		bool isMoving = !input.IsZeroApprox();
		bool isRunning = Input.IsActionPressed("run");
		bool isRunningAndCanRun = isRunning && !IsExhausted;

		// Counts as resting when standing still or not holding run; an exhausted player holding
		// run still regenerates.
		UpdateStamina(delta, !isMoving || !isRunning);

		// 정지
		if (!isMoving)
		{
			Move(Vector3.Zero);
			return;
		}

		// Normalizing gives full speed for any nonzero input, including partial stick tilt.
		Vector3 direction = new Vector3(input.X, 0, input.Y).Normalized();
		// 앞족 0각이면, 벡터의 각도에 따라 보는 방향을 변경
		float angle = Vector3.Forward.SignedAngleTo(direction, Vector3.Up);
		Rotation = new Vector3(0, angle, 0) ;

		// 이동속도 결정
		float moveSpeed = isRunningAndCanRun ? _runSpeed: _speed;
		Vector3 velocity = Vector3.Zero;
		if (direction != Vector3.Zero)
		{
			velocity.X = direction.X * moveSpeed;
			velocity.Z = direction.Z * moveSpeed;
		}
		else
		{
			velocity.X = Mathf.MoveToward(Velocity.X, 0, moveSpeed);
			velocity.Z = Mathf.MoveToward(Velocity.Z, 0, moveSpeed);
		}

		Move(velocity);
	}
	
	
	private void StoneUpdate()
	{
		// The preview hides when no stones remain or the ray misses the floor.
		if (StoneCount <= 0 || !DoStoneRaycast(out var result))
		{
			if (_stonePreview.Visible)
			{
				_stonePreview.Visible = false;
			}
			return;
		}

		Vector3 position = result["position"].AsVector3();

		bool isRangeOk = position.DistanceTo(GlobalPosition) <= _maxThrowRange;
		if (_stonePreview.Visible != isRangeOk)
			_stonePreview.Visible = isRangeOk;
		
		if (!isRangeOk) return;
		
		_stonePreview.GlobalPosition = position;
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventMouseButton mouseButton && 
			mouseButton.ButtonIndex == MouseButton.Left && 
			mouseButton.Pressed)
		{
			// ThrowStone rechecks stone count and range, so clicks outside the preview do nothing.
			if (DoStoneRaycast(out var result))
			{
				ThrowStone(result["position"].AsVector3());
			}
		}
	}

	/// <returns>레이캐스트 성공 여부, Floor에 성공했을 경우</returns>
	private bool DoStoneRaycast(out Godot.Collections.Dictionary result)
	{
		Vector2 mousePosition = GetViewport().GetMousePosition();

		Vector3 from = _camera.ProjectRayOrigin(mousePosition);
		Vector3 to = from + _camera.ProjectRayNormal(mousePosition) * 1000f;

		// 0b10000 is bit 4, so only collision layer 5 is tested.
		PhysicsRayQueryParameters3D query = PhysicsRayQueryParameters3D.Create(from, to, collisionMask: 0b10000);

		result = GetWorld3D().DirectSpaceState.IntersectRay(query);
		
		// IntersectRay returns an empty dictionary when nothing is hit.
		if (result.Count == 0) return false;
		
		var collider = result["collider"].AsGodotObject() as Node;
		
		return collider.Name == "Floor";
	}
	

	private void ThrowStone(Vector3 position)
	{
		if (StoneCount <= 0) return;
		
		if (position.DistanceTo(GlobalPosition) > _maxThrowRange) return;
		
		Stone stone = _stonePrefab.Instantiate<Stone>();
		// The stone's parent is the root, not a Node3D, so this local position acts as its world
		// position.
		stone.Position = _stoneThrowPivot.GlobalPosition;
		stone.Init(position);
		GetTree().Root.AddChild(stone);

		StoneCount--;
		EmitSignal(SignalName.StoneCountChanged);
	}
	
	
	public void RefillStones()
	{
		// Resets to the maximum rather than adding.
		StoneCount = _maxStoneCount;
		EmitSignal(SignalName.StoneCountChanged);
		GD.Print("Stones refilled.");
	}


	private void Move(Vector3 velocity)
	{
		Velocity = velocity;
		MoveAndSlide();

		if (_hiddenIcon.Visible)
		{
			// The icon is turned toward the camera after each move.
			_hiddenIcon.LookAt(_camera.GlobalPosition);
		}
	}


	private void UpdateStamina(double delta, bool isResting)
	{
		if (IsExhausted || isResting)
		{
			// With _maxStamina 2 and _staminaRegen 0.5, refilling from zero takes 4 seconds.
			Stamina = Mathf.Min(_maxStamina, Stamina + (delta * _staminaRegen));
			StaminaNormalized = Stamina / _maxStamina;
			// ExhaustedChanged fires once, when an exhausted player's stamina is full again.
			if (IsExhausted && Stamina >= _maxStamina)
			{
				IsExhausted = false;
				EmitSignal(SignalName.ExhaustedChanged);
			}
			return;
		}

		// Drains one unit per second, so a full bar allows 2 seconds of running.
		Stamina = Mathf.Max(0, Stamina - delta);
		StaminaNormalized = Stamina / _maxStamina;
		if (Stamina <= 0f)
		{
			IsExhausted = true;
			// Later ticks take the regeneration branch, so this fires once per exhaustion.
			EmitSignal(SignalName.ExhaustedChanged);
		}
	}
}
