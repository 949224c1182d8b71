/*
 * Shows modal dialogs on a front canvas through static calls. Awake copies the serialized prefabs
 * and canvas into static fields, so Send and SendLater only work once an instance has woken. Send
 * checks the request and instantiates the prefab for the type. It then wires the buttons to
 * destroy the dialog and run the caller's callbacks, and counts the dialog as open; DestroyDialog
 * lowers the count again. SendLater only queues a request, and Update on the instance sends one
 * queued request per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DYM_Dialog : MonoBehaviour {
	[SerializeField] RectTransform canvasFront;
	[SerializeField] DialogUI dialogMessagePrefab;
	[SerializeField] DialogUI dialogYesNoPrefab;
	[SerializeField] DialogUI dialogChestPrefab;
	[SerializeField] DialogUI dialogWaitPrefab;

	/// <summary>
	/// Count of dialogs built by Send and not yet destroyed through a button. Awake resets it to
	/// zero, and it never goes below zero.
	/// </summary>
	private static int nbOpenDialogs;
	public static int NbOpenDialogs { get { return nbOpenDialogs;} }

	private static RectTransform staticCanvasFront;
	private static DialogUI staticMessagePrefab;
	private static DialogUI staticYesNoPrefab;
	private static DialogUI staticChestPrefab;
	private static DialogUI staticWaitPrefab;

	/// <summary>
	/// Requests from SendLater wait here. The queue is shared by all instances, and Update drains
	/// it one request per frame.
	/// </summary>
	private static Queue<Msg> queue = new Queue<Msg>();

	private class Msg {
		public string message;
		public TYPE type;
		public DelegateButton delegateYes;
		public DelegateButton delegateNo;
	}

	public delegate void DelegateButton();
	public enum TYPE {
		MESSAGE,
		YES_NO,
		ACHIEVEMENT,
		CHEST,
		WAIT,
		COUNT
	}

	private void Awake() {
		staticMessagePrefab = dialogMessagePrefab;
		staticYesNoPrefab   = dialogYesNoPrefab;
		staticChestPrefab   = dialogChestPrefab;
		staticWaitPrefab    = dialogWaitPrefab;
		staticCanvasFront   = canvasFront;

		nbOpenDialogs = 0;
	}

	public static void SendLater(string message, TYPE type = TYPE.MESSAGE, DelegateButton delegateYes = null, DelegateButton delegateNo = null) {
		Msg msg = new Msg() { message = message, type = type, delegateYes = delegateYes, delegateNo = delegateNo };
		queue.Enqueue(msg);
	}

	/// <summary>
	/// Only one request is sent per frame, so three queued messages appear over three frames in a
	/// row.
	/// </summary>
	private void Update() {
		if (queue.Count > 0) {
			Msg msg = queue.Dequeue();
			Send(msg.message, msg.type, msg.delegateYes, msg.delegateNo);
		}
	}

	public static DialogUI Send(string message, TYPE type = TYPE.MESSAGE, DelegateButton delegateYes = null, DelegateButton delegateNo = null) {
		if (string.IsNullOrEmpty(message)) {
			Debug.LogError("Send Dialog : No message on dialog");
			return null;
		}

		// Rejects values cast from outside the declared range. COUNT only marks the end, so
		// (TYPE)5 and any negative value return null.
		if (type < 0 || type >= TYPE.COUNT) {
			Debug.LogError("Send Dialog : Invalid type");
			return null;
		}

		DialogUI dialogUI = null;
		switch (type) {
		case TYPE.MESSAGE:
			dialogUI = Instantiate<DialogUI>(staticMessagePrefab, staticCanvasFront);
			// Without an OK button the dialog is still shown and counted, but no listener is
			// attached to close it.
			if (dialogUI.buttonOK == null) {
				Debug.LogError("No OK button on dialog");
				break;
			}
			dialogUI.buttonOK.onClick.AddListener(() => DestroyDialog(dialogUI));
			break;

		case TYPE.WAIT:
			dialogUI = Instantiate<DialogUI>(staticWaitPrefab, staticCanvasFront);
			if (dialogUI.buttonOK == null) {
				Debug.LogError("No OK button on dialog");
				break;
			}
			dialogUI.buttonOK.onClick.AddListener(() => DestroyDialog(dialogUI));
			break;

		case TYPE.YES_NO:
			dialogUI = Instantiate<DialogUI>(staticYesNoPrefab, staticCanvasFront);
			if (dialogUI.buttonYes == null || dialogUI.buttonNo == null)
				break;
			dialogUI.buttonYes.onClick.AddListener(() => DestroyDialog(dialogUI));
			dialogUI.buttonNo .onClick.AddListener(() => DestroyDialog(dialogUI));

			// The caller's callbacks are added after the destroy listeners, so each button closes
			// the dialog and also runs its delegate.
			if (delegateYes != null)
				dialogUI.buttonYes.onClick.AddListener(() => delegateYes());
			if (delegateNo != null)
				dialogUI.buttonNo.onClick.AddListener(() => delegateNo());
			break;

		case TYPE.CHEST:
			dialogUI = Instantiate<DialogUI>(staticChestPrefab, staticCanvasFront);
			if (dialogUI.buttonYes == null || dialogUI.buttonNo == null)
				break;
			dialogUI.buttonYes.onClick.AddListener(() => DestroyDialog(dialogUI));
			dialogUI.buttonNo.onClick.AddListener(() => DestroyDialog(dialogUI));

			if (delegateYes != null)
				dialogUI.buttonYes.onClick.AddListener(() => delegateYes());
			if (delegateNo != null)
				dialogUI.buttonNo.onClick.AddListener(() => delegateNo());

			// The stored value is read as a percentage: 40 gives a fill of 0.4 and the label
			// "40%".
			int fiole = PlayerPrefs.GetInt("fiole", 0);
			dialogUI.imageFioleInside.fillAmount = fiole / 100.0f;
			dialogUI.textFiole.text = fiole + "%";
			break;

		// No prefab is used for this type, so dialogUI stays null and the null check below returns
		// null.
		case TYPE.ACHIEVEMENT:
			break;
		}

		if (dialogUI == null) {
			Debug.LogError("Dialog Info is null");
			return null;
		}

		if (dialogUI != null && dialogUI.window != null)
			iTween.PunchPosition(dialogUI.window, Vector3.up, 0.5f);
		dialogUI.message.text = message;
		// Only dialogs that were actually built are counted; the early returns leave the count
		// unchanged.
		++nbOpenDialogs;
		return dialogUI;
	}

	private static void DestroyDialog(DialogUI info) {
		Destroy(info.gameObject);
		if (nbOpenDialogs > 0)
			--nbOpenDialogs;
	}
}
