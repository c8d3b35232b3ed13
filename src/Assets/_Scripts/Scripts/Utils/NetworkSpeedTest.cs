/*
 * Times a blocking download of a remote file into the persistent data folder and turns the elapsed
 * time into a speed figure. The figure is stored with the hour of the given time in a list that
 * keeps at most 20 entries, and the downloaded file is then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;

public static class NetworkSpeedTest
{
    public static void MeasureNetworkSpeed(DateTime now)
    {

        WebClient wc = new WebClient();    //making a new object for WebClient class
        Uri uri = new Uri("http://dl.google.com/googletalk/googletalk-setup.exe");   //making uri object, specifying the net location 
        double startTime = Environment.TickCount;
        wc.DownloadFile(uri, Application.persistentDataPath + "\\" + now.Ticks);  //downloading the file
        double stopTime = Environment.TickCount;

        // Environment.TickCount counts milliseconds. For example, 2000 elapsed ticks give 2 s,
        // speedKPS 512 and speedMBPS 5.12.
        double seconds = Math.Floor(stopTime - startTime) / 1000;
        double precisionSeconds = Math.Round(seconds, 0);     //rounding the second decimals to 0

        double speedKPS = Math.Round(1024 / seconds);
        double speedMBPS = speedKPS / 100;

        internetSpeed.Add(new KeyValuePair<int, double>(now.Hour, speedMBPS));
        // Drops the oldest entry so the list keeps the 20 newest.
        if (internetSpeed.Count > 20)
        {
            internetSpeed.Remove(internetSpeed.First());
        }

        wc.Dispose();

        // A failed delete is ignored.
        try
        {
            File.Delete(Application.persistentDataPath + "\\" + now.Ticks);
        }
        catch (Exception)
        {

        }
    }

    private static List<KeyValuePair<int, double>> internetSpeed = new List<KeyValuePair<int, double>>();
    
}
