/*
 * Base class for the chooser pages; Show and Hide toggle the page's GameObject, and Context links
 * back to the owning panel.
 */
using UnityEngine;
using IxvoVo;
using UnityEngine.SceneManagement;

public class ClientChooserPage : MonoBehaviour
{
    public ClientChooserPanel Context { get; set; }

    public void Show() => gameObject.SetActive(true);
    public void Hide() => gameObject.SetActive(false);
}
