using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Damage text of StatePlay: moves from startPosition to target in delay seconds from startTime,
/// fading out, then deactivates itself so StatePlay's pool can reuse it.
/// </summary>
public class MoveTo : MonoBehaviour
{
	public Text text;

	public Vector3 target;

	public Vector3 startPosition;

	public float startTime;

	public float delay = 1f;

	public void Update()
	{
		float ratio = (this.delay > 0f) ? ((Time.time - this.startTime) / this.delay) : 1f;
		if (ratio >= 1f)
		{
			base.transform.position = this.target;
			base.gameObject.SetActive(false);
			return;
		}
		base.transform.position = Vector3.Lerp(this.startPosition, this.target, ratio);
		Color color = this.text.color;
		color.a = Mathf.Min(color.a, 1f - ratio);
		this.text.color = color;
	}
}
