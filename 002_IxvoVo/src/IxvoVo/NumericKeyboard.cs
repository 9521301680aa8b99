using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo {
public class NumericKeyboard : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Sends the key label to the experience code box. "clear", in any case, empties it, "&lt;"
    /// deletes a character, and any other label is added as digits.
    /// </summary>
    public void keyboardButtonClicked(Text text)
    {
        if (text != null)
        {
            if (text.text.ToLower().Equals("clear"))
            {
                ExperienceCodeUIActions.Instance.ClearTextBox();
            } else if(text.text.Equals("<")) {
                ExperienceCodeUIActions.Instance.Backspace();
            } else {
                ExperienceCodeUIActions.Instance.AddNumber(text.text);
            }
        }
    }

}
}
