/*
 * Drives a guard through patrolling, idling, searching, chasing, alarmed and distracted states.
 * Each frame _Process casts a ray at the player tracked by the range callbacks, updates the
 * App.Context seen-by set, then hands off to a per-state handler that advances timers and switches
 * state through SetState, which raises OnStateChanged. Movement is separate: _PhysicsProcess
 * steers toward the NavAgent's next path point, directly or through the agent's avoidance
 * callback. Detection time keeps adding up from Searching into Chasing, and reaching
 * _detectionTime calls App.Instance.Lose.
 */
using Godot;

public partial class Enemy : CharacterBody3D, IDistractable
{
	[ExportGroup("Movement")]
	[Export] private float _speed = 10f;
	[Export] private NavAgent _nav;
	[Export] private Node3D _pathParent;

	[ExportGroup("Detection")]
	[Export] private double _alarmedTime = 2.0;
	[Export] private double _detectionTime = 2.0;

	/// <summary>
	/// Fraction of CatchPercentage at which Searching turns into Chasing: with 0.2 and
	/// _detectionTime 2.0, that takes 0.4 s of steady sight.
	/// </summary>
	[Export(PropertyHint.Range, "0, 1")]
	private double _chaseThreshold = 0.2;

	[Export] private double _distractedTime = 3.0;
	[Export] private PlayerDetector _detector;

	public double CatchPercentage = 0.0;
	/// <summary>
	/// DetectionPercentage rescales CatchPercentage against _chaseThreshold, so it reaches 1 just
	/// as the chase starts.
	/// </summary>
	public double DetectionPercentage = 0.0;
	public double AlarmedPercentage = 0.0;
	public double DistractedPercentage = 0.0;

	private SphereShape3D _detectorShape;
	private double _detectingPlayerFor = 0;
	private double _alarmedFor = 0;
	private double _distractedFor = 0;
	private int _currentPathIndex = 0;
	private EnemyState _state;
	private Player _player;
	private bool _isPlayerVisible = false;
	public EnemyState State => _state;

	public event System.Action<EnemyState> OnStateChanged;

	public override void _Ready()
	{
		_nav.VelocityComputed += OnVelocityComputed;
		_nav.NavigationFinished += OnNavigationFinished;
		App.Context.OnPlayerHiddenChanged += OnPlayerHiddenChanged;

		// Start the enemy off in its patrol state.
		GoPatrol();
	}

	private void Stop()
	{
		_nav.Stop();
		Velocity = Vector3.Zero;
		MoveAndSlide();
	}

	public override void _Process(double delta)
	{
		CheckPlayerVisibility();

		switch (_state)
		{
			case EnemyState.Searching:
				ProcessSearching(delta);
				break;
			case EnemyState.Chasing:
				ProcessDetection(delta);
				break;
			case EnemyState.Idling:
			case EnemyState.Patrolling:
				if (_isPlayerVisible && !App.Context.IsPlayerHidden())
					GoSearching();
				break;
			case EnemyState.Alarmed:
				ProcessAlarmed(delta);
				break;
			case EnemyState.Distracted:
				ProcessDistracted(delta);
				break;
			default:
				break;
		}
	}

	public void Distract(Vector3 position)
	{
		// Only idle or patrolling guards react to a distraction, and the other states ignore it.
		if (!(_state == EnemyState.Patrolling || _state == EnemyState.Idling))
			return;

		_distractedFor = 0;

		Vector3 look = position - GlobalPosition;
		// Zeroing Y limits the turn to yaw, measured from the -Z forward axis around Up.
		look.Y = 0;
		float angle = Vector3.Forward.SignedAngleTo(look.Normalized(), Vector3.Up);
		Rotation = new Vector3(0, angle, 0);

		// Stop clears the current movement before the new target sends the guard walking to the
		// distraction point.
		Stop();
		_nav.TargetPosition = position;
		SetState(EnemyState.Distracted);
	}

	private void SetState(EnemyState state)
	{
		_state = state;
		OnStateChanged?.Invoke(state);
	}

	private void ProcessSearching(double delta)
	{
		// Losing sight resets the timer, so a partial detection does not carry into the next
		// search.
		if (!_isPlayerVisible || App.Context.IsPlayerHidden())
		{
			_detectingPlayerFor = 0;
			GoPatrol();
			return;
		}

		ProcessDetection(delta);

		if (CatchPercentage >= _chaseThreshold)
			GoChasing();
	}

	/// <summary>
	/// Returning sight skips Searching and resumes the chase at once, and otherwise the guard waits
	/// _alarmedTime before patrolling.
	/// </summary>
	private void ProcessAlarmed(double delta)
	{
		if (_isPlayerVisible && !App.Context.IsPlayerHidden())
		{
			GoChasing();
			return;
		}

		_alarmedFor += delta;
		AlarmedPercentage = Mathf.Clamp(_alarmedFor / _alarmedTime, 0, 1);

		if (_alarmedFor >= _alarmedTime)
			GoPatrol();
	}

	private void ProcessDistracted(double delta)
	{
		_distractedFor += delta;
		DistractedPercentage = Mathf.Clamp(_distractedFor / _distractedTime, 0, 1);

		// The timeout is checked before sight, so on the final frame the guard patrols again
		// instead of searching.
		if (_distractedFor >= _distractedTime)
		{
			GoPatrol();
			return;
		}

		if (_isPlayerVisible && !App.Context.IsPlayerHidden())
			GoSearching();
	}

	private void ProcessDetection(double delta)
	{
		// Losing sight pauses the timer without resetting it, and GoChasing does not reset it
		// either, so time spent searching counts toward the loss.
		if (!_isPlayerVisible)
			return;

		_detectingPlayerFor += delta;
		CatchPercentage = Mathf.Clamp(_detectingPlayerFor / _detectionTime, 0, 1);
		DetectionPercentage = Mathf.InverseLerp(0, _chaseThreshold, CatchPercentage);

		if (_detectingPlayerFor >= _detectionTime)
			App.Instance.Lose();
	}

	private void GoSearching()
	{
		Stop();
		_detectingPlayerFor = 0;
		SetState(EnemyState.Searching);
	}

	private void GoAlarmed()
	{
		_alarmedFor = 0;
		SetState(EnemyState.Alarmed);
	}

	private void GoChasing()
	{
		SetState(EnemyState.Chasing);
		_nav.SetTarget(_player);
		_detector.SetChase(true);
	}

	private void GoPatrol(bool resume = true)
	{
		_detector.SetChase(false);

		int waypointCount = _pathParent.GetChildCount();
		if (waypointCount == 0)
		{
			Stop();
			SetState(EnemyState.Idling);
			return;
		}

		if (!resume)
		{
			// Prefix increment then wrap: with 3 waypoints, index 2 becomes 0. With resume left
			// true, the guard heads back to the same waypoint.
			_currentPathIndex = ++_currentPathIndex % waypointCount;
		}

		_nav.SetTarget(_pathParent.GetChild(_currentPathIndex) as Node3D);
		SetState(EnemyState.Patrolling);
	}

	private void CheckPlayerVisibility()
	{
		// With no player in range there is nothing to cast at, so any earlier sighting is
		// withdrawn.
		if (_player == null)
		{
			if (_isPlayerVisible)
			{
				_isPlayerVisible = false;
				App.Context.RemoveSeenBy(this);
			}

			return;
		}

		var query = PhysicsRayQueryParameters3D.Create(GlobalPosition, _player.GlobalPosition);
		var result = GetWorld3D().DirectSpaceState.IntersectRay(query);
		// A ray that hits nothing gives an empty result, which counts as no line of sight.
		var hasLos = result.Count > 0 && result["collider"].AsGodotObject() is Player;

		// App.Context is only touched when visibility changes, so each sighting adds this guard
		// once and removes it once.
		if (hasLos == _isPlayerVisible)
			return;

		_isPlayerVisible = hasLos;

		if (hasLos)
		{
			App.Context.AddSeenBy(this);
		}
		else
		{
			App.Context.RemoveSeenBy(this);
		}
	}

	private void OnBodyEntered(Node3D node)
	{
		if (node is Player player)
		{
			_player = player;
			GD.Print($"[{Name}] Player entered range.");
		}
	}

	private void OnBodyExited(Node3D node)
	{
		if (node is Player)
		{
			GD.Print($"[{Name}] Player exited range.");
			_player = null;
			Stop();

			// A guard that loses the player mid-chase waits in Alarmed before returning to patrol.
			if (_state == EnemyState.Chasing)
				GoAlarmed();
			else
				GoPatrol();
		}
	}

	private void OnNavigationFinished()
	{
		if (_state == EnemyState.Distracted)
		{
			// The distracted guard stays at the spot while ProcessDistracted runs out its timer.
			Stop();
			return;
		}

		if (_state == EnemyState.Patrolling || _state == EnemyState.Idling)
			GoPatrol(false);
	}

	private void OnPlayerHiddenChanged()
	{
		// Hiding while already out of sight ends the chase and starts the alarmed wait.
		if (_state == EnemyState.Chasing && !_isPlayerVisible)
		{
			Stop();
			GoAlarmed();
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (_nav.IsNavigationFinished())
			return;

		var pos = _nav.GetNextPathPosition();
		var vel = GlobalPosition.DirectionTo(pos) * _speed;

		// With avoidance on, the agent adjusts the desired velocity and returns it through
		// VelocityComputed. Without it, the velocity is applied directly by the same handler.
		if (_nav.AvoidanceEnabled)
		{
			_nav.Velocity = vel;
		}
		else
		{
			OnVelocityComputed(vel);
		}
	}

	private void OnVelocityComputed(Vector3 velocity)
	{
		float angle = Vector3.Forward.SignedAngleTo(velocity.Normalized(), Vector3.Up);
		Rotation = new Vector3(0, angle, 0);

		Velocity = velocity;
		MoveAndSlide();
	}

}
