using UnityEngine;
using System.Linq;

public static class UIExtensions
{
    /// More Coordinate Conversions:
    public static Vector2 WorldPositionToScreenPixels(this Transform transform, Camera worldspaceCamera, Camera uiCamera, RectTransform displayingUIElement)
    {
        return WorldPositionToScreenPixels(transform.position, worldspaceCamera, uiCamera, displayingUIElement);
    }

    /// Converts a point from 3D world coordinates to UI screen canvas coordinates, knowing:
    /// - The camera used by UI - Should be set to null if in screen-space overlay mode.
    /// - The UI element that will "follow" the coordinate using the anchoredPosition parameter.
    /// - The world-space camera used to project the point.
    public static Vector2 WorldPositionToScreenPixels(this Vector3 worldPoint, Camera worldspaceCamera, Camera uiCamera, RectTransform displayingUIElement)
    {
        Vector3[] elementWorldCorners = new Vector3[4];
        displayingUIElement.GetWorldCorners(elementWorldCorners);

        // Taking min and max over the four corners gives an axis-aligned screen rect, even when
        // the element is rotated.
        Vector3 rectMin = new Vector3(elementWorldCorners.Min(o => o.x), elementWorldCorners.Min(o => o.y));
        Vector3 rectMax = new Vector3(elementWorldCorners.Max(o => o.x), elementWorldCorners.Max(o => o.y));

        // In screen-space overlay mode uiCamera is null, and world coordinates are then used
        // directly as screen pixels.
        rectMin = RectTransformUtility.WorldToScreenPoint(uiCamera, rectMin);
        rectMax = RectTransformUtility.WorldToScreenPoint(uiCamera, rectMax);


        Vector3 wSPC = worldspaceCamera.WorldToScreenPoint(worldPoint);       
        // Normalizes the point against the world camera's pixel size. For example, x = 540 on a
        // 1080 px camera gives 0.5.
        float relDifferenceX = Utils.ScaleValue(wSPC.x, 0, worldspaceCamera.pixelWidth, 0, 1);
        float relDifferenceY = Utils.ScaleValue(wSPC.y, 0, worldspaceCamera.pixelHeight, 0, 1);

        // Remap the 0..1 normalized value into the screen space bounding rect of our UI element.
        float xx = Utils.ScaleValue(relDifferenceX, 0, 1, rectMin.x, rectMax.x);
        // Unity screen y starts at the bottom. Subtracting from Screen.height makes the result
        // measured from the top.
        float yy = Screen.height - Utils.ScaleValue(relDifferenceY, 0, 1, rectMin.y, rectMax.y);
        return new Vector2(xx, yy);
    }

    /// Applies the transformation required to map a screen point expressed in pixel coordinates
    /// into the UI space of a given canvas's RectTransform.
    public static Vector2 ScreenPixelPositionToUI(this Vector2 screenPixelPoint, Canvas uiCanvas)
    {
        RectTransform canvasRT = uiCanvas.GetComponent<RectTransform>();
        Rect canvasRect = canvasRT.rect;
        float xx = Utils.ScaleValue(screenPixelPoint.x, 0, Screen.width, canvasRect.xMin, canvasRect.xMax);
        // yMax and yMin are swapped, so a top-origin y of 0 maps to the canvas top
        // (canvasRect.yMax).
        float yy = Utils.ScaleValue(screenPixelPoint.y, 0, Screen.height, canvasRect.yMax, canvasRect.yMin);

        return new Vector2(xx, yy);
    }

    /// Applies the transformation required to map a screen point expressed in pixel coordinates
    /// into the UI space of a given canvas's RectTransform.
    public static void MoveToScreenPixelPosition(this RectTransform transform, Canvas uiCanvas, Vector2 screenPixels)
    {
        Vector2 canvasPoint = ScreenPixelPositionToUI(screenPixels, uiCanvas);

        transform.anchoredPosition = canvasPoint;
    }

    /// Applies the transformation required to map a screen point expressed in pixel coordinates
    /// into the 3D space given a camera.
    public static void MoveToScreenPixelPosition(this Transform transform, Vector2 screenPixelCoord, Camera camera3D, float depthFromCameraDistance = -1.0f)
    {
        // Converts the top-origin y back to Unity's bottom-origin screen space before casting the
        // ray.
        screenPixelCoord.y = Screen.height - screenPixelCoord.y;

        Ray mouseToWorldRay = camera3D.ScreenPointToRay(screenPixelCoord);
        // A negative depth keeps the object's current distance from the camera.
        if (depthFromCameraDistance < 0)
        {
            depthFromCameraDistance = Vector3.Distance(camera3D.transform.position, transform.position);
        }
        transform.position = mouseToWorldRay.origin + mouseToWorldRay.direction * depthFromCameraDistance;
    }
}
