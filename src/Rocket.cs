/*
 * Ends the game: when a Player arrives it is hidden and disabled, FlyOff plays, and finishing that
 * animation calls App.Instance.Win().
 */
using Godot;
public partial class Rocket : Node3D
{
	[Export] private AnimationPlayer _anim;
	
	public override void _Ready()
	{
		_anim.AnimationFinished += OnAnimationFinished;
	}
	
	private void OnRocketApproached(Node3D node)
	{
		if (node is Player player)
		{
			_anim.Play("FlyOff", customBlend: 1, customSpeed: 0.5f);
			player.Visible = false;
			player.ProcessMode = ProcessModeEnum.Disabled;
		}
	}
	
	private void OnAnimationFinished(StringName animationName)
	{
		if (animationName == "FlyOff")
		{
			App.Instance.Win();
		}
	}
}
