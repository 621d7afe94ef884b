/*
 * Pairs an enum value with a Unity object reference so both serialize together; Name gives the
 * enum member's name for that value.
 */
using System;
using UnityEngine;

namespace GameEngine.Utility
{
    [Serializable]
    public struct UnityObjectEnumerableReference<TEnum, TReference> where TEnum : Enum where TReference : UnityEngine.Object
    {
        [SerializeField] public TEnum type;
        [SerializeField] public TReference reference;

        public string Name => Enum.GetName(typeof(TEnum), type);
    }
}
