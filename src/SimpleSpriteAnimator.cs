using UnityEngine;

/// <summary>
/// Steps a SpriteRenderer through the frames of named clips.
/// </summary>
public class SimpleSpriteAnimator : MonoBehaviour
{
    [SerializeField] SpriteRenderer Renderer;
    [SerializeField] SimpleSpriteAnimationData[] Animations;

    // Nothing plays until the first Play.
    int _clip = -1;
    float _frame;
    bool _loop = true;
    float _speed = 1f;
    bool _idle;

    /// <summary>
    /// Playing the clip that already plays keeps its frame, unless restart is set.
    /// </summary>
    public void Play(string name, bool loop = true, float speed = 1f, bool restart = false)
    {
        int clip = System.Array.FindIndex(Animations, a => a.Name == name);
        if (clip != _clip || restart)
        {
            _frame = 0f;
        }
        _clip = clip;
        _loop = loop;
        _speed = speed;
    }

    /// <summary>
    /// Idle shows the clip's IdleSprites; a clip without any holds its frame.
    /// </summary>
    public void Refresh(float speed, bool idle)
    {
        _speed = speed;
        _idle = idle;
    }

    void Update()
    {
        if (_clip < 0)
        {
            return;
        }

        SimpleSpriteAnimationData clip = Animations[_clip];
        bool showIdle = _idle && clip.IdleSprites != null && clip.IdleSprites.Length > 0;
        Sprite[] sprites = showIdle ? clip.IdleSprites : clip.Sprites;
        if (!_idle || showIdle)
        {
            _frame += Time.deltaTime * clip.Speed * _speed;
        }

        int frame = (int)_frame;
        frame = _loop ? frame % sprites.Length : Mathf.Min(frame, sprites.Length - 1);
        Renderer.sprite = sprites[frame];
    }
}
