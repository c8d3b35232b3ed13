/*
 * Coroutines that change the alpha of the renderer's "_TintColor" in fixed steps. Each step waits
 * waitTime in real time, so it is unaffected by Time.timeScale. Callers must run them with
 * StartCoroutine.
 */
using System.Collections;
using UnityEngine;

public class BackgroundFade: MonoBehaviour
{
    private MeshRenderer currentMeshRenderer;
    private Color visibleColor = new Color(1, 1, 1, 1);
    private Color invisibleColor = new Color(1, 1, 1, 0);

    private void Awake()
    {
        currentMeshRenderer = GetComponent<MeshRenderer>();
    }

    public IEnumerator FadeIn(float waitTime)
    {
        Color currentColor = currentMeshRenderer.material.GetColor("_TintColor");

        WaitForSecondsRealtime WFSR = new WaitForSecondsRealtime(waitTime);
        // This loop lowers alpha by 0.1 per step until it reaches 0. From full opacity that takes
        // about 10 steps.
        while (currentColor.a > invisibleColor.a)
        {
            currentColor.a -= 0.1f;
            currentMeshRenderer.material.SetColor("_TintColor", currentColor);
            yield return WFSR;
        }
    }

    public IEnumerator FadeOut(float waitTime)
    {
        // FadeOut always starts from alpha 0, whatever the current tint. At 0.01 per step it needs
        // about 100 steps to reach 1, for example about 2 seconds at a waitTime of 0.02.
        float alphaValue = 0;

        WaitForSecondsRealtime WFSR = new WaitForSecondsRealtime(waitTime);
        while (alphaValue < visibleColor.a)
        {
            alphaValue += 0.01f;
            currentMeshRenderer.material.SetColor("_TintColor",
                new Color(currentMeshRenderer.material.GetColor("_TintColor").r,
                    currentMeshRenderer.material.GetColor("_TintColor").g,
                    currentMeshRenderer.material.GetColor("_TintColor").b, alphaValue));
            yield return WFSR;
        }
    }
}
