/*
 * Keeps a navigation agent's destination following a chosen node, refreshing it on physics ticks
 * once `_updateFrequency` milliseconds have passed since the last refresh. `SetTarget` refreshes
 * immediately. `Stop` clears the target and pins the destination to the agent root's own position.
 */
using Godot;

public partial class NavAgent : NavigationAgent3D
{
	[Export] private Node3D _agentRoot;
    [Export] private double _updateFrequency = 1000;
    private Node3D _target;
    private double _lastUpdate;

    public override void _PhysicsProcess(double delta)
	{
        if (_target == null)
        {
            return;
        }
        var time = Time.GetTicksMsec();
        // With the default 1000 and a last update at 5000 ms, the next refresh happens on the
        // first tick at or after 6000 ms.
        if (_lastUpdate + _updateFrequency <= time)
        {
            UpdateTargetPosition();
        }
    }

    public void SetTarget(Node3D node)
    {
        _target = node;
        UpdateTargetPosition();
    }

    public void Stop()
    {
        _target = null;
        TargetPosition = _agentRoot.GlobalPosition;
    }

    public bool HasTarget()
    {
        return _target != null;
    }

    private void UpdateTargetPosition()
    {
        TargetPosition = _target.GlobalPosition;
        _lastUpdate = Time.GetTicksMsec();
    }
}
