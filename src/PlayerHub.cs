/*
 * Moves an object up and down in a sine wave around its starting point while a game runs.
 * Level-shift events move that starting point by the same offset, so the wave stays in place
 * relative to the level. On game start it also fills two labels with the best coin and depth
 * scores stored in PlayerPrefs. Game start and end events toggle Active, which only pauses the
 * motion; the object stays at its last offset.
 */
using UnityEngine;
using TMPro;

public class PlayerHub : MonoBehaviour
{
    public bool Active;
    [SerializeField] float WaveStrength = 0.1f;
    [SerializeField] float WaveSpeed = 3f;
    [SerializeField] TMP_Text CoinLabel;
    [SerializeField] TMP_Text DepthLabel;
    float _time;
    Vector2 _origin;

    void OnEnable()
    {
        GameEvents.OnGameStart += UpdateHighScore;
        GameEvents.OnLevelShift += Shift;
        GameEvents.OnGameStart += EnableControls;
        GameEvents.OnGameEnd += DisableControls;
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= UpdateHighScore;
        GameEvents.OnLevelShift -= Shift;
        GameEvents.OnGameStart -= EnableControls;
        GameEvents.OnGameEnd -= DisableControls;
    }

    void Awake()
    {
        // The resting point the wave is built around; Update writes the position from it every
        // frame.
        _origin = transform.position;
    }

    void EnableControls()
    {
        Active = true;
    }
    void DisableControls()
    {
        Active = false;
    }

    void Shift(Vector2Int offset)
    {
        // Moving the origin rather than the transform lets the next Update place the object
        // correctly.
        _origin += offset;
    }

    void UpdateHighScore()
    {
        // A missing key shows 0.
        int coins = PlayerPrefs.HasKey("BestCoins") ? PlayerPrefs.GetInt("BestCoins") : 0;
        int depth = PlayerPrefs.HasKey("BestDepth") ? PlayerPrefs.GetInt("BestDepth") : 0;

        CoinLabel.text = coins.ToString();
        DepthLabel.text = depth.ToString();
    }

    void Update()
    {
        if (!Active) { return; }
        // The time keeps accumulating across pauses, so the wave picks up at the phase where it
        // stopped.
        _time += Time.deltaTime;

        // Example: WaveStrength 0.1 and WaveSpeed 3 give a swing of ±0.1 units with a period of
        // about 2.09 s. Assigning a Vector2 sets z to 0.
        transform.position = _origin + Vector2.up * Mathf.Sin(_time * WaveSpeed) * WaveStrength;
    }
}
