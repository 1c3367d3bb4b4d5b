/*
 * Marks the player as hidden by this bush in App.Context while a Player body is inside the area,
 * and removes that mark when it leaves.
 */
using Godot;

public partial class Bush : Area3D
{
	public override void _Ready()
	{
		BodyEntered += OnBodyEntered;
		BodyExited += OnBodyExited;
	}

	public void OnBodyEntered(Node3D node)
	{
		// See if its a player and stuff
		if (node is Player)
		{
			App.Context.AddHiddenBy(this);
		}
	}

	public void OnBodyExited(Node3D node)
	{
		if (node is Player)
		{
			App.Context.RemoveHiddenBy(this);
		}
	}
}
