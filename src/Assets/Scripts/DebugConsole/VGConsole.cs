/*
 * An in-game debug console built on Unity's immediate-mode GUI. It timestamps log messages and
 * exceptions into two static lists, each capped at 500 entries. Its panels show profile stats,
 * find scene objects by type name, and walk the scene hierarchy, where reflection lists fields and
 * runs parameterless methods. The finder and browser share one scroll position and keep their
 * browsing and detail selections in fields, so a choice made by a button click stays on screen in
 * later GUI passes. ShowConsole and HideConsole set the visibility flag and switch the scene's
 * EventSystem off and back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class VGConsole : MonoBehaviour
{
    /// <summary>
    /// Static, so the log history is shared by every instance; entries join the message and stack
    /// trace with "#@#".
    /// </summary>
    static List<string> exceptions = new List<string>();
    static List<string> messages = new List<string>();
    static string currentMessage = "";

    static int scoreCheatLevel = 0;

    private static VGConsole instance;

    private string adsStatus = "";

    private string logFilter = "";

    private bool showConsole;

    /// <summary>
    /// Used below as a divisor for the "@" button width, e.g. 1080 / 10 = 108 pixels with integer
    /// division.
    /// </summary>
    const int tabsHeightPercentage = 10;
    const int tabsColumns = 3;

    private static string CurrentMenu;
    private static string BackMenu;



    private VGConsole()
    {
    }

    public static VGConsole Instance
    {
        get
        {
            if (instance == null)
            {
                instance = WakeUp();
            }

            return instance;
        }
    }

    public static VGConsole WakeUp()
    {

        return null;
    }

    void OnDisable()
    {
      

    }

    void OnEnable()
    {
    }



    void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Only the clock time is kept, to the millisecond, e.g. "14:05:09.123".
        var conditionWithDate = DateTime.Now.ToString("HH:mm:ss.fff");
            
       
        // Builds "time: type:condition" and then removes every "Log:", so a plain log reads
        // "14:05:09.123: hi" while a warning keeps "Warning:hi". Text inside the condition that
        // contains "Log:" is removed as well.
        messages.Add(new StringBuilder().Append(conditionWithDate).Append(": ").Append(type).Append(":").Append(condition).ToString().Replace("Log:", string.Empty));
        
            
        if (type == LogType.Exception)
        {
            exceptions.Add(conditionWithDate + ": " + condition + "#@#" + stackTrace);
        }

        // Each list drops its oldest entry once it passes 500, so at most 500 are kept after every
        // call.
        if (messages.Count > 500)
        {
            messages.RemoveAt(0);
        }

        if (exceptions.Count > 500)
        {
            exceptions.RemoveAt(0);
        }
    }

    void AddCheatScore(int coinsAmount)
    {
        GameData.Instance.addCoins(coinsAmount, "debug", true);
    }



    public void ShowConsole()
    {
        showConsole = true;
        // Switching the EventSystem off stops uGUI input handling, so touches meant for the
        // console don't reach the game's UI underneath.
        EventSystem currentEventSystem = FindObjectOfType<EventSystem>();
        if (currentEventSystem != null)
        {
            currentEventSystem.enabled = false;
        }
    }


    IEnumerator TestDeeplink(string deeplink)
    {

        // Waits 3000 ms of real time before running the deeplink, independent of Time.timeScale.
        yield return CoroutineUtils.Realtime.WaitFor3000Ms;
        Deeplink.Instance.execute(deeplink, false);
    }

    #region View Profile

    private void ViewProfile()
    {
        GUILayout.Label("Profile Timestamp: " + GameData.Instance.getProfileCreationTimestamp());
        // Size is the Base64 string length divided by 1024, so 2048 characters shows as "2.000
        // kB"; this is the encoded length, not the raw byte count.
        GUILayout.Label("Profile Size: " + (GameData.Instance.getPlayerDataAsBase64().Length / 1024d).ToString("N3") + " kB");
    }
    #endregion


    #region Object Finder

    private string objToSearch;

    private UnityEngine.Object[] foundObjs = new UnityEngine.Object[] { };

    
    private void ObjectFinder()
    {
        objToSearch = GUILayout.TextField(objToSearch ?? string.Empty);

        if (GUILayout.Button("Search"))
        {
            try
            {
                // Type.GetType resolves only names it can find, such as assembly-qualified names
                // or types in the calling assembly or mscorlib. Any exception here leaves the
                // earlier results and detail selection untouched.
                foundObjs = UnityEngine.Object.FindObjectsOfType(Type.GetType(objToSearch));
                detailObject = null;
            }
            catch (Exception)
            {
                //Cant find it, doesnt matter.
            }
        }


        if (this.foundObjs == null)
        {
            return;
        }

        lScroll = GUILayout.BeginScrollView(lScroll);
        foreach (UnityEngine.Object obj in this.foundObjs)
        {

            GUILayout.BeginHorizontal();

            if (GUILayout.Button(obj.name))
            {
                browsingObject = obj;
            }

            if (GUILayout.Button("@", GUILayout.Width(Screen.width / tabsHeightPercentage)))
            {
                // "@" selects the object whose fields are listed below the results.
                detailObject = obj;
            }
            GUILayout.EndHorizontal();
        }

        if (detailObject != null)
        {
            String fields = detailObject.GetType().Name + "\n";
            var fieldInfos = detailObject.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).ToList();

            // If the type has a public static Instance property, the fields declared on that
            // property's type are added too, but every value is still read from detailObject
            // itself.
            var instanceField = detailObject.GetType().GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);

            if (instanceField != null) {
                fieldInfos.AddRange(instanceField.PropertyType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
            }

            // Null field values print as "null"; one line per field after the type name.
            fieldInfos.ToList().ForEach(x => fields += x.Name +  " : " + (x.GetValue(detailObject) ?? "null") + "\n");

            GUILayout.Label(fields);
        }

        GUILayout.EndScrollView();
    }

    #endregion

    #region Game Browser

    // Go Up / Label
    private UnityEngine.Vector2 lScroll;

    // Object Explorer

    private bool isCameraDetached = false;
    private Camera detachedCamera;
    private GameObject browsingGameObject;
    private GameObject detailGameObject;
    private UnityEngine.Object browsingObject;
    private UnityEngine.Object detailObject;

    private void GameBrowser()
    {
        List<GameObject> gameObjs = new List<GameObject>();

        // A null browsingGameObject means the root level: roots of every loaded scene plus the
        // DontDestroyOnLoad scene.
        if (browsingGameObject == null)
        {
            // Root Down
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                gameObjs.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
            }

            // Se não pegar de nenhum scene, pega da DontDestroyOnLoad
            GameObject go = new GameObject();
            DontDestroyOnLoad(go);
            gameObjs.AddRange(go.scene.GetRootGameObjects());
            DestroyImmediate(go);
        }
        else
        {
            // Children Down
            foreach (Transform t in browsingGameObject.transform)
            {
                gameObjs.Add(t.gameObject);
            }
        }

        // Removes the destroyed temporary object, which Unity's overloaded equality now reports as
        // null.
        gameObjs = gameObjs.Where(x => x != null).ToList();

        lScroll = GUILayout.BeginScrollView(lScroll);

        if (browsingGameObject != null && GUILayout.Button(".. (" + browsingGameObject.name + ")"))
        {
            // The ".." button climbs one level, or back to the root list when the object has no
            // parent.
            if (browsingGameObject.transform.parent != null)
            {
                browsingGameObject = browsingGameObject.transform.parent.gameObject;
            }
            else
            {
                browsingGameObject = null;
            }
        }

        foreach (GameObject go in gameObjs)
        {

            GUILayout.BeginHorizontal();

            GUI.contentColor = go.activeSelf ? Color.white : Color.gray;

            if (GUILayout.Button(go.name + " [" + go.transform.childCount + "]"))
            {
                browsingGameObject = go;
            }

            if (GUILayout.Button("@", GUILayout.Width(Screen.width / tabsHeightPercentage)))
            {
                detailGameObject = go;
            }
            GUILayout.EndHorizontal();
        }

        if (detailGameObject != null)
        {
            Component[] components = detailGameObject.GetComponents<Component>();

            foreach (Component component in components)
            {
                // Components whose script is missing come back as null and are skipped.
                if (component == null)
                {
                    continue;
                }

                String fields = component.GetType().Name + "\n";
                // With Instance flags, base-class private fields are not returned;
                // FlattenHierarchy only widens static lookups, such as an Instance property
                // declared on a base class.
                var fieldInfos = component.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy).ToList(); 

                var instanceField = component.GetType().GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                if (instanceField != null) {
                    fieldInfos.AddRange(instanceField.PropertyType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy));
                }

                fieldInfos.ForEach(x => fields += x.Name +  " : " + (x.GetValue(component) ?? "null") + "\n");


                GUILayout.Label(fields);



                var monoBehaviour = component as MonoBehaviour;
                if (monoBehaviour != null)
                {
                    GUILayout.Label("Enabled: " + monoBehaviour.enabled);
                    GUILayout.Label("Active + Enabled: " + monoBehaviour.isActiveAndEnabled);
                }

                // Every parameterless instance method, inherited public ones and property getters
                // included, becomes a button; a click invokes it on the component with no
                // arguments.
                var methods = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(x => x.GetParameters().Length == 0).OrderBy(x=>x.Name);
                foreach (var method in methods)
                {
                    // Button width is a quarter of the screen, e.g. 270 pixels at 1080 wide.
                    if (GUILayout.Button(method.Name , GUILayout.Width(Screen.width/4)))
                    {
                        method.Invoke(component,null);
                    }
                }
            }
        }


        GUILayout.EndScrollView();
    }

    private string Trim(string s)
    {
        // Keeps the first 50 characters; shorter strings come back unchanged.
        if (s.Length > 50)
        {
            return s.Substring(0, 50);
        }

        return s;
    }

    #endregion



   
    public void HideConsole()
    {
        // Clears the open menu so the console starts fresh when shown again, then restores uGUI
        // input.
        CurrentMenu = string.Empty;
        showConsole = false;
        EventSystem currentEventSystem = FindObjectOfType<EventSystem>();
        if (currentEventSystem != null)
        {
            currentEventSystem.enabled = true;
        }
    }
   

  

    #region onGUI Helper Methods

    private void MenuAction(String caption, Action action)
    {
        // The action runs in the same GUI pass as the click.
        if (GUILayout.Button(caption))
        {
            action();
        }
    }

    private string consoleCommand = string.Empty;

    private string currentDeeplink = string.Empty;


    private string resw = "1080";
    private string resh = "1920";
    #endregion

    #region Charts

    private MethodInfo[] availableCharts;
    private static MethodInfo selectedChart;
    private static List<float> chartPoints;
    private static float selectedChartCurrentValue;

    #endregion
}
