/// <summary>
/// Chooser page for a missing headset; Close returns to device selection.
/// </summary>
public class VRConnectionFailedPage : ClientChooserPage
{
    public void CloseButtonClicked()
    {
        Context.TransitionToPage(ClientChooserPanel.Page.DeviceSelection);
    }

    
}
