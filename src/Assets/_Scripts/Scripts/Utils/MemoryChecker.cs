/*
 * Shows an on-screen overlay for spotting steady memory growth. Spawn creates a GameObject
 * carrying this component, and Start keeps it across scene loads and runs two endless coroutines.
 * One forces a garbage collection each real-time second and adds the change in allocated memory
 * since the last collection to totalLeaked. The other turns each 10-second growth of totalLeaked
 * into leakPerS. Update samples allocated memory every frame, and OnGUI draws these readings.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;
using static CoroutineUtils;

public class MemoryChecker : MonoBehaviour
{
    private long memBefore;
    private long prevMem;
    private long leak;
    private TimeSpan leakSpan;


    long memory;
    
    long maxMem;
    private long minMem = 100000000000;
    float lerpedAmount;
    double leakPerS;
    bool measured = false;
    long totalLeaked = 0;
    int leakChecks = 0;
    long lowestMemoryPoint = 100000000000;
    bool rising;
    bool prevRising;
    long prevd;
    long fPrevLevelAfter;

    void Start ()
    {
        StartCoroutine(ForcedGCMeasuring());
        StartCoroutine(LeakSpeedMeasure());
        DontDestroyOnLoad(gameObject);
    }
    
    // Execute
    public static void Spawn()
    {
        GameObject checkerObject = new GameObject("MEMORY CHECKER");
        checkerObject.AddComponent<MemoryChecker>();
    }

 
    
    IEnumerator LeakSpeedMeasure()
    {
        float interval = 10;
        var WFSR = new WaitForSecondsRealtime(interval);
        while (true)
        {
            // Snapshot taken before the wait. For example, if totalLeaked grows by 20480 bytes in
            // 10 s, leakPerS becomes 2048 bytes/s, which OnGUI shows as 2.00 kB/s; a net drop
            // gives a negative rate, which OnGUI reports as no leak.
            long prev = totalLeaked;
            yield return WFSR;
            long d = totalLeaked - prev;
            leakPerS = (d) / interval;
        }
    }

    IEnumerator ForcedGCMeasuring()
    {
        float interval = 1;
        var WFSR = new WaitForSecondsRealtime(interval);

        while (true)
        {
            yield return WFSR;

            // Collecting first keeps uncollected garbage from counting as growth between readings.
            GC.Collect();

            uint mem = Profiler.GetTotalAllocatedMemory();

            // fPrevLevelAfter starts at 0, so the first pass only records a baseline and measured
            // stays false. A drop between readings adds a negative amount, so totalLeaked is net
            // growth since that baseline.
            if (fPrevLevelAfter > 0)
            {
                long leaked = mem - fPrevLevelAfter;
                measured = true;

                totalLeaked += leaked;
                leakChecks++;
            }

            fPrevLevelAfter = mem;
        }
    }


    IEnumerator MemoryLogging()
    {
        string memorystateTxt = "memorystate.txt";
        File.Create(memorystateTxt).Close();
        while (true)
        {
            yield return Realtime.WaitFor1000Ms;
            File.AppendAllText(memorystateTxt, (Profiler.GetTotalAllocatedMemory() / 1048576.0).ToString("0.00") + "\r\n");
        }
    }

    void Update ()
    {
        memory = Profiler.GetTotalAllocatedMemory();
    }

    /// <summary>
    /// Draws black copies offset one pixel down-right and up-left, then the text in the caller's
    /// color on top, giving an outline that reads on any background.
    /// </summary>
    void DrawString (int x, int y, string str) {
        Color tmp = GUI.color;
        GUI.color = Color.black;
        GUI.Label(new Rect(x + 1, y + 1, Screen.width, Screen.height), str);
        GUI.Label(new Rect(x - 1, y - 1, Screen.width, Screen.height), str);
        GUI.color = tmp;
        GUI.Label (new Rect (x, y, Screen.width, Screen.height), str);
    }

    /// <summary>
    /// The white texture tinted black at 40% alpha darkens the whole screen; the 2x scale matrix
    /// then doubles every later label position, so y 20 lands 40 pixels down.
    /// </summary>
    void OnGUI () {
        GUI.color = new Color(0, 0, 0, 0.4f);
        GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);

        GUI.matrix = Matrix4x4.Scale (Vector3.one * 2);
        GUI.color = Color.white;

        DrawString (3, 3, "===== MEMORY CHECK ====");
        DrawString (3, 20, "Allocated: " + ((memory / 1024d) ).ToString("0.00") + " kB");

        if (leakPerS <= 0)
        {
            GUI.color = measured ? Color.green : Color.yellow;
            DrawString (3, 40, "LEAKS: Not detected - O.K " + (measured ? "" : "Checking / In Progress ..."));
        }
        else
        {
            float leaky = (float)(leakPerS); 
            GUI.color = Color.red;
            DrawString(3, 40, "LEAKS: " + ((leaky) / 1024d).ToString("0.00") + " kB/s");
        }

        GUI.color = Color.white;
        DrawString (3, 60, "TOTAL LEAKAGE: " + ((totalLeaked) / 1024d).ToString("0.00") + " kB");

        DrawString(3, 80, "Checked: " + leakChecks + " times");   
    }

}
