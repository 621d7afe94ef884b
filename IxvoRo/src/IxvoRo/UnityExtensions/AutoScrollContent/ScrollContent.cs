/*
 * Builds one panel per content item from a prefab under a container, keys the panels by each
 * content's Key, and tracks a single selected panel. SpawnPanels has to run before any selection
 * call, because Panels stays null until then. Each panel gets this object as its
 * IScrollContentActions and calls SelectContent or DeselectContent with a key. Selecting first
 * deselects the current panel, so listeners see a change to null and then a change to the new
 * panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoRo.UnityExtensions.AutoScrollContent
{
    [Serializable]
    public class ScrollContent<TPanel, TContent> : IScrollContentActions<IKey> where TPanel : MonoBehaviour, IScrollContent<TContent> where TContent : IKey
    {
        [Header("Scroll Content")] public Transform scrollRoot;
        [SerializeField] private Transform scrollContent;
        [SerializeField] private TPanel scrollContentPrefab;

        public Dictionary<string, TPanel> Panels { get; private set; }
        public TPanel Selected { get; private set; }


        public delegate void PanelCreated(TContent content, TPanel panel);

        public delegate void PanelSelectChange(TPanel lastValue, TPanel newValue);

        public event PanelCreated OnPanelCreated;
        public event PanelCreated OnPanelSelectContent;
        public event PanelCreated OnPanelDeselectContent;
        public event PanelSelectChange OnPanelSelectedChange;

        public void SpawnPanels(IEnumerable<TContent> scrollContent)
        {
            // Replaces all previous panels and drops the selection. Destroy is deferred, so old
            // panels stay until the end of the frame.
            if (Panels != null)
            {
                // Destroys the panels from the previous spawn, then empties the dictionary so that
                // keys from the old content do not linger.
                foreach (var (key, panel) in Panels)
                {
                    UnityEngine.Object.Destroy(panel.gameObject);
                }

                Panels.Clear();
                Selected = null;
            }
            else
            {
                Panels = new Dictionary<string, TPanel>();
            }

            foreach (var content in scrollContent)
            {
                var panel = CreatePanel(content);
                // A repeated key replaces the earlier panel in the dictionary. That earlier panel
                // stays in the scene, and later spawns do not destroy it.
                Panels[content.Key] = panel;
            }

            Debug.Log($"[panelScrollContent] stworzono {Panels.Count} panele");
        }

        private TPanel CreatePanel(TContent content)
        {
            TPanel panel = UnityEngine.Object.Instantiate(scrollContentPrefab, scrollContent);
            // The back-reference is set before SetContent, so it is already in place while the
            // panel takes its content. OnPanelCreated fires after both steps.
            panel.ScrollContent = this;
            panel.SetContent(content);
            OnPanelCreated?.Invoke(content, panel);
            return panel;
        }

        public void SelectContent(IKey content)
        {
            // Deselect raises its events and clears Selected. ChangeSelectedContent then sets the
            // new one.
            if (Selected)
            {
                DeselectContent(Selected.Content);
            }

            // An unknown key throws KeyNotFoundException, after any current panel has already been
            // deselected.
            var panel = Panels[content.Key];
            ChangeSelectedContent(panel);
            OnPanelSelectContent?.Invoke(panel.Content, panel);
        }

        private void ChangeSelectedContent(TPanel panel)
        {
            var lastSelected = Selected;
            Selected = panel;
            OnPanelSelectedChange?.Invoke(lastSelected, Selected);
        }

        public void DeselectContent(IKey key)
        {
            // Both events fire even when this panel was not the selected one, and it is reported
            // as the previous value.
            var panel = Panels[key.Key];
            if (Selected == panel)
                Selected = null;
            OnPanelDeselectContent?.Invoke(panel.Content, panel);
            OnPanelSelectedChange?.Invoke(panel, null);
        }
    }
}
