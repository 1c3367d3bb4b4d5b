/*
 * A stationary guard that turns a player's presence into a loss and can be briefly turned aside.
 * The body entry and exit handlers switch it between Watching and Searching. `_Process` advances
 * timers only in Searching and Distracted. Searching ends the game once `_detectionTime` elapses.
 * `Distract` faces the sentry toward a point until `_distractedTime` passes, then restores the
 * original rotation. `SetState` keeps the detection sprite's visibility, color and scale in step
 * with each state change.
 */
using Godot;

/// <summary>
/// <para>
/// An enemy that stays still and watches for the player. It can be distracted and turned towards a point.
/// </para>
/// </summary>
public partial class Sentry : CharacterBody3D, IDistractable
{
	[Export] private Sprite3D _detectionSprite;
	[Export] private float _detectionTime = 0.5f;
	[Export] private float _distractedTime = 4f;
	
	[ExportGroup("Colors")]
	[Export] private Color _normalColor;
	[Export] private Color _distractedColor;
	
	/// <summary>
	/// Elapsed detection time as a fraction of `_detectionTime`, clamped to 0..1; for example,
	/// 0.25s of 0.5s gives 0.5.
	/// </summary>
	public double DetectionPercentage;
	
	private Vector3 _initRotation;
	private double _detectingPlayerFor;
	private double _distractedFor;
	
	/// <summary>
	/// Defaults to Watching, the first enum member, which `_Process` leaves idle.
	/// </summary>
	private SentryState _state;
	private Player _player;

	enum SentryState
	{
		Watching,
		Searching,
		Distracted
	}
	
	public override void _Ready()
	{
		_initRotation = Rotation;
		_detectionSprite.Visible = false;
	}
	
	public override void _Process(double delta)
	{
		switch (_state)
		{
			case SentryState.Searching:
				_detectingPlayerFor += delta;
				DetectionPercentage = Mathf.Clamp(_detectingPlayerFor / _detectionTime, 0, 1);
				// Width and depth grow to 4 at full detection, so 50% gives 2.
				_detectionSprite.Scale = new Vector3(4f * (float)DetectionPercentage, 1, 
					4f * (float)DetectionPercentage);
				if (_detectingPlayerFor >= _detectionTime)
				{
					App.Instance.Lose();
					return;
				}
				break;
			case SentryState.Distracted:
				_distractedFor += delta;
				// This value is not clamped, but reaching 1 changes state below, so any overshoot
				// lasts at most one frame.
				var distractedPercentage = _distractedFor / _distractedTime;
				_detectionSprite.Scale = new Vector3(4f * (float)distractedPercentage, 1, 
					4f * (float)distractedPercentage);
				if (_distractedFor >= _distractedTime)
				{
					// Restore the facing from _Ready before watching again, since Distract
					// overwrote it; a player still in view is searched for afresh.
					Rotation = _initRotation;
					_detectingPlayerFor = 0;
					SetState(_player != null ? SentryState.Searching : SentryState.Watching);
				}
				break;
		}
	}

	public void Distract(Vector3 position)
	{
		// Distract and rotate towards the point.
		_distractedFor = 0;
       	var facingDir = position - GlobalPosition; 
       	facingDir.Y = 0;
       	// The Y component is zeroed first so the turn is purely about the Up axis, measured from
       	// Godot's -Z forward.
       	var angle = Vector3.Forward.SignedAngleTo(facingDir.Normalized(), Vector3.Up);
       	Rotation = new Vector3(0, angle, 0);
		SetState(SentryState.Distracted);
	}

	private void SetState(SentryState state)
	{
		_state = state;
		_detectionSprite.Visible = state is SentryState.Searching or SentryState.Distracted;
		_detectionSprite.Modulate = state == SentryState.Distracted ? 
			_distractedColor : _normalColor;
		if (state is SentryState.Searching or SentryState.Distracted)
		{
			// Both timed states start the bar at zero so it visibly fills from empty.
			_detectionSprite.Scale = new Vector3(0, 0, 0);
		}
	}

	/// <summary>
	/// Entering during a distraction overrides it, because searching restarts at the current
	/// rotation.
	/// </summary>
	private void OnBodyEntered(Node3D node)
	{
		if (node is Player player)
		{
			_detectingPlayerFor = 0;
			_player = player;
			SetState(SentryState.Searching);
		}
	}

	private void OnBodyExited(Node3D node)
	{
		if (node is Player)
		{
			_player = null;
			// Leaving also cancels any distraction and restores the facing from `_Ready`.
			Rotation = _initRotation;
			SetState(SentryState.Watching);
		}
	}
}
