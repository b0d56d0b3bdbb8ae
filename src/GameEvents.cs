using System;
using UnityEngine;

/// <summary>
/// The game's events; scripts subscribe in OnEnable and unsubscribe in OnDisable.
/// </summary>
public static class GameEvents
{
    public static Action OnGameStart;
    public static Action OnGameEnd;
    public static Action OnRoomEntered;
    public static Action OnRoomExited;
    public static Action OnCoinCollected;
    /// <summary>
    /// Current and max health.
    /// </summary>
    public static Action<int, int> OnPlayerHealthChanged;
    public static Action<Vector2Int> OnLevelShift;
}
