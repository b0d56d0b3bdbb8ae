/*
 * Keeps a text label equal to the Director's coin total. It shows "0" when a game starts and reads
 * the total again on every coin-collected event.
 */
using UnityEngine;
using TMPro;

public class CoinCounter : MonoBehaviour
{
    [SerializeField] TMP_Text Label;

    void OnEnable()
    {
        GameEvents.OnGameStart += ResetCounter;
        GameEvents.OnCoinCollected += UpdateCounter;
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= ResetCounter;
        GameEvents.OnCoinCollected -= UpdateCounter;
    }

    void ResetCounter()
    {
        Label.text = "0";
    }

    void UpdateCounter()
    {
        // The count is read back from Director instead of being kept here, so the label cannot
        // drift from the real total.
        Label.text = Director.Instance.Coins.ToString();
    }
}
