/*
 * Loads an offer prefab from Resources asynchronously, places an instance under a parent at a set
 * position, and shows the texture rendered by the instance's child camera in a RawImage.
 * ShowOfferObject records the requested path and calls Show, which allows only one load coroutine
 * at a time. OnEnable calls Show again while a path is still pending. currentlyRenderedObjectPath
 * marks the current request, so a load that finishes after that path was cleared or changed drops
 * its result. OnDisable either destroys or hides the instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RenderedToTextureObjectHandler : MonoBehaviour
{
    public GameObject RenderedObjectsParent;
    /// <summary>
    /// Passed to Instantiate, which treats it as a world-space position even though a parent is
    /// given.
    /// </summary>
    public Vector3 RenderedObjectPosition;
    public RawImage TargetRawImage;
    public bool DestroyRenderedObjectOnDisable;
    /// <summary>
    /// Invoked with the instance only when loading produced an active instance; ObjectPathToLoad is
    /// cleared only at that point.
    /// </summary>
    public Action<GameObject> OnOfferObjectAsyncLoadingCompleted;

    /// <summary>
    /// In popup mode OnEnable does not reload, the load waits 300 ms first, and OnDisable always
    /// destroys the instance.
    /// </summary>
    public bool IsOnPopup;
    /// <summary>
    /// When set, it replaces the instance camera's target texture and is shown directly.
    /// </summary>
    public RenderTexture ForcedRenderTexture;

    private GameObject renderedObject;
    private const string renderedObjectsPath = "Prefabs/Offers/";

    private string currentlyRenderedObjectPath = string.Empty;
    /// <summary>
    /// Stays non-empty until the completion callback runs, so a later OnEnable starts the load
    /// again.
    /// </summary>
    private string ObjectPathToLoad = string.Empty;
    private string NotFullyLoadedObjectPath = string.Empty;

    public void OnEnable()
    {
        if (ObjectPathToLoad != string.Empty && !IsOnPopup)
        {
            Show();
        }

        if (renderedObject != null && !renderedObject.activeInHierarchy)
        {
            renderedObject.SetActive(true);
        }
    }

    public void ShowOfferObject(string objectPath)
    {
        if (objectPath != string.Empty)
        {
            ObjectPathToLoad = objectPath;
            // Clearing the current path before destroying makes a load still running for the old
            // path discard its result.
            if (gameObject.activeInHierarchy && renderedObject != null)
            {
                currentlyRenderedObjectPath = string.Empty;
                GameObject.Destroy(renderedObject);
            }

            Show();
        }
    }

    private void Show()
    {
        // While a load is in flight, a new request only updates ObjectPathToLoad and starts
        // nothing.
        if (loadAssetCoroutine == null)
        {
            currentlyRenderedObjectPath = ObjectPathToLoad;
            TargetRawImage.gameObject.SetActive(false); // disable until model is loaded

            // Started on GameData.Instance rather than on this component, so deactivating this
            // object does not stop the load.
            loadAssetCoroutine = GameData.Instance.StartCoroutine(OfferObjectAsyncLoadCoroutine(ObjectPathToLoad));
        }
    }

    private ResourceRequest AsyncLoadedObj;
    bool ShowTriggered;
    Coroutine loadAssetCoroutine;

    private IEnumerator OfferObjectAsyncLoadCoroutine(string objectPath)
    {
        if (IsOnPopup)
        {
            yield return CoroutineUtils.General.WaitFor300Ms; // staggered effect with desc text
        }
        
        // For example, objectPath "Chest01" loads "Prefabs/Offers/Chest01".
        AsyncLoadedObj = Resources.LoadAsync(renderedObjectsPath + objectPath);
        while (!AsyncLoadedObj.isDone)
        {
            yield return null;
        }
        try 
        {
            // Stale request: the path was cleared or replaced while loading, so nothing is
            // instantiated.
            if (currentlyRenderedObjectPath != objectPath) { loadAssetCoroutine = null; yield break; }
            // If the asset is not a GameObject, the cast yields null and Instantiate throws; the
            // catch swallows it and the synchronous load below is tried.
            renderedObject = Instantiate(AsyncLoadedObj.asset as GameObject, RenderedObjectPosition, Quaternion.identity, RenderedObjectsParent.transform);
        }
        catch (Exception) 
        {
        }
        // The RawImage is shown again even when no instance was created.
        TargetRawImage.gameObject.SetActive(true); 

        if (renderedObject == null)
        {
            if (currentlyRenderedObjectPath != objectPath) { loadAssetCoroutine = null; yield break; }
            renderedObject = Instantiate(Resources.Load<GameObject>(renderedObjectsPath + objectPath), RenderedObjectPosition, Quaternion.identity, RenderedObjectsParent.transform);
        }

        if (renderedObject != null)
        {
            renderedObject.SetActive(true);
            if (ForcedRenderTexture != null)
            {
                // The prefab must contain a Camera somewhere in its children for either branch to
                // work.
                renderedObject.GetComponentInChildren<Camera>().targetTexture = ForcedRenderTexture;
                TargetRawImage.texture = ForcedRenderTexture;
            }
            else
                TargetRawImage.texture = renderedObject.GetComponentInChildren<Camera>().targetTexture;
        }

        // With no subscriber the path stays pending, so the next OnEnable loads it again.
        if (OnOfferObjectAsyncLoadingCompleted != null && renderedObject != null && renderedObject.activeInHierarchy)
        {
            OnOfferObjectAsyncLoadingCompleted(renderedObject);
            ObjectPathToLoad = string.Empty;
        }

        loadAssetCoroutine = null;
    }

    public void OnDisable()
    {
        // Clearing the path also makes a load still in flight drop its result.
        if (renderedObject != null)
        {
            currentlyRenderedObjectPath = string.Empty;
            if (DestroyRenderedObjectOnDisable || IsOnPopup)
                GameObject.Destroy(renderedObject);
            else
                renderedObject.SetActive(false);
        }
    }
}
