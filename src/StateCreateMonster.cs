using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Body editor of the in-app creation: each part starts from a preset shape of Resources
/// "shapes/PART/n", can take another preset or be drawn in StateDraw, and the monster is saved
/// from here. The part being edited is kept across the visits to StateDraw.
/// </summary>
public class StateCreateMonster : StateProcess
{
	public Transform monsterPosition;

	public InputField inputFieldName;

	public Text textMember;

	// The images of the preset buttons (OnClick_Shape n) of the selected part.
	public RawImage[] rawImageShapes = new RawImage[0];

	private const int NB_SHAPES = 3;

	private DYM_Monster monster;

	private GameObject monsterObject;

	private MEMBERS_TYPE selectedType = MEMBERS_TYPE.BODY;

	public static int GetNumberOfTextures(MEMBERS_TYPE type)
	{
		return type >= MEMBERS_TYPE.BODY && type <= MEMBERS_TYPE.LEGS ? NB_SHAPES : 0;
	}

	public static string GetTextureName(MEMBERS_TYPE type, int index)
	{
		return "shapes/" + type.ToString() + "/" + index;
	}

	/// <summary>
	/// The monster of the creation flow; a new one, with a new 16-character id (the length an
	/// invite link carries) and an empty body, when the flow has none yet.
	/// </summary>
	public static DYM_Monster GetScenarioMonster()
	{
		if (Scenario.instance.monster == null)
		{
			Scenario.instance.monster = new DYM_Monster(System.Guid.NewGuid().ToString("N").Substring(0, 16));
		}
		if (Scenario.instance.monster.body == null)
		{
			Scenario.instance.monster.body = new DYM_Body(Scenario.instance.monster);
		}
		return Scenario.instance.monster;
	}

	/// <summary>
	/// A new monster joins the user's monsters; it is saved and shown in its detail screen, and
	/// the creation flow ends.
	/// </summary>
	public static void SaveMonster(DYM_Monster monster, string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			monster.name = name;
		}
		if (string.IsNullOrEmpty(monster.name))
		{
			monster.name = "Monster " + (Data.user.GetNumberOfMonsters() + 1);
		}
		monster.avatar = null;
		if (Data.user.FindMonsterIndex(monster.id) < 0)
		{
			AchievementService.instance.Increment(Achievement.TYPE.NB_CREATED_MONSTERS);
		}
		Data.user.AddMonster(monster);
		monster.Save(true);
		StateMachine.SetState(typeof(StateDetailMonster), monster);
		Scenario.instance.Clear();
	}

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.6f, 2f);
		this.monster = GetScenarioMonster();
		if (this.monster.body.GetNumbeOfMembers() == 0)
		{
			this.monster.body.CreateRandomAspect();
		}
		// A name typed before drawing a part is kept on the way back.
		if (this.previousState != typeof(StateDraw))
		{
			this.inputFieldName.text = this.monster.name;
		}
		this.Refresh();
	}

	public override void Exit()
	{
		this.DestroyMonsterObject();
	}

	private void DestroyMonsterObject()
	{
		if (this.monsterObject != null)
		{
			UnityEngine.Object.Destroy(this.monsterObject);
		}
		this.monsterObject = null;
	}

	private void Refresh()
	{
		this.textMember.text = this.selectedType.ToString();
		for (int i = 0; i < this.rawImageShapes.Length; i++)
		{
			bool exists = i < GetNumberOfTextures(this.selectedType);
			this.rawImageShapes[i].gameObject.SetActive(exists);
			if (exists)
			{
				this.rawImageShapes[i].texture = Resources.Load<Texture2D>(GetTextureName(this.selectedType, i));
			}
		}
		this.DestroyMonsterObject();
		this.monsterObject = this.monster.Generate();
		if (this.monsterObject != null)
		{
			this.monsterObject.transform.SetParent(this.monsterPosition, false);
			this.monsterObject.transform.localPosition = Vector3.zero;
		}
	}

	public void OnClick_Member(int type)
	{
		this.selectedType = (MEMBERS_TYPE)type;
		this.Refresh();
	}

	/// <summary>
	/// The selected part takes a preset; its drawn files stay, so that a cancelled edit keeps them.
	/// </summary>
	public void OnClick_Shape(int index)
	{
		DYM_Member member = this.monster.body.FindMember(this.selectedType);
		member.assetFilename = GetTextureName(this.selectedType, index);
		member.mesh = null;
		this.monster.avatar = null;
		this.Refresh();
	}

	public void OnClick_Draw()
	{
		StateMachine.SetState(typeof(StateDraw), this.selectedType);
	}

	public void OnClick_Save()
	{
		SaveMonster(this.monster, this.inputFieldName.text);
	}

	public void OnClick_Back()
	{
		StateMachine.SetState(typeof(StateSelectCreationMethod));
	}

	public void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			this.OnClick_Back();
		}
	}
}
