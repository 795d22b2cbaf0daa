/*
 * Tracks how many more ticks an enemy still counts as hit by a normal attack and by each named
 * special attack. Callers set a count, each ConsumeCount call lowers every count by one down to
 * zero, and the attacked properties read true while a count stays above zero. The unnamed special
 * attack is stored under the empty-string key.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyStateCounter
{
    public int Ttl;
    private int normalAttackedCount;
    private Dictionary<string, int> specialAttackedCounts = new Dictionary<string, int>();
    /// <summary>
    /// Mirrors the dictionary's keys so ConsumeCount can write dictionary values while enumerating
    /// this list rather than the dictionary itself.
    /// </summary>
    private List<string> specialAttackedCountKeys = new List<string>();

    public bool AnyAttacked
    {
        get
        {
            return this.NormalAttacked || this.AnySpecialAttacked;
        }
    }
    public bool NormalAttacked
    {
        get
        {
            return this.normalAttackedCount > 0;
        }
    }

    public bool SpecialAttacked
    {
        get
        {
            return this.CheckSpecialsAttacked(string.Empty);
        }
    }

    public bool CheckSpecialsAttacked(string name)
    {
        // A name that was never set reads as not attacked instead of throwing.
        if (!this.specialAttackedCounts.ContainsKey(name))
        {
            return false;
        }
        return this.specialAttackedCounts[name] > 0;
    }

    public bool AnySpecialAttacked
    {
        get
        {
            foreach (var key in this.specialAttackedCounts.Keys)
            {
                if (this.specialAttackedCounts[key] > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public void ConsumeCount()
    {
        // Clamped at zero: after SetNormalAttackCount(2), NormalAttacked stays true through one
        // call and turns false on the second, and later calls leave it at 0.
        this.normalAttackedCount = Mathf.Max(this.normalAttackedCount - 1, 0);
        foreach (var key in this.specialAttackedCountKeys)
        {
            this.specialAttackedCounts[key] = Mathf.Max(this.specialAttackedCounts[key] - 1, 0);
        }
    }

    public void SetNormalAttackCount(int c)
    {
        this.normalAttackedCount = c;
    }

    public void SetSpecialAttackCount(int c)
    {
        this.SetSpecialAttackCounts(string.Empty, c);
    }

    public void SetSpecialAttackCounts(string name, int c)
    {
        if (!this.specialAttackedCounts.ContainsKey(name))
        {
            // Adding the key only when it is new keeps the list free of duplicates, so
            // ConsumeCount lowers each count once per call.
            this.specialAttackedCountKeys.Add(name);
        }
        this.specialAttackedCounts[name] = c;
    }

    public void Reset()
    {
        this.specialAttackedCounts.Clear();
        this.specialAttackedCountKeys.Clear();
        this.normalAttackedCount = 0;
        this.Ttl = 1;
    }
}

public class BadStatusParam
{
    public static readonly BadStatusParam Empty = new BadStatusParam();
    public int Stun = 0;
    public int Poison = 0;
    public int PoisonDamage = 0;
    public int Acid = 0;
    public int AcidDamage = 0;
}
