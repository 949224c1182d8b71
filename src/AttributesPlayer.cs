/*
 * Extends the stat block with player progression: a level, accumulated xp, and unspent points that
 * Somme counts in the total. The level setter derives the xp bounds of the current level and the
 * cap on each gain, and the constructors that set a level go through it. WinXP adds capped xp,
 * grants one point when a level is gained, and in autoplay spends points through
 * AutoPlayAffectAttributes. Reset refunds every stat point above 1 into pointsToDistribute.
 */
using UnityEngine;

[System.Serializable]
public class AttributesPlayer :Attributes
{
    public int pointsToDistribute;
    [SerializeField]
    public ff xp;


    [SerializeField]
    private int _level;
    /// <summary>
    /// These three are private and not marked SerializeField, so JsonUtility leaves them out; only
    /// the level setter fills them.
    /// </summary>
    private ff threshold_xp;
    private ff previous_xp;
    private ff next_xp;

    public AttributesPlayer():base()
    {
        _strength = 1;
        _mana = 1;
        _defense = 1;
        _life = 1;
        level=1;
        pointsToDistribute = 0;
        xp=0;
    }
    public AttributesPlayer(float strength, float mana, float defense, float life)
    {
        _strength = strength;
        _mana = mana;
        _defense = defense;
        _life = life;
        pointsToDistribute = 0;
        // With all stats at 1 and no points, Somme is 4 and the level is 1; stats 5, 2, 3, 2 give
        // level 9.
        level = (int)Somme() - 3;
        xp = 0;
    }
    /// <summary>
    /// Worked example with distribute 20 and random false: life 5, defense 3, mana 2, strength
    /// 20-5-3-2 = 10. Somme is then 20, so strength grows by 3 + 20 - 20 to 13, the total is 23 and
    /// level is 20. Each stat is floored at 1 before the final adjustment brings the total to
    /// distribute + 3.
    /// </summary>
    public AttributesPlayer(float distribute, bool random=true)
    {
        if (random)
        {
            _life = (int)(distribute * Random.Range(0.2f, 0.3f));
        }
        else
        {
            _life = (int)(distribute * 0.25f);
        }
        _defense = (int)(distribute * 0.15f);
        _mana = (int)(distribute * 0.1f);

        _strength = distribute - _life - _defense - _mana;
        if (_strength < 1)
        {
            _strength = 1;
        }
        if (_mana < 1)
        {
            _mana = 1;
        }
        if (_defense < 1)
        {
            _defense = 1;
        }
        if (_life < 1)
        {
            _life = 1;
        }
        // Cleared before Somme is read, because Somme includes unspent points.
        pointsToDistribute = 0;
        _strength += 3 + distribute - Somme();
        level = (int)distribute;
        // Starting xp equals the lower bound of the level, so progress in the level begins at
        // zero.
        xp = GetXP(level);
    }
    public AttributesPlayer(AttributesPlayer attributes) : base(attributes)
    {
        if (attributes == null)
        {
            _strength = 0;
            _mana = 0;
            _defense = 0;
            _life = 0;
            pointsToDistribute = 0;
            return;
        }
        _strength = attributes._strength;
        _mana = attributes._mana;
        _defense = attributes._defense;
        _life = attributes._life;
        pointsToDistribute = attributes.pointsToDistribute;
        level = attributes.level;
        xp = attributes.xp;
    }

    public int level
    {
        get
        {
            return _level;
        }
        set
        {
            _level = value;
            previous_xp = GetXP(_level);
            next_xp = GetXP(_level + 1);
            // Dividing the level's xp span by 3.9 caps each gain. Starting from the lower bound,
            // at least four gains are needed to level up, since three capped gains cover only
            // about 77% of the span.
            threshold_xp = (next_xp - previous_xp) / 3.9f;
        }
    }

    public override string ToJSON()
    {
        return JsonUtility.ToJson(this);
    }
    public override float Somme()
    {
        return _strength + _mana + _defense + _life + this.pointsToDistribute;
    }

    public void Reset()
    {
        // Somme is taken before the stats drop to 1, so everything above 1 per stat plus the
        // points already unspent is refunded; strength 13, mana 2, defense 3, life 5 with 0 points
        // gives 19 points, and the total stays 23.
        this.pointsToDistribute = (int)Somme() - 4;
        _strength = 1;
        _mana = 1;
        _defense = 1;
        _life = 1;
    }

    public bool WinXP(bool victory, Player player)
    {
        float coef = 1;
        if (player.monster.currentZone < 150)
        {
            // Below zone 150 the factor falls linearly from 3 at zone 0 to 2 at zone 100, whatever
            // the outcome; from zone 150 on, a loss multiplies it by 0.2 and a win keeps 1.
            coef *= Mathf.Lerp(3, 1, player.monster.currentZone / 200f);
        }
        else if (!victory)
        {
            coef *= 0.2f;
        }
        ff deltaXP = new ff(player.parameters.xp_boost * coef, player.monster.currentZone / 30f);
        if (deltaXP > threshold_xp)
        {
            deltaXP = threshold_xp;
        }
        this.xp += deltaXP;
        // At most one level and one point are granted per call, and the return value reports
        // whether that happened.
        if (this.xp > next_xp)
        {
            pointsToDistribute++;
            level++;
            if (Game.autoPlay)
            {
                AutoPlayAffectAttributes();
            }
            if (this.xp > next_xp)
            {
                Debug.LogError("Pas possible d'etre là! " + level + " " + this.xp + " " + threshold_xp + " " + next_xp);
            }
            return true;
        }
        return false;
    }

    private void AutoPlayAffectAttributes()
    {
        while (pointsToDistribute > 0)
        {
            // Each point goes to the first stat still under its target of 1 + level times its
            // ratio component, checked in strength, life, defense order, with mana taking the
            // rest; at level 10 with a strength ratio of 2, strength is raised until it reaches
            // 21.
            if (strength < 1 + level * Game.instance.autoPlayRatio.x)
            {
                _strength++;
                pointsToDistribute--;
            }
            else if (life < 1 + level * Game.instance.autoPlayRatio.w)
            {
                _life++;
                pointsToDistribute--;
            }
            else if (defense < 1 + level * Game.instance.autoPlayRatio.y)
            {
                _defense++;
                pointsToDistribute--;
            }
            else
            {
                _mana++;
                pointsToDistribute--;
            }
        }
    }
    public ff GetNextLevel()
    {
        return next_xp;
    }
    public ff GetPreviousLevel()
    {
        return previous_xp;
    }


    public float GetPercentXP()
    {
        // Gives the level plus the fraction of the current span already earned, so halfway through
        // level 5 yields 5.5.
        return (float)(_level + (xp - previous_xp) / (next_xp - previous_xp));
    }
    private ff GetXP(int lvl)
    {
        // The level is reduced by one and then passed both as is and divided by 8.33, so level 1
        // yields the value built from 0 and 0.
        lvl--;
        return new ff(lvl,lvl / 8.33f);
    }

}
