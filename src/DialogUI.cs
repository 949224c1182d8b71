using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog built by DYM_Dialog.Send from one of its prefabs. DYM_Dialog wires the buttons: each one
/// closes the dialog, then calls the caller's delegate.
/// </summary>
public class DialogUI : MonoBehaviour
{
	public Text message;

	public Button buttonOK;

	public Button buttonYes;

	public Button buttonNo;

	public GameObject window;

	// The chest's "fiole" gauge, filled from the "fiole" PlayerPrefs value.
	public Image imageFioleInside;

	public Text textFiole;

	private bool closeRequested;

	/// <summary>
	/// Closes the dialog as its OK button does. Sign-in callbacks call it from other threads, so the
	/// dialog only closes on its next Update.
	/// </summary>
	public void Close()
	{
		this.closeRequested = true;
	}

	public void Update()
	{
		if (this.closeRequested)
		{
			this.closeRequested = false;
			if (this.buttonOK != null)
			{
				this.buttonOK.onClick.Invoke();
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}

	public void OnClick_OK()
	{
		this.buttonOK.onClick.Invoke();
	}

	public void OnClick_Yes()
	{
		this.buttonYes.onClick.Invoke();
	}

	public void OnClick_No()
	{
		this.buttonNo.onClick.Invoke();
	}
}
