/*
 * Acts as a pass-through state: Init casts the extra payload to a monster and forwards it to the
 * play state, or falls back to the menu.
 */
using UnityEngine;

public class StateLoad : StateProcess
{
	DYM_Monster monster;

	public override void Init ()
	{
		monster = extra as DYM_Monster;
		if(monster == null) {
			Debug.LogError("Invalid or NULL extra Monster");
			StateMachine.SetState(typeof(StateMenu));
			return;
		}
	
		StateMachine.SetState(typeof(StatePlay), monster);
	}

	public void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
		}
	}

	public override void Exit ()
	{
	
	}
}
