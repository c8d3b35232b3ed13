using UnityEngine;

[CreateAssetMenu(fileName = "NewMapGeneratorBrushPattern", menuName = "Config/MapGenerator/BrushPattern")]
public class MapGeneratorBrushPattern : ScriptableObject
{
	// This array is a hack which allows serializing 2D arrays.
	public TileRule[] TileRules = new TileRule[3 * 3];
	public TileRule[,] TileRulesGrid = new TileRule[3, 3];

	private void OnEnable()
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				// Row-major unpacking: row 1, column 2 reads index 5. TileRules must hold all nine
				// entries.
				TileRulesGrid[i, j] = TileRules[i * 3 + j];
			}
		}
	}
}
