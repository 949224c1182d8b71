/*
 * Holds four numeric stats (strength, mana, defense, life) as Unity-serializable fields and
 * changes them in place: it adds to one stat or all of them, scales them, merges in another
 * weighted instance and applies equipment. The ATTRIBUTES enum picks a single stat for Get, Set
 * and Add; a value it does not match is ignored on write and reads back as 0. Somme is virtual so
 * a subclass can count extra points in the total, and ToJSON serializes through JsonUtility.
 */
using UnityEngine;

[System.Serializable]
public class Attributes
{
    [SerializeField]
    protected float _strength = 1;
    [SerializeField]
    protected float _mana = 1;
    [SerializeField]
    protected float _defense = 1;
    [SerializeField]
    protected float _life = 1;

    /// <summary>
    /// The field initializers of 1 run first, but this body overwrites them, so a parameterless
    /// instance starts with every stat at 0.
    /// </summary>
    public Attributes()
    {
        _strength = 0;
        _mana = 0;
        _defense = 0;
        _life = 0;
    }
    /// <summary>
    /// Copies the four stats from another instance; a null source gives all zeros instead of
    /// throwing.
    /// </summary>
    public Attributes(Attributes attributes)
    {

        if (attributes == null)
        {
            _strength = 0;
            _mana = 0;
            _defense = 0;
            _life = 0;
            return;
        }
        _strength = attributes._strength;
        _mana = attributes._mana;
        _defense = attributes._defense;
        _life = attributes._life;
    }
    public Attributes(float strength, float mana, float defense, float life)
    {
        _strength = strength;
        _mana = mana;
        _defense = defense;
        _life = life;

    }
    public float strength
    {
        get
        {
            return _strength;
        }
    }
    public float defense
    {
        get
        {
            return _defense;
        }
    }
    public float mana
    {
        get
        {
            return _mana;
        }
    }
    public float life
    {
        get
        {
            return _life;
        }
    }
    public void Set(float strength, float mana, float defense, float life)
    {
        _strength = strength;
        _mana = mana;
        _defense = defense;
        _life = life;

    }
    /// <summary>
    /// Scales every stat by the same factor, e.g. coef 1.5 turns strength 10 into 15.
    /// </summary>
    public void Multiply(float coef)
    {
        _strength *= coef;
        _mana *= coef;
        _defense *= coef;
        _life *= coef;
    }
    public void Add(float amount)
    {
        _strength += amount;
        _mana += amount;
        _defense += amount;
        _life += amount;
    }
    /// <summary>
    /// A type outside the four cases matches no branch and changes nothing.
    /// </summary>
    public void Add(ATTRIBUTES type, float value)
    {
        switch (type)
        {
            case ATTRIBUTES.STRENGTH:
                _strength += value;
                break;
            case ATTRIBUTES.MANA:
                _mana += value;
                break;
            case ATTRIBUTES.DEFENSE:
                _defense += value;
                break;
            case ATTRIBUTES.LIFE:
                _life += value;
                break;
        }
    }
    public void Add(float strength, float mana, float defense, float life)
    {
        _strength += strength;
        _mana += mana;
        _defense += defense;
        _life += life;
    }
    public virtual float Somme()
    {
        return _strength + _mana + _defense + _life;
    }
    public void Set(ATTRIBUTES attribute, float value)
    {
        switch (attribute)
        {
            case ATTRIBUTES.STRENGTH:
                _strength = value;
                break;
            case ATTRIBUTES.MANA:
                _mana = value;
                break;
            case ATTRIBUTES.DEFENSE:
                _defense = value;
                break;
            case ATTRIBUTES.LIFE:
                _life = value;
                break;

        }
    }
    /// <summary>
    /// Adds another instance scaled by coef, e.g. strength 10 plus a source strength of 4 at coef
    /// 0.5 gives 12; a null source changes nothing.
    /// </summary>
    public void Add(Attributes attributes, float coef)
    {
        if (attributes == null)
        {
            return;
        }
        _strength += attributes._strength * coef;
        _mana += attributes._mana * coef;
        _defense += attributes._defense * coef;
        _life += attributes._life * coef;
    }

    /// <summary>
    /// Returns 0 for any value that matches none of the four cases.
    /// </summary>
    public float Get(ATTRIBUTES attribute)
    {
        switch (attribute)
        {
            case ATTRIBUTES.STRENGTH:
                return _strength;
            case ATTRIBUTES.MANA:
                return _mana;
            case ATTRIBUTES.DEFENSE:
                return _defense;
            case ATTRIBUTES.LIFE:
                return _life;

        }
        return 0;
    }

    public virtual string ToJSON()
    {
        return JsonUtility.ToJson(this);
    }
    /// <summary>
    /// Each stat is rounded to a whole number and joined with colons in strength:mana:defense:life
    /// order, so 12.6, 3, 4.2, 8 prints as "13:3:4:8".
    /// </summary>
    public override string ToString()
    {
        return strength.ToString("0") + ":" + mana.ToString("0") + ":" + defense.ToString("0") + ":" + life.ToString("0");
    }

    /// <summary>
    /// Unique equipment multiplies each stat by the equipment's value and ignores bonus, e.g.
    /// strength 10 with 1.5 becomes 15; other equipment adds its value times bonus, e.g. 10 plus 2
    /// at bonus 1 becomes 12.
    /// </summary>
    public void Affect(Equipment equipment, float bonus=1)
    {
        if(equipment.IsUnique())
        {
            _strength *= equipment.attributes._strength;
            _mana *= equipment.attributes._mana;
            _defense *= equipment.attributes._defense;
            _life *= equipment.attributes._life;
        }
        else
        {
            _strength += equipment.attributes._strength * bonus;
            _mana += equipment.attributes._mana * bonus;
            _defense += equipment.attributes._defense * bonus;
            _life += equipment.attributes._life * bonus;
        }
    }
}
