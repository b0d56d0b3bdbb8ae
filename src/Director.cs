using UnityEngine;

/// <summary>
/// Runs one game: counts coins and depth, keeps the player's health and stores the best scores when
/// the run ends. The scene's triggers call its public methods.
/// </summary>
public class Director : MonoBehaviour
{
    public static Director Instance { get; private set; }

    public System.Random Random;
    public int Coins { get; private set; }
    public int Depth { get; private set; }

    [Header("Difficulty")]
    [Tooltip("Hazard budget of a room; 0 is a peaceful run")]
    [Min(0)] public int Difficulty = 10;
    [Range(0f, 1f)] public float HazardToEnemyRatio = 0.5f;
    [Range(0f, 1f)] public float ModifierToEnemyRatio = 0.2f;

    [Header("Player")]
    [Min(1)] public int MaxHealth = 3;

    int _health;

    void Awake()
    {
        Instance = this;
        Random = new System.Random();
    }

    void Start()
    {
        // begin the run
        Coins = 0;
        Depth = 0;
        _health = MaxHealth;
        GameEvents.OnGameStart?.Invoke();
        GameEvents.OnPlayerHealthChanged?.Invoke(_health, MaxHealth);
    }

    public void CollectCoin()
    {
        Coins++;
        GameEvents.OnCoinCollected?.Invoke();
    }

    public void EnterRoom()
    {
        Depth++;
        GameEvents.OnRoomEntered?.Invoke();
    }

    public void ExitRoom()
    {
        GameEvents.OnRoomExited?.Invoke();
    }

    public void DamagePlayer()
    {
        // the run is already over
        if (_health <= 0)
        {
            return;
        }

        _health--;
        GameEvents.OnPlayerHealthChanged?.Invoke(_health, MaxHealth);
        if (_health > 0)
        {
            return;
        }

        // keep the best scores, then end the run
        if (Coins > PlayerPrefs.GetInt("BestCoins"))
        {
            PlayerPrefs.SetInt("BestCoins", Coins);
        }
        if (Depth > PlayerPrefs.GetInt("BestDepth"))
        {
            PlayerPrefs.SetInt("BestDepth", Depth);
        }
        GameEvents.OnGameEnd?.Invoke();
    }
}
