/*
 * Shows a tutorial hand, either dragging between two points or tapping a button, with a caption.
 * The static current field permits one hand at a time: Create returns null while one exists, and
 * Close or a touch clears it. Update loops the chosen animation and destroys the hand on any touch
 * more than one second after creation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HandMoveTo : MonoBehaviour {
  public Sprite handOpen;
  public Sprite handGrab;
  public Sprite handFinger;
  public Sprite handClick;
  public Image image;
  public Text text;

  private static HandMoveTo current = null;
  private float startTime = -1;
  public enum TUTO_TYPE { MOVE_HAND, CLIC_BUTTON, COUNT };
  public TUTO_TYPE type;

  // animation
  private Vector3 origin;
  private Vector3 destination;
  /// <summary>
  /// DELAY_MOVE is the cycle length in seconds. DELAY_TOTAL and DELAY_GRAB are fractions of that
  /// cycle, so the open-hand return takes 0.6 s.
  /// </summary>
  private const float DELAY_TOTAL = 1.0f;
  private const float DELAY_MOVE = 2.0f;
  private const float DELAY_GRAB = DELAY_TOTAL * 0.3f;

  public static bool IsReady()
  {
    return current == null;
  }

  public static void Close()
  {
    if (current != null)
    {
      Destroy(current.gameObject);
      current = null;
    }
  }

  public static HandMoveTo Create(float up, Vector3 origin, string text)
  {
    if (current != null)
      return null;
    // Game.instance must provide the prefab and the front canvas.
    HandMoveTo hand = Instantiate<HandMoveTo>(Game.instance.handMoveToPrefab, Game.instance.frontCanvas.transform);
    hand.type = HandMoveTo.TUTO_TYPE.CLIC_BUTTON;
    hand.origin = origin;
    hand.image.transform.position = origin;
    hand.startTime = Time.time;
    hand.text.text = text;
    hand.text.transform.parent.position += up * Vector3.up;
    hand.transform.localScale = Vector3.one;
    // The hand pops in from five times its size while rising four units into place.
    iTween.ScaleFrom(hand.image.gameObject, Vector3.one * 5.0f, 1.0f);
    iTween.MoveFrom(hand.image.gameObject, hand.image.transform.position + Vector3.down * 4.0f, 1.0f);
    current = hand;
    return hand;
  }

  public static HandMoveTo Create(float up, Vector3 origin, Vector3 destination, string text)
  {
    if (current != null)
      return null;
    HandMoveTo hand = Instantiate<HandMoveTo>(Game.instance.handMoveToPrefab, Game.instance.frontCanvas.transform);
    hand.type = TUTO_TYPE.MOVE_HAND;
    hand.origin = origin;
    hand.destination = destination;
    hand.startTime = Time.time;
    hand.text.text = text;
    hand.text.transform.parent.position += up * Vector3.up;
    iTween.ScaleFrom(hand.image.gameObject, Vector3.one * 5.0f, 1.0f);
    current = hand;
    return hand;
  }

  // Update is called once per frame
  void Update() {
    // Clearing current lets the next Create call succeed.
    if (InputInterface.touchCount() > 0 && Time.time > startTime + 1.0f)
    {
      current = null;
      Destroy(gameObject);
      return;
    }

    if (type == TUTO_TYPE.MOVE_HAND)
    {
      // Phase in [0,1). At time 2.3 the phase is 0.15, which falls in the first phase, so the open
      // hand sits halfway back toward origin.
      float t = Time.time % DELAY_MOVE / DELAY_MOVE;
      if (t < DELAY_GRAB)
      {
        image.sprite = handOpen;
        t /= DELAY_GRAB;
        image.transform.position = Vector3.Lerp(destination, origin, t);
      }
      else
      {
        image.sprite = handGrab;
        t = (t - DELAY_GRAB) / (DELAY_TOTAL - DELAY_GRAB);
        image.transform.position = Vector3.Lerp(origin, destination, t);
      }
    }
    else if (type == TUTO_TYPE.CLIC_BUTTON)
    {
      // A 0.6 s blink: the click sprite shows for the first half and the finger sprite for the
      // second.
      float t = Time.time % 0.6f / 0.6f;
      if (t > 0.5f)
      {
        image.sprite = handFinger;
      }
      else
      {
        image.sprite = handClick;
      }
    }
  }
}
