using System.Collections.Generic;
using UnityEngine.Networking;

public static class CrossPlatformUtils
{
    public static UnityWebRequest MakeRequest(string url, string method, byte[] data, Dictionary<string, string> headers)
    {
        UnityWebRequest request = new UnityWebRequest(url, method);
        request.uploadHandler = new UploadHandlerRaw(data);
        request.downloadHandler = new DownloadHandlerBuffer();
        foreach (KeyValuePair<string, string> header in headers)
        {
            request.SetRequestHeader(header.Key, header.Value);
        }
        return request;
    }
}
