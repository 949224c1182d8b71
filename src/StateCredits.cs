using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Credits, opened from the menu; back returns to the menu.
/// </summary>
public class StateCredits : StateProcess
{
	public Text textCredits;

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.5f, 2f);
		this.textCredits.text = Local.Get("CREDITS");
	}

	public override void Exit()
	{
	}

	public void OnClick_Back()
	{
		StateMachine.SetState(typeof(StateMenu));
	}

	public void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			this.OnClick_Back();
		}
	}
}
