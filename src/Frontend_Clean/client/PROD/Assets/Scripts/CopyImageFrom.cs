using UnityEngine;
using UnityEngine.UI;

public class CopyImageFrom : MonoBehaviour 
{
	public RawImage OriginalImage;
	public RawImage CopiedImage;

	// Use this for initialization
	void Start () 
	{
			// Copied once at start. Later changes to OriginalImage.texture are not followed.
			CopiedImage.texture = OriginalImage.texture;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
