/*
 * Describes one hit as a source plus an amount, and declares the interfaces for what deals damage
 * and what receives it.
 */
using UnityEngine;

namespace Game
{
    public struct DamageAction
    { // more functional IDamage
        public IDamageSource Source;
        public float         Damage;
    }

    public interface IDamageSource
    {
        public string     DamageSourceName   { get; }
        public GameObject DamageSourceObject { get; }
    }
    public interface IDamageable
    {
        public void DealDamage(DamageAction damage);
    }
}
