/*
 * Base for card views: face-down and hidden flags, redrawn by Refresh.
 */
using UnityEngine;

public abstract class ItemCard : MonoBehaviour {
	public bool reverse;
	public bool hidden;

	public abstract void Refresh();
}
