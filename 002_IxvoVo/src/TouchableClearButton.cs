/*
 * Touch button whose click clears the experience code text box.
 */
using UnityEngine;

public class TouchableClearButton : TouchableButton 
{
    public override void OnClick()
    {
        ExperienceCodeUIActions.Instance.ClearTextBox();
    }
}
