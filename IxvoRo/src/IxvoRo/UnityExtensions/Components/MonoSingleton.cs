/*
 * Stores each constructed instance in a static Singleton per T, replacing the previous one.
 */
using UnityEngine;

namespace IxvoRo.UnityExtensions.Components
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Singleton { get; private set; }

        public MonoSingleton()
        {
            Singleton = this as T;
        }
    }
}
