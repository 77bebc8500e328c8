namespace WreckMPLauncher
{
    public enum AnimateEvents
    {
        MouseOver = 1,
        MouseClick = 2,
        // Entering and leaving are the two halves of hover, so each carries the MouseOver flag.
        MouseEnter = MouseOver,
        MouseLeave = MouseOver
    }
}
