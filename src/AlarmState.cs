/*
 * Enemy behaviour states, plus an interface for reacting to a distraction point.
 */
using Godot;

public enum EnemyState
{
    Idling,
    Patrolling,
    Searching,
    Chasing,
    Alarmed,
    Distracted,
}

public interface IDistractable
{
    void Distract(Vector3 position);
}
