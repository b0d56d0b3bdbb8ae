/*
 * Shows the heart row during a game and hides it otherwise, using the CanvasGroup's alpha. On each
 * health change it lights the first `current` icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class Healthbar : MonoBehaviour
{
    [SerializeField] CanvasGroup Group;
    [SerializeField] Image[] Icons;

    void OnEnable()
    {
        GameEvents.OnGameStart += ShowHealthBar;
        GameEvents.OnGameEnd += HideHealthBar;
        GameEvents.OnPlayerHealthChanged += UpdateHealthBar;
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= ShowHealthBar;
        GameEvents.OnGameEnd -= HideHealthBar;
        GameEvents.OnPlayerHealthChanged -= UpdateHealthBar;
    }

    void Awake()
    {
        // Starts hidden until the game-start event shows it.
        HideHealthBar();
    }

    void ShowHealthBar()
    {
        Group.alpha = 1f;
    }

    void HideHealthBar()
    {
        Group.alpha = 0f;
    }

    void UpdateHealthBar(int current, int max)
    {
        //disable correct number of hearts
        for (int i = 0; i < Icons.Length; i++)
        {
            // Example: with current 2 and three icons, icons 0 and 1 are shown and icon 2 is
            // hidden; current 0 hides all of them.
            Icons[i].enabled = (i + 1) <= current;
        }
    }
}
