using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Breadcrumb of the monster creation flow: the steps up to the current screen, the current one in
/// bold.
/// </summary>
public class ArianeZone : MonoBehaviour
{
	private static readonly Type[] steps = new Type[]
	{
		typeof(StateSelectCreationMethod),
		typeof(StateTakePhoto),
		typeof(StateCropPhoto),
		typeof(StateMaskPhoto)
	};

	public Text textAriane;

	public void Refresh()
	{
		string trail = Local.Get((Scenario.instance.previousState == typeof(StateDetailMonster)) ? "ARIANE_EDIT" : "ARIANE_NEW");
		for (int i = 0; i < steps.Length; i++)
		{
			string name = Local.Get("ARIANE_" + steps[i].Name);
			if (steps[i] == StateMachine.state)
			{
				this.textAriane.text = trail + " > <b>" + name + "</b>";
				return;
			}
			trail += " > " + name;
		}
		this.textAriane.text = trail;
	}
}
