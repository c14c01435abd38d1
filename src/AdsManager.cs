/*
 * Logs Unity Ads errors as warnings through the IUnityAdsListener callbacks and ignores the start,
 * ready and finish callbacks.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityTemplateProjects;

public class AdsManager : MonoBehaviour, IUnityAdsListener
{
    [SerializeField]
    private HealthManager healthManager;

    public void OnUnityAdsDidError(string message)
    {
        Debug.LogWarning($"Ads Error: {message}");
    }

    public void OnUnityAdsDidStart(string placementId) { }
    public void OnUnityAdsReady(string placementId) { }
    public void OnUnityAdsDidFinish(string placementId, ShowResult showResult) { }
}
