/*
 * Holds the set of live event background handlers for other scripts to read.
 */
using UnityEngine;

public class LiveEventsAllBackgroundsHandler : MonoBehaviour
{
    public LiveEventsBackgroundHandler[] Backgrounds;
}
