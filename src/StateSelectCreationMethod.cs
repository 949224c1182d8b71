/*
 * Screen where the user picks photo-based or in-app monster creation. It records the state to
 * return to on cancel and resets the monster's body when the chosen method differs from the body's
 * current kind.
 */
using UnityEngine;

public class StateSelectCreationMethod : StateProcess
{
	public ArianeZone arianeZone;

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.6f, 2f);
		// Keeps the first recorded return state, so cancelling later goes back to where the
		// creation flow began.
		if (Scenario.instance.previousState == null)
		{
			Scenario.instance.previousState = this.previousState;
		}
		this.arianeZone.Refresh();
	}

	public override void Exit()
	{
	}

	public void OnClick_Photo()
	{
		Scenario scenario = Scenario.instance;
		// The photo path resets bodies that lack a FULL_BODY member, and OnClick_InApp resets
		// those that have one. Switching method discards the other method's body and avatar.
		if (scenario.monster != null && scenario.monster.body != null && scenario.monster.body.FindMember(MEMBERS_TYPE.FULL_BODY) == null)
		{
			scenario.monster.body.Reset();
			scenario.monster.avatar = null;
		}
		StateMachine.SetState(typeof(StateTakePhoto));
	}

	public void OnClick_InApp()
	{
		Scenario scenario = Scenario.instance;
		if (scenario.monster != null && scenario.monster.body != null && scenario.monster.body.FindMember(MEMBERS_TYPE.FULL_BODY) != null)
		{
			scenario.monster.body.Reset();
			scenario.monster.avatar = null;
		}
		StateMachine.SetState(typeof(StateCreateMonster));
	}

	public void OnClickCancel()
	{
		// With no monster in progress there is nothing to lose, so the menu opens without asking.
		if (Scenario.instance.monster == null)
		{
			StateMachine.SetState(typeof(StateMenu));
		}
		else
		{
			DYM_Dialog.Send((Scenario.instance.previousState != typeof(StateDetailMonster)) ? Local.Get("Cancel your monster?") : Local.Get("Cancel your edition?"), DYM_Dialog.TYPE.YES_NO, delegate()
			{
				if (Scenario.instance.previousState == typeof(StateDetailMonster))
				{
					Scenario.instance.monster.body.Reset();
					Scenario.instance.monster.Load();
				}
				StateMachine.SetState(Scenario.instance.previousState);
				Scenario.instance.Clear();
			});
		}
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.OnClickCancel();
		}
	}
}
