/*
 * Each frame, copies the enabled parts of a target transform onto this object: world position,
 * world rotation and local scale. Nothing is copied while the target is unset or destroyed.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace IxvoRo.UnityExtensions.Components
{
    public class TransformCopy : MonoBehaviour
    {
        [field: SerializeField] public Listenable<Transform> Target { get; private set; }
        [field: SerializeField] public bool CopyPosition { get; private set; }
        [field: SerializeField] public bool CopyRotation { get; private set; }

        [field: SerializeField] public bool CopyScale { get; private set; }

        /// <summary>
        /// Assigning through Value raises Target's ValueChange. A null target stops the copying.
        /// </summary>
        public void SetTarget([CanBeNull] Transform target)
        {
            Target.Value = target;
        }

        private void Update()
        {
            if (!Target.Value)
            {
                return;
            }

            if (CopyPosition)
            {
                transform.position = Target.Value.position;
            }

            if (CopyRotation)
            {
                transform.rotation = Quaternion.Euler(Target.Value.eulerAngles);
            }

            if (CopyScale)
            {
                transform.localScale = Target.Value.localScale;
            }
        }
    }
}
