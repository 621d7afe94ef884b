/*
 * Contracts between a scroll list and its panels: a panel holds its content and a reference back
 * to the list, which it calls to select or deselect content by key.
 */
namespace IxvoRo.UnityExtensions.AutoScrollContent
{
    public interface IScrollContentActions<TContent> where TContent : IKey
    {
        void SelectContent(TContent key);
        void DeselectContent(TContent key);
    }

    public interface IScrollContent<TContent> : IKey
    {
        IScrollContentActions<IKey> ScrollContent { get; set; }

        void Select();
        void Deselect();
        TContent Content { get; }
        void SetContent(TContent content);
    }
}
