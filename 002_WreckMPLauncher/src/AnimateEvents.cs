namespace WreckMPLauncher
{
    public enum AnimateEvents
    {
        MouseOver = 1,
        MouseClick = 2
    }
}
