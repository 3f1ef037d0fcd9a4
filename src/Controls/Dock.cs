/*
 * Four dock sides, with explicit values zero to three.
 */
namespace VimeoViewer.Controls
{
    public enum Dock
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }
}
