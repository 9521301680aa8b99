/*
 * Destroys its GameObject when FadeCompleted is invoked, such as by a message.
 */
using UnityEngine;

public class DestroyOnFadeCompletion : MonoBehaviour
{
    private void FadeCompleted()
    {
        Destroy(this.gameObject);
    }
}
