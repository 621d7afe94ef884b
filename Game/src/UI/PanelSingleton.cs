/*
 * Static access to the last constructed panel of type TPanel, set in the constructor.
 */
using IxvoRo.UnityExtensions.Components;

namespace Game.UI {
    public class PanelSingleton<TPanel> : PanelBase
        where TPanel : PanelBase {
        public static TPanel Singleton { get; private set; }


        public PanelSingleton()
        {
            Singleton = this as TPanel;
        }
    }
}
