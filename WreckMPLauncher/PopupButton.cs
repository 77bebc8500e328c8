namespace WreckMPLauncher
{
    public enum PopupIcon
    {
        Info,
        Error,
        Warning
    }

    public enum PopupButton
    {
        Ok,
        YesNo,
        // Popup.Show tests (button & X) == X for YesNoCancel, YesCancel and OkCancel in that
        // order, so YesNoCancel shares YesNo's bit and shows Yes and No; the others take bits
        // of their own, and None falls through to OK alone.
        YesNoCancel = YesNo,
        YesCancel = 2,
        OkCancel = 4,
        None = 8
    }
}
