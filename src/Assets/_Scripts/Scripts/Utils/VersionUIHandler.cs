/*
 * On start, the Text on this object shows the application version, " r." and the value of
 * SVNRevision.GetRevision().
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionUIHandler : MonoBehaviour 
{
	void Start ()
	{
		Text versionText = GetComponent<Text>();
		
		versionText.text = string.Format("{0} r.{1}", Application.version, SVNRevision.GetRevision());
	}
}
