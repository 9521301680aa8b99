/*
 * Touch button whose click calls Backspace on the experience code UI.
 */
using UnityEngine;

public class TouchableDeleteButton : TouchableButton 
{
    public override void OnClick()
    {
        ExperienceCodeUIActions.Instance.Backspace();
    }
}
