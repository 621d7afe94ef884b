/*
 * Holds a serialized value and raises ValueChange on every assignment through Value, even when the
 * value does not change. The constructor and SetValueQuietly store a value without notifying. The
 * class converts implicitly to T by reading Value.
 */
using System;
using UnityEngine;

namespace IxvoRo.UnityExtensions
{
    [Serializable]
    public class Listenable<T>
    {
        public delegate void NotifyVarDelegate(T value);

        [SerializeField] private T value;

        public Listenable(T value = default)
        {
            this.value = value;
        }

        public event NotifyVarDelegate ValueChange;

        public virtual T Value
        {
            get => value;
            set
            {
                this.value = value;
                ValueChange?.Invoke(this.value);
            }
        }

        public void SetValueQuietly(T newValue)
        {
            value = newValue;
        }

        public static implicit operator T(Listenable<T> listenable)
        {
            return listenable.Value;
        }
    }
}
