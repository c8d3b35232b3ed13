/*
 * Draws a debug overlay listing every trophy from the game data in a scrollable gray panel, one
 * row per trophy. The left column shows the row number and the shortened trophy id, and the right
 * column shows progress against the target and the share of players holding it. Layout sizes are
 * computed once in Start against a 2048-pixel-wide reference. OnGUI then rebuilds every row each
 * GUI pass, coloring completed trophies green.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class DebugTrophyRoomDisplay : MonoBehaviour
{
    public Vector2 scrollPosition = Vector2.zero;

    private Vector2 padding;
    private Vector2 chartSize;
    private float screenScale;
    private GUIStyle textStyle;
    private Vector2 labelSize;
    private Rect chartRect;

    void Start()
    {
        // Scale against a 2048-wide reference: a 1024-wide screen gives 0.5, so the 100-unit
        // padding becomes 50 pixels.
        screenScale = Screen.width / 2048f;
        padding = new Vector2(100, 100) * screenScale;
        chartSize = new Vector2(Screen.width, Screen.height) - padding * 2;
        labelSize = new Vector2(chartSize.x, 50 * screenScale);
        // Offset by half the padding and sized to the chart plus one padding, leaving a
        // half-padding margin on each side: on 1024x768 padding is (50,50), chartSize is (924,668)
        // and the rect is (25,25) with size (974,718).
        chartRect = new Rect(padding / 2, chartSize + padding);
        textStyle = new GUIStyle
        {
            fontSize = Mathf.RoundToInt(30 * screenScale),
            alignment = TextAnchor.MiddleLeft,
            fontStyle = FontStyle.Bold,
            fixedWidth = 4
        };
    }

    void OnGUI()
    {
        GUI.color = Color.gray;
        GUI.DrawTexture(chartRect, Texture2D.whiteTexture);

        PioneerTrophies trophies = GameData.Instance.getTrophies();

        // Snapshot the keys so rows can be addressed by index i, which also supplies the displayed
        // row number.
        var trophyKeys = trophies.TrophiesDictionary.Keys.ToList();

        scrollPosition = GUI.BeginScrollView(chartRect, scrollPosition, new Rect(0, 0, chartRect.x, trophyKeys.Count * labelSize.y + padding.y * 2));

        for (int i = 0; i < trophyKeys.Count; i++)
        {
            Trophy trophy = trophies.TrophiesDictionary[trophyKeys[i]];

            textStyle.normal.textColor = trophy.IsProgressCompleted() ? new Color(0.0f, 0.7f, 0.0f) : Color.black;

            StringBuilder builder = new StringBuilder();

            builder.Append(string.Format("{0,-4}", i + 1));
            builder.Append(" ");
            // Drops the first 7 characters of the id; Id must be at least 7 characters long or
            // Remove throws.
            builder.Append(string.Format("{0,-40}", trophy.Id.Remove(0, 7)));

            GUI.Label(new Rect(new Vector2(0, labelSize.y * i) + padding, labelSize), builder.ToString(), textStyle);

            // Reuses the same builder for the second column by clearing it rather than allocating
            // a new one.
            builder.Length = 0;
            builder.Append(GameData.Instance.GetTrophyProgress(trophy));
            builder.Append("/");
            builder.Append(string.Format("{0,-10}", trophy.TargetValueProgress));
            builder.Append(TrophiesManager.GetPercentageOfPlayersThatHaveTrophy(trophy.Id));
            builder.Append("% PLAYERS");

            // The second column starts 900 reference units from the left edge, scaled the same way
            // as the padding.
            GUI.Label(new Rect(new Vector2(900 * screenScale, labelSize.y * i) + padding, labelSize), builder.ToString(), textStyle);
        }
        GUI.EndScrollView();
    }
}
