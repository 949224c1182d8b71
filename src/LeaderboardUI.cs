/*
 * Slides the leaderboard panel and the user's own position marker sideways together, and scrolls
 * the list with chevron buttons. Start records both starting positions, and OnClickOpenClose then
 * moves both by the same shift from them. The static instance lets other components, such as score
 * cells, toggle the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour {
	private bool open;
	private Vector3 position;
	private Vector3 userSlidePosition;
	private float initialUserPositionX;
	private float initialPositionX;
	private float shift;

	public float closeVal = 818.0f;
    public float openVal = 640.0f;

    public static LeaderboardUI instance;

	public ScrollRect scrollRect;
	public GameObject chevronUp;
	public GameObject chevronDown;
	public GameObject userPositionGameObject;

	private void Awake() {
		instance = this;
	}

	void Start () {
		position = transform.position;
		initialPositionX = position.x;
        userSlidePosition = userPositionGameObject.transform.position;
        initialUserPositionX = userSlidePosition.x;
		shift = 2.0f;
	}

	public void OnClickOpenClose(bool? forceOpen = null) {
        if (!gameObject.activeInHierarchy)
            return;
        // Forcing sets open to the opposite of the wanted state, so after the toggle below open
        // equals forceOpen. For example, true moves both objects left by shift.
        if (forceOpen.HasValue)
            open = !forceOpen.Value;
        
        if (open) {
			position.x = initialPositionX;
            userSlidePosition.x = initialUserPositionX;
		} else {
			position.x = initialPositionX - shift;
            userSlidePosition.x = initialUserPositionX - shift;
		}

		open = !open;

        // Forced changes jump straight into place, while clicks animate over 0.5 seconds.
        if (forceOpen.HasValue)
        {
            gameObject.transform.position = position;
            userPositionGameObject.transform.position = userSlidePosition;
        }
        else
        {
            iTween.MoveTo(gameObject, position, 0.5f);
            iTween.MoveTo(userPositionGameObject, userSlidePosition, 0.5f);
        }
	}

	public void OnClick_Up() {
		if (scrollRect) {
            // The canvas layout is rebuilt first so the push acts on the current content size.
            Canvas.ForceUpdateCanvases();
            scrollRect.velocity = 500.0f * Vector2.down;
		}
	}

	public void OnClick_Down() {
		if (scrollRect) {
            Canvas.ForceUpdateCanvases();
            scrollRect.velocity = 500.0f * Vector2.up;
		}
	}

	public void ActivateScroll(bool active)
	{
		if (scrollRect) {
			scrollRect.vertical = active;
		}
		chevronDown.SetActive(active);
		chevronUp.SetActive(active);
	}
}
