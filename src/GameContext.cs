/*
 * Tracks which enemies currently see the player and which bushes hide them, and relays stone
 * landings as an event. The seen and hidden events carry no value and fire when a set reaches one
 * member or drops to zero, so listeners call IsPlayerSeen or IsPlayerHidden to learn the new
 * state. Being seen blocks becoming hidden, but not the reverse.
 */
using System;
using System.Collections.Generic;
using Godot;

public class GameContext
{
    public Player Player;
    public event Action OnPlayerSeenChanged;
    public event Action OnPlayerHiddenChanged;
    public event Action<Vector3> OnStoneLanded;

    public void EmitStoneLanded(Vector3 position)
    {
        OnStoneLanded?.Invoke(position);
    }

    public void AddSeenBy(Enemy enemy)
    {
        if (enemy == null)
        {
            return;
        }
        
        _playerSeenBy.Add(enemy);

        // Fires when the set reaches one member, so a second enemy spotting the player raises no
        // event.
        if (_playerSeenBy.Count == 1)
        {
            OnPlayerSeenChanged?.Invoke();
        }
    }

    public void RemoveSeenBy(Enemy enemy)
    {
        if (enemy == null)
        {
            return;
        }
        
        _playerSeenBy.Remove(enemy);

        if (_playerSeenBy.Count == 0)
        {
            OnPlayerSeenChanged?.Invoke();
        }
    }

    public void AddHiddenBy(Bush bush)
    {
        // Hiding is refused while any enemy sees the player, so stepping into a bush in plain view
        // does not hide them.
        if (bush == null || IsPlayerSeen())
        {
            return;
        }
        
        _playerHiddenBy.Add(bush);

        if (_playerHiddenBy.Count == 1)
        {
            OnPlayerHiddenChanged?.Invoke();
        }
    }

    public void RemoveHiddenBy(Bush bush)
    {
        if (bush == null)
        {
            return;
        }
        
        // Removal runs even while seen, so leaving a bush always drops it from the set.
        _playerHiddenBy.Remove(bush);

        if (_playerHiddenBy.Count == 0)
        {
            OnPlayerHiddenChanged?.Invoke();
        }
    }

    public bool IsPlayerHidden()
    {
        return _playerHiddenBy.Count > 0;
    }
    
    public bool IsPlayerSeen()
    {
        return _playerSeenBy.Count > 0;
    }

    private readonly HashSet<Enemy> _playerSeenBy = new();
    private readonly HashSet<Bush> _playerHiddenBy = new();
}
