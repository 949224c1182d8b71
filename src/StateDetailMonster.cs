using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail of one monster, given as extra: its name, zones and attributes. Play goes through
/// StateLoad to StatePlay, edit enters the creation flow on this monster, invite sends a friend its
/// link, back returns to the menu.
/// </summary>
public class StateDetailMonster : StateProcess
{
	public Text textName;

	public Text textZone;

	public Text textLevel;

	public Text textStrength;

	public Text textMana;

	public Text textDefense;

	public Text textLife;

	public Transform monsterPosition;

	private DYM_Monster monster;

	private GameObject monsterObject;

	private FightAnimator fightAnimator;

	public override void Init()
	{
		this.monster = (this.extra as DYM_Monster);
		// A cancel in StateSelectCreationMethod comes back without extra; the edited monster is
		// still in Scenario then, as Scenario is cleared after the switch.
		if (this.monster == null)
		{
			this.monster = Scenario.instance.monster;
		}
		if (this.monster == null)
		{
			Debug.LogError("Invalid or NULL extra Monster");
			StateMachine.SetState(typeof(StateMenu));
			return;
		}
		BackgroundService.instance.SetBackground(0, 0.5f, 2f);
		this.textName.text = this.monster.name;
		this.textZone.text = Local.Get("ZONES", this.monster.currentZone.ToString(), this.monster.maxZone.ToString());
		this.textLevel.text = Local.Get("LEVEL", this.monster.attributes.level.ToString());
		this.textStrength.text = Local.Get("Strength") + " : " + this.monster.attributes.strength.ToString("0");
		this.textMana.text = Local.Get("Mana") + " : " + this.monster.attributes.mana.ToString("0");
		this.textDefense.text = Local.Get("Defense") + " : " + this.monster.attributes.defense.ToString("0");
		this.textLife.text = Local.Get("Life") + " : " + this.monster.attributes.life.ToString("0");
		this.monsterObject = this.monster.Generate();
		if (this.monsterObject != null)
		{
			this.monsterObject.transform.SetParent(this.monsterPosition, false);
			this.monsterObject.transform.localPosition = Vector3.zero;
			this.fightAnimator = this.monsterObject.GetComponent<FightAnimator>();
		}
	}

	public override void Exit()
	{
		if (this.monsterObject != null)
		{
			UnityEngine.Object.Destroy(this.monsterObject);
		}
		this.monsterObject = null;
		this.fightAnimator = null;
	}

	public void OnClick_Play()
	{
		StateMachine.SetState(typeof(StateLoad), this.monster);
	}

	public void OnClick_Edit()
	{
		// The creation flow edits this monster in place; its cancel handlers reload it and come
		// back here.
		Scenario.instance.Clear();
		Scenario.instance.monster = this.monster;
		StateMachine.SetState(typeof(StateSelectCreationMethod));
	}

	public void OnClick_Invite()
	{
		PushInterface.instance.SendInvite(this.monster);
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
		if (InputInterface.ClicDown() && this.fightAnimator != null)
		{
			this.fightAnimator.PlayRandomAttack();
		}
	}
}
