/*
 * Cycles a list of avatars on each press of the configured key, leaving only the next one in the
 * list active.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarVisibilityToggler : MonoBehaviour {
    public List<GameObject> AvatarsToToggle;
    public KeyCode KeyCode;
    int index;

    void Start() {
        Debug.Log(gameObject.name + " started.");
    }

	void Update() {
        if (InputUtilities.KeyPressed(KeyCode)) {
            index++;
            // Wraps past the last entry; with three avatars, successive presses set index to 1, 2,
            // 0, 1.
            if (index > AvatarsToToggle.Count - 1) {
                index = 0;
            }
            
            foreach (GameObject g in AvatarsToToggle) {
                g.SetActive(false);
            }
            AvatarsToToggle[index].SetActive(true);
        }
	}
}
