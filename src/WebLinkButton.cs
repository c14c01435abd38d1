/*
 * Passes a given URL to Application.OpenURL, so it can be wired to a UI button event.
 */
using UnityEngine;

public class WebLinkButton : MonoBehaviour
{
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}
