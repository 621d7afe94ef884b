using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameEngine.Utility
{
    /// <summary>
    /// A list of references, each tagged with an enum value, looked up by that value.
    /// </summary>
    [Serializable]
    public class EnumerableReferenceContainer<TEnum, TReference> where TEnum : Enum where TReference : UnityEngine.Object
    {
        [SerializeField] public List<UnityObjectEnumerableReference<TEnum, TReference>> elements = new List<UnityObjectEnumerableReference<TEnum, TReference>>();

        /// <summary>
        /// The reference of the first element of this type, or null when none has it.
        /// </summary>
        public TReference this[TEnum type] => elements.Find(element => element.type.Equals(type)).reference;

        public TEnum GetRandomFromEnum() => elements[UnityEngine.Random.Range(0, elements.Count)].type;
    }
}
