/*
 * Slides this object's local position in a straight line toward MoveTo at a constant speed,
 * optionally looping, and can fade the alpha of its child sprite renderers over time. Awake
 * computes the speed from the MoveFrom-to-MoveTo distance and MoveTime, then InitMovement places
 * the object and sets the direction. Update steps the object each frame and stops once the
 * distance to MoveTo starts growing, which means the target was passed.
 */
using UnityEngine;
using System.Collections;

public class UiAnyObjectMover : MonoBehaviour
{

    public bool Repeat;
    public bool FromCurrentPosition;
    public float MoveTime;
    public Vector3 MoveFrom;
    public Vector3 MoveTo;

    private bool _moveFinished;
    private Vector3 _direction;
    private float _speed;
    private float _prevDistance;

    private void Awake()
    {
        // Speed always comes from MoveFrom, even when starting from the current position, so the
        // speed stays the same but the travel time changes; e.g. MoveFrom (0,0,0), MoveTo (10,0,0)
        // and MoveTime 2 give 5 units per second.
        _speed = (MoveTo - MoveFrom).magnitude / MoveTime;
        if (FromCurrentPosition)
        {
            InitMovement(transform.localPosition);
        }
        else
        {
            InitMovement(MoveFrom);
        }
    }


    void Update()
    {
        if (!_moveFinished)
        {
            float distance = (MoveTo - transform.localPosition).magnitude;

            // The step that crosses MoveTo is still taken, and the next frame sees a larger
            // distance, so the object stops slightly past MoveTo rather than exactly on it. With
            // Repeat it restarts from MoveFrom even if it first began at the current position.
            if (distance > _prevDistance)
            {
                if (Repeat)
                {
                    InitMovement(MoveFrom);
                }
                else
                {
                    _moveFinished = true;
                }
            }
            else
            {
                Move(Time.deltaTime);
                _prevDistance = distance;
            }
        }
    }


    /// <summary>
    /// Teleports to the start and stores the full distance as the baseline for the overshoot test.
    /// It keeps only a unit direction, so Move scales it by _speed.
    /// </summary>
    private void InitMovement(Vector3 sourceVector)
    {
        transform.localPosition = sourceVector;

        _direction = MoveTo - sourceVector;
        _prevDistance = _direction.magnitude;
        _direction.Normalize();
    }


    private void Move(float deltaTime)
    {
        Vector3 position = transform.localPosition;
        position += _speed * _direction * deltaTime;
        transform.localPosition = position;
    }


    public void FadeToAlpha(bool fade, float time)
    {
        StartCoroutine(Fade(fade, time));
    }


    /// <summary>
    /// Each sprite gets its own total alpha change, spread over time seconds: fading in adds what
    /// is missing up to 1, and fading out removes the current alpha. E.g. alpha 0.4 fading out over
    /// 2 seconds loses 0.2 per second. The loop ends only once elapsed time reaches time, so the
    /// last frame can overshoot slightly.
    /// </summary>
    private IEnumerator Fade(bool fade, float time)
    {
        float currentTime = 0;

        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        System.Collections.Generic.Dictionary<SpriteRenderer, float> alphaToAdd = new System.Collections.Generic.Dictionary<SpriteRenderer, float>();
        foreach (SpriteRenderer sprite in renderers)
            alphaToAdd[sprite] = (!fade ? 1f - sprite.color.a : -sprite.color.a);

        while (currentTime < time)
        {
            foreach (SpriteRenderer sprite in renderers)
            {
                Color color = sprite.color;
                color.a += alphaToAdd[sprite] * Time.deltaTime / time;
                sprite.color = color;
            }

            currentTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }
}
