/*
 * Refills the stones of a Player body that enters this area and ignores other bodies.
 */
using Godot;

public partial class StoneFountain : Area3D
{
    public override void _Ready()
    {
        BodyEntered += OnBodyEntered;
    }

    private void OnBodyEntered(Node3D node)
    {
        if (node is Player player)
        {
            player.RefillStones();
        }
    }
}
