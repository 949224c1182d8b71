/*
 * Models equipment whose four attributes (strength, mana, defense and life) decide its type and
 * category. GetRandom builds loot for a zone. It takes a category or draws one from luck, draws a
 * type from that category's pool, then fills only the attributes the type flags, scaled by zone.
 * Unique types get fixed values through SetUnique instead. Add and UpdateCategory keep type and
 * category in step with which attributes are positive, while Compare, GetBonus, GetName and
 * GetDescription read the result.
 */
using System;
using UnityEngine;

[Serializable]
public class Equipment : Item
{	
	
	/// <summary>
	/// This is private but serialized, so JsonUtility and the inspector persist it. It is written
	/// only by the constructors, SetType and UpdateCategory.
	/// </summary>
	[SerializeField]
	EQUIPMENT_TYPE _type;

	public enum MEMBERS_TYPE
	{
		ARMS,
		BODY,
		HEAD,
		LEGS
	}

	public global::MEMBERS_TYPE member;

	private static readonly EQUIPMENT_TYPE[] NORMAL_OBJECTIF = {EQUIPMENT_TYPE.BRUTE, EQUIPMENT_TYPE.MAGICIAN, EQUIPMENT_TYPE.PROTECTOR, EQUIPMENT_TYPE.FARMER};

	private static readonly EQUIPMENT_TYPE[] RARE_OBJECTIF = {
		EQUIPMENT_TYPE.ATTACKER,
		EQUIPMENT_TYPE.KNIGHT,
		EQUIPMENT_TYPE.MONK,
		EQUIPMENT_TYPE.BARBARIAN,
		EQUIPMENT_TYPE.PRIEST,
		EQUIPMENT_TYPE.TANK

	};

	private static readonly EQUIPMENT_TYPE[] LEGENDARY_OBJECTIF = {
		EQUIPMENT_TYPE.PALADIN,
		EQUIPMENT_TYPE.BERSERKER,
		EQUIPMENT_TYPE.KING,
		EQUIPMENT_TYPE.SORCERER
	};

	public EQUIPMENT_TYPE type
	{
		get
		{
			return _type;
		}
	}

	/// <summary>
	/// Unique types occupy the integer values 17 to 36. GetRandom draws from exactly this span, and
	/// SetUnique rejects anything outside it.
	/// </summary>
	public bool IsUnique()
	{
		return ((int) type > 16 && (int) type < 37);
	}

	public Attributes attributes;

	public string ToJSON()
	{
		return UnityEngine.JsonUtility.ToJson(this);
	}

	public Equipment()
	{
		attributes = new Attributes();
		this._type = EQUIPMENT_TYPE.INVALID;
	}

	/// <summary>
	/// The copy gets a new Attributes object built from the source's, not the same reference.
	/// </summary>
	public Equipment(Equipment equipment) : base(equipment)
	{		
		attributes = new Attributes(equipment.attributes);
		this._type = equipment._type;
		this.member = equipment.member;
	}

	/// <summary>
	/// Every retyping passes through here, so it also restamps spawnTime with the current
	/// Time.time.
	/// </summary>
	public void SetType(EQUIPMENT_TYPE type)
	{
		this._type = type;
		this.spawnTime = Time.time;
	}

	/// <summary>
	/// Rebuilds _type as a bit mask of the positive attributes (strength 1, mana 2, defense 4, life
	/// 8). Category becomes their count minus one. Example: strength 3 and life 2 give type 1|8 = 9
	/// and category 2-1 = 1. With no positive attribute, the category value is -1. _type is
	/// assigned directly, so spawnTime is left as it was.
	/// </summary>
	public void UpdateCategory(){
		this._type = (EQUIPMENT_TYPE)((this.attributes.strength > 0 ? 1 : 0) | (this.attributes.mana > 0 ? 2 : 0) | (this.attributes.defense > 0 ? 4 : 0) | (this.attributes.life > 0 ? 8 : 0));
		this.category = (ITEM_CATEGORY)(
			(this.attributes.strength > 0 ? 1 : 0) +
			(this.attributes.mana > 0 ? 1 : 0) +
			(this.attributes.defense > 0 ? 1 : 0) +
			(this.attributes.life > 0 ? 1 : 0) - 1);
	}
	
	public static Equipment GetRandom(int zone, float luck, ITEM_CATEGORY category = ITEM_CATEGORY.INVALID)
	{
		// Integer division, so zones 0 to 2 share scale 0, and so on. This scale multiplies both
		// bounds of every drawn attribute.
		zone = zone / 3;
		Equipment equipment = new Equipment();
		equipment.isNew = true;

		if (category == ITEM_CATEGORY.INVALID)
		{
			equipment.category = GetRandomCategory(luck);
		}
		else
		{
			equipment.category = category;
		}
		// The int overload of Random.Range excludes its maximum, so this picks member 0 to 3.
		// Unique types with a case in SetUnique overwrite it.
		equipment.member = (global::MEMBERS_TYPE)UnityEngine.Random.Range(0, 4); 
		EQUIPMENT_TYPE chosenType = (EQUIPMENT_TYPE)0;

		// This range applies only if the category matches no case below; the type then stays 0.
		float minRange = 0.25f; 
		float maxRange = 1.0f;

		switch (equipment.category)
		{
		case ITEM_CATEGORY.NORMAL:
			chosenType = NORMAL_OBJECTIF[UnityEngine.Random.Range(0, NORMAL_OBJECTIF.Length)];
			minRange = 0.1f;
			maxRange = 0.6f;
			break;
		case ITEM_CATEGORY.RARE:
			chosenType = RARE_OBJECTIF[UnityEngine.Random.Range(0, RARE_OBJECTIF.Length)];
			minRange = 0.2f;
			maxRange = 0.3f;
			break;
		case ITEM_CATEGORY.LEGENDARY:
			chosenType = LEGENDARY_OBJECTIF[UnityEngine.Random.Range(0, LEGENDARY_OBJECTIF.Length)];
			minRange = 0.3f;
			maxRange = 0.5f;
			break;
		case ITEM_CATEGORY.UNIQUE:
			// Draws 17 to 36 inclusive. It returns early because SetUnique sets fixed attributes
			// and member, skipping the zone scaling.
			chosenType = (EQUIPMENT_TYPE)UnityEngine.Random.Range(17, 37);
			equipment.SetUnique(chosenType);
			return equipment;
		case ITEM_CATEGORY.NORRIS:
			chosenType = EQUIPMENT_TYPE.CHUCK_NORRIS;
			minRange = 0.5f;
			maxRange = 1.0f;
			break;
		}
		equipment.SetType(chosenType);
		
		// Used only as a holder for four floats, all starting at zero; components whose flag the
		// type lacks stay zero.
		Quaternion multiplicatorValue = new Quaternion();

		// Each flag tested with bitwise AND enables one component. Example: zone 10 becomes 3, and
		// NORMAL gives bounds (int)(0.3)+1 = 1 and (int)(1.8)+1 = 2. Since the maximum is
		// exclusive, the draw is always 1.
		if ((chosenType & EQUIPMENT_TYPE.BRUTE) != 0) {
			multiplicatorValue.x = UnityEngine.Random.Range((int)(zone * minRange) + 1, (int)(zone * maxRange) + 1);
		}
		if ((chosenType & EQUIPMENT_TYPE.MAGICIAN) != 0) {
			multiplicatorValue.y = UnityEngine.Random.Range((int)(zone * minRange) + 1, (int)(zone * maxRange) + 1);
		}
		if ((chosenType & EQUIPMENT_TYPE.PROTECTOR) != 0) {
			multiplicatorValue.z = UnityEngine.Random.Range((int)(zone * minRange) + 1, (int)(zone * maxRange) + 1);
		}
		if ((chosenType & EQUIPMENT_TYPE.FARMER) != 0) {
			multiplicatorValue.w = UnityEngine.Random.Range((int)(zone * minRange) + 1, (int)(zone * maxRange) + 1);
		}
		
		// Components are passed as x, y, z, w, following the BRUTE, MAGICIAN, PROTECTOR, FARMER
		// tests above.
		equipment.attributes.Set(multiplicatorValue.x, multiplicatorValue.y, multiplicatorValue.z, multiplicatorValue.w);

		return equipment;
	}

	public override string ToString()
	{
		// Prints the type then strength, mana, defense and life, e.g. "BRUTE:2+0+0+0".
		return type.ToString() + ":" + attributes.strength + "+" + attributes.mana + "+" + attributes.defense + "+" + attributes.life;
	}

	/// <summary>
	/// Returns a new Attributes on each call for normal, rare, legendary and CHUCK_NORRIS types.
	/// Any other type, including unique ones and INVALID, yields null, so callers must check.
	/// </summary>
	public static Attributes GetBonus(EQUIPMENT_TYPE equipmentType){
		switch( equipmentType ){
			
			// BRUTE + PROTECTOR + FARMER
		case EQUIPMENT_TYPE.BRUTE:
			return new Attributes( 0.1f, 0.0f, 0.2f, 0.4f );
			// MAGICIEN + PROTECTOR + FARMER
		case EQUIPMENT_TYPE.MAGICIAN:
			return new Attributes( 0.0f, 0.1f, 0.2f, 0.4f );
		case EQUIPMENT_TYPE.PROTECTOR:
			return new Attributes( 0.5f, 0.5f, 0.0f, 0.4f );
		case EQUIPMENT_TYPE.FARMER:
			return new Attributes( 0.5f, 0.5f, 0.4f, 0.2f );
		case EQUIPMENT_TYPE.ATTACKER:
			return new Attributes( 0.5f, 0.5f, 0.2f, 0.2f );
		case EQUIPMENT_TYPE.KNIGHT:
			return new Attributes( 0.6f, 0.0f, 0.1f, 0.5f );
		case EQUIPMENT_TYPE.MONK:
			return new Attributes( 0.0f, 0.6f, 0.1f, 0.5f );
		case EQUIPMENT_TYPE.BARBARIAN:
			return new Attributes( 0.4f, 0.0f, 0.1f, 0.7f );
		case EQUIPMENT_TYPE.PRIEST:
			return new Attributes( 0.0f, 0.4f, 0.1f, 0.7f );
		case EQUIPMENT_TYPE.TANK:
			return new Attributes( 0.4f, 0.4f, 0.1f, 0.1f );
		case EQUIPMENT_TYPE.PALADIN:
			return new Attributes( 0.5f, 0.8f, 0.0f, 0.6f );
		case EQUIPMENT_TYPE.BERSERKER:
			return new Attributes( 0.8f, 0.5f, 0.8f, 0.1f );
		case EQUIPMENT_TYPE.KING:
			return new Attributes( 1.0f, 0.0f, 0.7f, 0.6f );
		case EQUIPMENT_TYPE.SORCERER:
			return new Attributes( 0.0f, 0.8f, 0.6f, 0.7f );
		case EQUIPMENT_TYPE.CHUCK_NORRIS:
			return new Attributes( 2.0f, 2.0f, 2.0f, 2.0f );
			// defaut
		default:
			return null;
		}
	}

	/// <summary>
	/// Scores both items as a weighted sum, with autoPlayRatio x weighing strength, y defense, z
	/// mana and w life. It returns 1 if newEquipment scores higher, -1 if lower and 0 on a tie.
	/// Example: ratio (1,0,0,0) compares strength alone, so 4 against 3 returns 1. Game.instance
	/// must exist.
	/// </summary>
	public int Compare( Equipment newEquipment  ){
		float newValue = newEquipment.attributes.strength * Game.instance.autoPlayRatio.x +
			newEquipment.attributes.mana * Game.instance.autoPlayRatio.z +
			newEquipment.attributes.life * Game.instance.autoPlayRatio.w +
			newEquipment.attributes.defense * Game.instance.autoPlayRatio.y;
		
		float oldValue = this.attributes.strength * Game.instance.autoPlayRatio.x +
			this.attributes.mana * Game.instance.autoPlayRatio.z +
			this.attributes.life * Game.instance.autoPlayRatio.w +
			this.attributes.defense * Game.instance.autoPlayRatio.y;
		
		// betters...
		if( newValue > oldValue ){
			return 1;
		}
		
		// worstest
		if( newValue < oldValue ){
			return -1;
		}
		
		// not better not worsest
		return 0;
	}

	private void SetUnique(EQUIPMENT_TYPE type)
	{
		// The same 17 to 36 span as IsUnique; outside it the item is left untouched, not even
		// retyped.
		if ( (int) type <= 16 || (int) type >= 37 )
		{
			return;
		}
		this.SetType(type);
		switch (type)
		{
		case EQUIPMENT_TYPE.UNIQUE_ACHILLE:
			this.attributes.Set(1.1f, 1.1f, 1.1f, 1.1f);
			this.member = global::MEMBERS_TYPE.BODY;
			break;
		case EQUIPMENT_TYPE.UNIQUE_AZOTH:
			this.attributes.Set(2.2f, 1.2f, 1.0f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_BALMUNG:
			this.attributes.Set(1.0f, 3.0f, 1.2f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_BLUTGANG:
			this.attributes.Set(1.7f, 1.2f, 1.0f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_DURANDAL:
			this.attributes.Set(1.2f, 1.0f, 1.0f, 5.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_EXCALIBUR:
			this.attributes.Set(3.3f, 1.1f, 2.2f, 1.8f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_GALAAD:
			this.attributes.Set(1.0f, 10.0f, 1.0f, 1.1f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_GUNGNIR:
			this.attributes.Set(1.1f, 2.0f, 1.0f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		case EQUIPMENT_TYPE.UNIQUE_HERMES:
			this.attributes.Set(1.4f, 1.0f, 3.2f, 2.4f);
			this.member = global::MEMBERS_TYPE.LEGS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_KAVACHA:
			this.attributes.Set(1.0f, 1.0f, 5.2f, 2.1f);
			this.member = global::MEMBERS_TYPE.BODY;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_KUNEE:
			this.attributes.Set(2.6f, 1.0f, 1.0f, 2.2f);
			this.member = global::MEMBERS_TYPE.HEAD;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_MASAMUNE:
			this.attributes.Set(3.0f, 1.0f, 2.2f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_MJOLLNIR:
			this.attributes.Set(2.8f, 1.0f, 2.2f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_OMPHALOS:
			this.attributes.Set(1.1f, 1.0f, 1.1f, 3.6f);
			this.member = global::MEMBERS_TYPE.BODY;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_PARASHU:
			this.attributes.Set(2.6f, 1.0f, 1.0f, 2.1f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_ROSTAM:
			this.attributes.Set(2.3f, 1.1f, 1.1f, 1.8f);
			this.member = global::MEMBERS_TYPE.HEAD;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_ASCALON:
			this.attributes.Set(1.2f, 1.0f, 1.2f, 1.0f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_THYRSE:
			this.attributes.Set(2.1f, 1.0f, 1.0f, 2.2f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_VIDAR:
			this.attributes.Set(2.0f, 2.0f, 1.0f, 1.0f);
			this.member = global::MEMBERS_TYPE.LEGS;
			break;
		
		case EQUIPMENT_TYPE.UNIQUE_ANGURVADEL:
			this.attributes.Set(1.0f, 5.0f, 1.2f, 1.2f);
			this.member = global::MEMBERS_TYPE.ARMS;
			break;
		}
	}




	/// <summary>
	/// Add the specified type and value to the equipment's attributes list.
	/// If the attribute was not already present in this equipment, then recalculate the category
	/// </summary>
	/// <param name="type">Attributes type.</param>
	/// <param name="value">Value.</param>
	public void Add( ATTRIBUTES type, float value ){
		// A unique item keeps its fixed type however its attributes change. Otherwise an attribute
		// already above zero already has its bit set, so only an attribute that was zero or below
		// calls for UpdateCategory.
		if (this.category == ITEM_CATEGORY.UNIQUE || this.attributes.Get(type) > 0) {
			this.attributes.Add (type, value);
		} else {
			this.attributes.Add(type, value);
			// a new stats appears, so refresh the type and category
			this.UpdateCategory();
		}
	}

	public override string GetName()
	{
		// The enum name is the translation key. Local.Get falls back to the key itself, so an
		// untranslated type shows its raw name.
		return Local.Get(this.type.ToString());
	}

	public override string GetDescription()
	{
		string description = string.Empty;
		if (this.IsUnique())
		{
			// Unique values act as multipliers: only those above 1 are listed, formatted as
			// percentages. For example, 1.1 shows as "110%" and a neutral 1.0 is hidden.
			if (this.attributes.strength > 1f)
			{
				// The newline is added only after a first entry, so there is no leading or
				// trailing break.
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#8e7308>" + this.attributes.strength.ToString("0%") + " STR</color>";
			}
			if (this.attributes.mana > 1f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#1b0863>" + this.attributes.mana.ToString("0%") + " MANA</color>";
			}
			if (this.attributes.defense > 1f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#388012>" + this.attributes.defense.ToString("0%") + " DEF</color>";
			}
			if (this.attributes.life > 1f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#80001b>" + this.attributes.life.ToString("0%") + " LIFE</color>";
			}
		}
		else
		{
			// Regular items list every positive attribute as a plus-prefixed raw number, e.g. "+3
			// STR", in the same colors as the unique branch.
			if (this.attributes.strength > 0f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#8e7308>+" + this.attributes.strength + " STR</color>";
			}
			if (this.attributes.mana > 0f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#1b0863>+" + this.attributes.mana + " MANA</color>";
			}
			if (this.attributes.defense > 0f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#388012>+" + this.attributes.defense + " DEF</color>";
			}
			if (this.attributes.life > 0f)
			{
				if (description.Length > 0)
				{
					description = description + "\n";
				}
				description = description + "<color=#80001b>+" + this.attributes.life + " LIFE</color>";
			}
		}
		return description;
	}
}
