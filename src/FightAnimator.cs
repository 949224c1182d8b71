using UnityEngine;

/// <summary>
/// Plays the attacks and the death of a fighting monster on its object's rotation and scale
/// (iTween moves its position). The pose in place when a move starts is restored at its end.
/// </summary>
public class FightAnimator : MonoBehaviour
{
    public float attackDuration = 0.3f;
    public float deathDuration = 1.0f;

    private enum ANIMATION
    {
        NONE,
        LEAN,
        SQUASH,
        SHAKE,
        DEATH
    }
    private ANIMATION current = ANIMATION.NONE;
    private float animationStart;
    private float animationDuration;
    private Quaternion restRotation;
    private Vector3 restScale;
    // Attacks lean toward the middle of the screen.
    private float direction;

    public void PlayRandomAttack()
    {
        // A death in progress is not cut by an attack.
        if (current == ANIMATION.DEATH)
            return;
        Play((ANIMATION)Random.Range((int)ANIMATION.LEAN, (int)ANIMATION.DEATH), attackDuration);
    }

    public void PlayDeath()
    {
        Play(ANIMATION.DEATH, deathDuration);
    }

    private void Play(ANIMATION newAnimation, float duration)
    {
        if (current == ANIMATION.NONE)
        {
            restRotation = transform.localRotation;
            restScale = transform.localScale;
        }
        current = newAnimation;
        animationStart = Time.time;
        animationDuration = duration;
        direction = transform.position.x > 0 ? -1.0f : 1.0f;
    }

    void Update()
    {
        if (current == ANIMATION.NONE)
            return;
        float t = (Time.time - animationStart) / animationDuration;
        if (t >= 1.0f)
        {
            transform.localRotation = restRotation;
            transform.localScale = restScale;
            current = ANIMATION.NONE;
            return;
        }
        float angle = 0;
        Vector3 scale = Vector3.one;
        float bump = Mathf.Sin(t * Mathf.PI);
        switch (current)
        {
            case ANIMATION.LEAN:
                angle = -direction * 25.0f * bump;
                break;
            case ANIMATION.SQUASH:
                scale = new Vector3(1.0f + 0.25f * bump, 1.0f - 0.2f * bump, 1.0f);
                break;
            case ANIMATION.SHAKE:
                angle = 12.0f * Mathf.Sin(t * Mathf.PI * 6.0f) * (1.0f - t);
                break;
            case ANIMATION.DEATH:
                // Falls back over the first half, then fades out by shrinking.
                angle = direction * 90.0f * Mathf.Clamp01(t * 2.0f);
                scale = Vector3.one * (t < 0.5f ? 1.0f : 1.0f - (t - 0.5f) * 1.8f);
                break;
        }
        transform.localRotation = restRotation * Quaternion.Euler(0, 0, angle);
        transform.localScale = Vector3.Scale(restScale, scale);
    }
}
