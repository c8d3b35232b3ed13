/*
 * Places prefab tiles on a grid map by matching 3x3 neighbourhood rule patterns. The constructor
 * expands each brush pattern into four quarter-turn rotations, stored in order, and caches the
 * four matching Y-axis rotations. ApplyBrush walks every cell not already replaced. A cell whose
 * value shares a bit with the target rule is tested against the rotated patterns in order, and the
 * first match instantiates a random prefab from that pattern's container.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorTileBrushPlacer
{
    private readonly int targetTileRule;
    private readonly int neighbourTileRule;

    /// <summary>
    /// Holds four entries per brush pattern, in brush order and then rotations 0, 90, 180, 270.
    /// Lookup stops at the first match, so earlier entries take priority.
    /// </summary>
    private List<MapGeneratorRuleRotation> allPatternsList = new List<MapGeneratorRuleRotation>();
    private readonly MapGeneratorBrush mapGeneratorBrush;

    /// <summary>
    /// Keyed by degrees. Every stored Rotation and every random pick is one of these four keys.
    /// </summary>
    private readonly Dictionary<int, Quaternion> cachedQuaternions;
    public List<UnityEngine.Object> ObjectList;

    public MapGeneratorTileBrushPlacer(int targetTileRule, int neighbourTileRule, MapGeneratorBrush mapGeneratorBrush)
    {
        this.targetTileRule = targetTileRule;
        this.neighbourTileRule = neighbourTileRule;
        this.mapGeneratorBrush = mapGeneratorBrush;

        for (int i = 0; i < mapGeneratorBrush.BrushPrefabsPatterns.Count; i++)
        {
            addPatternsRotations(allPatternsList, mapGeneratorBrush.BrushPrefabsPatterns[i]);
        }

        cachedQuaternions = new Dictionary<int, Quaternion>()
        {
            {0, Quaternion.identity },
            {90, Quaternion.Euler(0f, 90f, 0f) },
            {180, Quaternion.Euler(0f, 180f, 0f) },
            {270, Quaternion.Euler(0f, 270f, 0f) }
        };
    }

    private void addPatternsRotations(List<MapGeneratorRuleRotation> patternsList, BrushPrefabsPattern brushPrefabsPattern)
    {
        var startPattern = brushPrefabsPattern.Pattern.TileRulesGrid;
        for (int i = 0; i <= 3; i++)
        {
            patternsList.Add(new MapGeneratorRuleRotation()
            {
                Rotation = i * 90,
                RulePattern = startPattern,
                Prefabs = brushPrefabsPattern.PrefabsContainer,
                RandomRotation = brushPrefabsPattern.AllowAnyRotation
            });
            // Each pass rotates the previous grid, so entry i is the original turned i
            // quarter-turns and its Rotation is i * 90.
            startPattern = rotatePattern(startPattern);
        }
    }
    private TileRule[,] rotatePattern(TileRule[,] pattern)
    {
        // Result cell [r, c] takes source cell [2 - c, r]. For example, new [0, 0] is old [2, 0]
        // and new [2, 0] is old [2, 2].
        return new TileRule[,]
        {
            {pattern[2,0], pattern[1,0], pattern[0,0]},
            {pattern[2,1], pattern[1,1], pattern[0,1]},
            {pattern[2,2], pattern[1,2], pattern[0,2]}
        };
    }

    private bool isTileMatchingTarget(int[,] mapData, int x, int y)
    {
        // Bitwise test: any bit shared with targetTileRule counts, unlike the exact equality used
        // for neighbour cells.
        return (mapData[x, y] & targetTileRule) != 0;
    }

    private bool isTileMatchingPattern(int[,] mapData, int x, int y, TileRule[,] pattern)
    {
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (pattern[i, j] == TileRule.Any)
                {
                    continue;
                }

                // Pattern cell [1, 1] is the tile itself, and offsets of -1 to 1 cover its eight
                // neighbours.
                var xIndex = i + x - 1;
                var yIndex = j + y - 1;

                // Off the map, Match fails while DontMatch passes, so the map edge behaves as a
                // non-neighbour cell.
                if (MathUtils.IsOutOfBounds(new Vector2Int(xIndex, yIndex), mapData))
                {
                    if (pattern[i, j] == TileRule.Match)
                    {
                        return false;
                    }
                }
                else
                {
                    if (pattern[i, j] == TileRule.Match && mapData[xIndex, yIndex] != neighbourTileRule)
                    {
                        return false;
                    }

                    // DontMatch requires the cell to equal targetTileRule exactly, not merely to
                    // differ from the neighbour value.
                    if (pattern[i, j] == TileRule.DontMatch && mapData[xIndex, yIndex] != targetTileRule)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public GameObject[,] ApplyBrush(int[,] mapData, bool[,] replacedTiles, Transform parent = null)
    {
        var instantiatedList = new GameObject[mapData.GetLength(0), mapData.GetLength(1)];

        // Replaced with a new empty list on every call.
        ObjectList = new List<Object>();

        for (int i = 0; i < mapData.GetLength(0); i++)
        {
            for (int j = 0; j < mapData.GetLength(1); j++)
            {
                // replacedTiles must be at least as large as mapData. Skipped cells stay null in
                // the result.
                if (replacedTiles[i, j])
                {
                    continue;
                }

                instantiatedList[i, j] = instantiateMatchingTile(mapData, i, j, parent);
            }
        }

        return instantiatedList;
    }

    private GameObject instantiateMatchingTile(int[,] mapData, int x, int y, Transform parent = null)
    {
        if (isTileMatchingTarget(mapData, x, y))
        {
            for (int i = 0; i < allPatternsList.Count; i++)
            {
                if (isTileMatchingPattern(mapData, x, y, allPatternsList[i].RulePattern))
                {
                    // Random.Range with int arguments excludes 4, so the pick is 0, 90, 180 or
                    // 270.
                    var tileRotation = allPatternsList[i].RandomRotation ? cachedQuaternions[UnityEngine.Random.Range(0, 4) * 90] : cachedQuaternions[allPatternsList[i].Rotation];
                    var randomGameObject = allPatternsList[i].Prefabs.GetRandomPrefab();
                    // Grid cells are 5 world units apart on X and Z, so cell (2, 3) lands at (10,
                    // 0, 15).
                    return Object.Instantiate(randomGameObject, new Vector3(x * 5, 0, y * 5), tileRotation, parent);
                }
            }
        }

        // Non-target cells and cells matching no pattern yield null.
        return null;
    }
}
