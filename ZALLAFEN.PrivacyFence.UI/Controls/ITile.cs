namespace ZALLAFEN.PrivacyFence.UI.Controls
{
    /// <summary>
    /// Marks the tiles that the main window shows.
    /// </summary>
    public interface ITile
    {
    }
}
