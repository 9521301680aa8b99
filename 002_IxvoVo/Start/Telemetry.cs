// The viewer's start, continued: what the scene holds for the players that the telemetry brings (see Program.cs).
using IxvoVo;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    // A headset viewer's participants list lists the players with the desktop list's button prefab, whose avatar-colour
    // button shows through its image (a fingertip's touch pushes it in).
    static void Telemetry(ClientChooser chooser, DesktopUI desktopUI)
    {
        chooser.HMDUI.GetComponent<HMDUIManager>().ParticipantsUI.ButtonPrefab = desktopUI.ParticipantsUI.ButtonPrefab;
        Image avatarColour = desktopUI.ParticipantsUI.ButtonPrefab.GetComponent<ParticipantButton>().IceCreamImage;
        avatarColour.GetComponent<Button>().targetGraphic = avatarColour;
    }
}
