/*
 * Makes a screen-sized ARGB32 render texture with a 16-bit depth buffer in Awake, renders the
 * camera into it and shows it in the raw image, so the camera's view appears inside the UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuntimeRenderTexture : MonoBehaviour {

	public RenderTexture tempTexture;
	public Camera RenderCamera;
	public RawImage outPutImage;

	void Awake()
	{

		// Create a new render texture on Awake
		int tempWidth = Screen.width;
		int tempHeight = Screen.height;

		tempTexture = new RenderTexture(tempWidth, tempHeight, 16, RenderTextureFormat.ARGB32);

		RenderCamera.targetTexture = tempTexture;
    	outPutImage.texture = tempTexture;
    	
	}

	private void Update()
	{
	}

	private void OnDisable()
	{
	}

}
