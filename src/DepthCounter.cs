/*
 * Keeps a text label equal to the Director's depth. It shows "0" when a game starts and reads the
 * value again whenever a room is entered.
 */
using UnityEngine;
using TMPro;

public class DepthCounter : MonoBehaviour
{
    [SerializeField] TMP_Text Label;

    void OnEnable()
    {
        GameEvents.OnGameStart += ResetCounter;
        GameEvents.OnRoomEntered += UpdateCounter;
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= ResetCounter;
        GameEvents.OnRoomEntered -= UpdateCounter;

    }

    void ResetCounter()
    {
        Label.text = "0";
    }

    void UpdateCounter()
    {
        // The depth comes from Director on every event, so missed or repeated events cannot leave
        // a stale count.
        Label.text = Director.Instance.Depth.ToString();
    }
}
