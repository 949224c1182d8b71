using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings, opened from the menu: music, effects and the damage numbers of each side. Each
/// change is saved at once.
/// </summary>
public class StateSettings : StateProcess
{
	public Text textMusic;

	public Text textFX;

	public Text textDamagesPlayer;

	public Text textDamagesOpponent;

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.5f, 2f);
		this.Refresh();
	}

	public override void Exit()
	{
	}

	private void Refresh()
	{
		this.textMusic.text = Local.Get("MUSIC", OnOff(Settings.instance.music));
		this.textFX.text = Local.Get("EFFECTS", OnOff(Settings.instance.showFX));
		this.textDamagesPlayer.text = Local.Get("DAMAGES_PLAYER", OnOff(Settings.instance.showDamagesPlayer));
		this.textDamagesOpponent.text = Local.Get("DAMAGES_OPPONENT", OnOff(Settings.instance.showDamagesOpponent));
	}

	private static string OnOff(bool value)
	{
		return Local.Get(value ? "ON" : "OFF");
	}

	public void OnClick_Music()
	{
		Settings.instance.music = !Settings.instance.music;
		// Themes play during fights only: StatePlay starts the next one when music is on.
		if (!Settings.instance.music)
		{
			AudioService.instance.StopTheme();
		}
		this.Save();
	}

	public void OnClick_FX()
	{
		Settings.instance.showFX = !Settings.instance.showFX;
		this.Save();
	}

	public void OnClick_DamagesPlayer()
	{
		Settings.instance.showDamagesPlayer = !Settings.instance.showDamagesPlayer;
		this.Save();
	}

	public void OnClick_DamagesOpponent()
	{
		Settings.instance.showDamagesOpponent = !Settings.instance.showDamagesOpponent;
		this.Save();
	}

	private void Save()
	{
		Settings.instance.Save();
		this.Refresh();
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
