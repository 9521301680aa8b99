/*
 * Appends this button's Number string to the experience code when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

using IxvoVo;

public class TouchableNumberButton : TouchableButton
{
    public string Number;

    public override void OnClick()
    {
        ExperienceCodeUIActions.Instance.AddNumber(Number);
    }
}
