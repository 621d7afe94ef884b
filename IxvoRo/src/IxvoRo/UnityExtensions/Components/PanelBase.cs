/*
 * Base for UI panels that show or hide a content object instead of their own GameObject, and raise
 * open and close events. Open and Close return early when the panel is already in the requested
 * state, unless force is set. The silently flag suppresses the event. Both methods only warn when
 * the panel's own object is inactive and then carry on. SetNavigation moves the EventSystem
 * selection to a given object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoRo.UnityExtensions.Components
{
    public class PanelBase : MonoBehaviour
    {
        [SerializeField] protected GameObject content;
        /// <summary>
        /// Open state is the content's own state, also while the panel's object is inactive. An
        /// unassigned content throws here, before the null checks in Open and Close run.
        /// </summary>
        public bool IsOpen => content.activeSelf;
        public bool IsClose => !IsOpen;

        public event Action OnPanelOpen;
        public event Action OnPanelClose;

        public EventSystem DefaultEventSystem { get; protected set; }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
        }

        /// <summary>
        /// Example: Open(silently: true, force: true) on an open panel activates content again and
        /// raises nothing. Open() on a closed panel activates content and then raises OnPanelOpen.
        /// </summary>
        public virtual void Open(bool silently = false, bool force = false)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"[panel] próbujesz otworzyć panel ale główny obiekt o nazwie {name} jest nieaktywny", gameObject);
            }

            if (IsOpen && !force)
            {
                return;
            }

            if (content)
            {
                content.gameObject.SetActive(true);
            }

            if (!silently)
            {
                OnPanelOpen?.Invoke();
            }
        }

        public virtual void Close(bool silently = false, bool force = false)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"[panel] próbujesz zamknąć panel ale główny obiekt o nazwie {name} jest nieaktywny", gameObject);
            }

            if (IsClose && !force)
            {
                return;
            }

            if (content)
            {
                content.gameObject.SetActive(false);
            }

            if (!silently)
            {
                OnPanelClose?.Invoke();
            }
        }


        public void SetNavigation(GameObject objectToSet, EventSystem eventSystem)
        {
            // Clearing the selection first makes the second call take effect even when objectToSet
            // is already selected.
            eventSystem.SetSelectedGameObject(null);
            eventSystem.SetSelectedGameObject(objectToSet);
        }

        public void SetNavigation(GameObject objectToSet)
        {
            // EventSystem.current is cached on first use, so a different current EventSystem later
            // on is not picked up.
            if (DefaultEventSystem == null)
                DefaultEventSystem = EventSystem.current;

            if (DefaultEventSystem == null)
            {
                // Without any EventSystem, this logs and returns, leaving the selection unchanged.
                Debug.Log("error PanelBase cant find default EventSystem in scene");
                return;
            }

            DefaultEventSystem.SetSelectedGameObject(null);
            DefaultEventSystem.SetSelectedGameObject(objectToSet);
        }
    }
}
