/*
 * Moves a body toward the target given to Init and, on arrival, distracts each tracked node, emits
 * a stone-landed event with the target and frees itself. The range handlers add and remove nodes
 * from the tracked set.
 */
using Godot;
using System.Collections.Generic;

public partial class Stone : StaticBody3D
{
	private Vector3 _targetPosition;

	[Export]
	private float _speed = 2;

	/// <summary>
	/// A set, so a node that enters twice is distracted only once.
	/// </summary>
	private HashSet<IDistractable> _distractables = new();
	
	public void Init(Vector3 targetPosition)
	{
		_targetPosition = targetPosition;
	}

	public override void _PhysicsProcess(double delta)
	{
		// MoveToward never overshoots, so Position ends exactly on the target and the equality
		// check below is reached.
		Position = Position.MoveToward(_targetPosition, _speed * (float)delta);
		if (Position != _targetPosition)
		{
			return;
		}	

		foreach (IDistractable d in _distractables)
		{
			d.Distract(_targetPosition);
		}
		
		App.Context.EmitStoneLanded(_targetPosition);
		QueueFree();		
	}
	
	public void OnEnemyEnteredRange(Node3D node)
	{
		GD.Print("Enemy entered.");
		if (node is IDistractable d)
		{
			_distractables.Add(d);
		}
	}


	public void OnEnemyExitedRange(Node3D node)
	{
		GD.Print("Enemy left.");
		if (node is IDistractable d)
		{
			_distractables.Remove(d);
		}
	}
}
