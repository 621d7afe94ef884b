/*
 * Forwards this object's trigger enter and exit callbacks to two public delegates; a delegate left
 * unassigned is skipped.
 */
using UnityEngine;

namespace IxvoRo.UnityExtensions.Components
{
    public class CollisionShareEvent : MonoBehaviour
    {
        public System.Action<Collider> onTriggerEnter;

        public System.Action<Collider> onTriggerExit;

        private void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(other);
        }

        private void OnTriggerExit(Collider other)
        {
            onTriggerExit?.Invoke(other);
        }
    }
}
