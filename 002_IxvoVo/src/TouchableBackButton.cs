/*
 * Touch button whose click switches the UI state to Discovery.
 */
using UnityEngine;
using IxvoVo;

public class TouchableBackButton : TouchableButton
{
    public override void OnClick()
    {
        ApplicationUIState.setUIState(UIState.Discovery);
    }
}
