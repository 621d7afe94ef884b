namespace Game.Itemization.Powers
{
    /// <summary>
    /// What the HUD shows when an item is collected.
    /// </summary>
    public interface ICollectDescription
    {
        string DisplayName { get; }
        string DisplayDescription { get; }
    }
}
