/*
 * Builds a random city map on a grid when the component wakes. A seed sets the map size and cuts
 * each axis into sectors. A connected group of road sectors is then grown, and each one is ringed
 * with a two-lane road. Later steps add exit roads to the border, shift some intersections, turn a
 * run of border sectors into a river, thread one-way narrow roads through wide empty blocks, cut
 * parking lots beside roads and mark bridges where a road runs between water on both sides. All
 * steps edit the shared mapData bit grid, the roadDirectionMap of lane headings and the markers
 * lists, so their order in Awake matters. Most steps reseed Random with the same seed, so each
 * step's draws restart rather than continue from the previous one; the finished grids go to the
 * placer classes and a navigation mesh is baked last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Vector2Int = UnityEngine.Vector2Int;
using Random = UnityEngine.Random;

/// <summary>
/// All work runs once in Awake. The grids below are indexed [x, y], with the first index along the
/// map width.
/// </summary>
public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Handed to every placer and to both brush passes; Awake reads it without a null check, so it
    /// must be assigned before the object wakes.
    /// </summary>
    public MapGeneratorPrefabs Prefabs;

    public const float CellSize = 5;

    /// <summary>
    /// Tile bits per cell, as listed in Awake. Most steps assign whole values (1, 2 or 4) instead
    /// of OR-ing, so a later step can wipe bits an earlier one set; only bridge marking ORs in 8.
    /// </summary>
    private int[,] mapData;
    /// <summary>
    /// Lane heading per tile in the degree values used by MathUtils.Vector2IntToRotation, or -1
    /// where no car should drive; passed to the road details placer.
    /// </summary>
    private int[,] roadDirectionMap;
    /// <summary>
    /// Set here only by markSkewedTiles around shifted intersections; the road details, buildings
    /// and brush placers receive it.
    /// </summary>
    private bool[,] replacedTiles;
    /// <summary>
    /// Never written in this class: it starts all false and is passed first to the objectives
    /// placer, then to the wall, road detail and building placers.
    /// </summary>
    private bool[,] blockedTiles;

    // Key (agregar nuevos aquí si agregas nuevos métodos en el futuro)
    // intersections: puntos corresponden a la cara donde el carro puede girar a la derecha
    // narrowRoadsStarts
    // narrowRoadsEnds
    // exitRoads
    // distortions
    // bridges
    // parkings
    private Dictionary<string, List<Vector2Int>> markers;

    /// <summary>
    /// Shared by every step that reseeds Random and passed to the objectives, road details and
    /// buildings placers, so one seed reproduces the whole map.
    /// </summary>
    private int randomSeed;

    /// <summary>
    /// Side lengths are drawn from 40 to 50 inclusive because Awake adds one to the exclusive upper
    /// bound of Random.Range(int, int). Even the smallest size lets the first sector cut fit, which
    /// calculateSectorEdges relies on when it reads the second edge.
    /// </summary>
    private int minMapSize = 40;
    private int maxMapSize = 50;

    /// <summary>
    /// Sector widths are drawn from 10 to 16 inclusive, by the same +1 on the upper bound.
    /// </summary>
    private int minSectorSize = 10;
    private int maxSectorSize = 16;

    /// <summary>
    /// Runs the whole generation synchronously. The seed comes from the session when GameData
    /// exists; otherwise it is drawn from 0 to 32766.
    /// </summary>
    private void Awake()
    {
        if (GameData.Instance != null)
        {
            randomSeed = GameData.Instance.getSessionLevelSeed();
        }
        else
        {
            randomSeed = Random.Range(0, 32767);
        }
        
        // Seeding here fixes only the map-size draws below, because the sector edge calculation
        // reseeds before it draws again.
        Random.InitState(randomSeed);

        markers = new Dictionary<string, List<Vector2Int>>();

        Vector2Int mapSize = new Vector2Int(Random.Range(minMapSize, maxMapSize + 1), Random.Range(minMapSize, maxMapSize + 1));
        mapData = new int[mapSize.x, mapSize.y];
        roadDirectionMap = new int[mapSize.x, mapSize.y];
        replacedTiles = new bool[mapSize.x, mapSize.y];
        blockedTiles = new bool[mapSize.x, mapSize.y];

        // -1 means no heading. The wide-road, exit-road and narrow-road steps overwrite it on the
        // tiles they paint.
        for (int i = 0; i < roadDirectionMap.GetLength(0); i++)
        {
            for (int j = 0; j < roadDirectionMap.GetLength(1); j++)
            {
                roadDirectionMap[i, j] = -1;
            }
        }

        // Both calls reseed with the same seed, so both axes draw the same sequence of sector
        // sizes and differ only in how many cuts fit and how they are centred.
        List<int> sectorEdgesXAxis = calculateSectorEdges(mapSize.x);
        List<int> sectorEdgesYAxis = calculateSectorEdges(mapSize.y);

        // Keys are (column, row) sector indices, and the rectangles tile the map without gaps.
        Dictionary<Vector2Int, RectInt> sectorsRectangles = calculateSectorsRectangles(sectorEdgesXAxis, sectorEdgesYAxis, mapSize);
        // Road sectors are never on the outer ring of sectors. This lets markRoadSector write two
        // tiles past a sector and lets the exit-road code read the next sector edge.
        bool[,] selectedRoadSectors = selectRoadSectors(sectorEdgesXAxis.Count, sectorEdgesYAxis.Count);

        // MAP DATA BITS:
        // 1 Sidewalk
        // 2 Water
        // 4 Road
        // 8 On top of bridge

        markInitialSidewalks();
        // Order matters. Exit roads stop at the first road tile, so they need the rings.
        // Distortions look up intersection markers the rings add. Water avoids tiles next to
        // roads, so it comes after all wide roads. Narrow roads measure distance to road or water.
        // Lots are cut beside every road, and bridges are found in the final layout.
        markWideRoadsSectors(sectorsRectangles, selectedRoadSectors);
        selectAndMarkExitRoads(selectedRoadSectors, sectorEdgesXAxis, sectorEdgesYAxis, mapSize);
        applyWideRoadDistortions(selectedRoadSectors, sectorsRectangles);
        selectAndMarkWaterSectors(sectorsRectangles, selectedRoadSectors);
        eliminateNarrowWaterAreas();
        selectAndMarkNarrowRoads();
        selectAndMarkParkingLots();
        findAndMarkBridges();        

        // The objectives placer gets the grids before any scenery is spawned, and it receives the
        // same blockedTiles array that the later placers read.
        new MapGeneratorObjectivesPlacer().PlaceTiles(mapData, blockedTiles, randomSeed);

        new MapGeneratorWaterPlacer().PlaceTiles(Prefabs, mapData, transform);
        new MapGeneratorCollidersPlacer().PlaceTiles(Prefabs, mapData, transform);
        // The bridges placer works only from the marker pairs that findAndMarkBridges recorded,
        // not from the grid.
        new MapGeneratorBridgesPlacer().PlaceTiles(Prefabs, markers["bridges"], transform);
        new MapGeneratorWallsPlacer().PlaceTiles(Prefabs, mapData, blockedTiles, transform);
        new MapGeneratorRoadDetailsPlacer().PlaceTiles(Prefabs, mapData, roadDirectionMap, blockedTiles, replacedTiles, markers, randomSeed, transform);
        new MapGeneratorBuildingsPlacer().PlaceTiles(Prefabs, mapData, blockedTiles, replacedTiles, randomSeed, transform);

        // The sidewalk and water-edge brushes each get their own child container under this
        // generator.
        GameObject sidewalkContainer = new GameObject("SidewalkContainer");
        sidewalkContainer.transform.parent = transform;

        GameObject waterEdgesContainer = new GameObject("WaterEdgesContainer");
        waterEdgesContainer.transform.parent = transform;

        // Both brush passes run after every placer, so they see replacedTiles as the placers left
        // it.
        MapGeneratorTileBrushPlacer sidewalkPlacer = new MapGeneratorTileBrushPlacer(1, 4, Prefabs.SidewalkBrush);
        sidewalkPlacer.ApplyBrush(mapData, replacedTiles, sidewalkContainer.transform);

        MapGeneratorTileBrushPlacer waterEdgesPlacer = new MapGeneratorTileBrushPlacer(2, 1, Prefabs.WaterEdgesBrush);
        waterEdgesPlacer.ApplyBrush(mapData, replacedTiles, waterEdgesContainer.transform);

        // Baked last, because the surface collects physics colliders, and those must already exist
        // when BuildNavMesh runs.
        generateNavMeshSurface();
    }

    /// <summary>
    /// Builds one NavMeshSurface on a new child object from physics colliders on every layer except
    /// Player. The container is moved down by 2/24 of a unit after the build.
    /// </summary>
    private void generateNavMeshSurface()
    {
        GameObject navMeshContainer = new GameObject("NavMeshContainer");
        navMeshContainer.transform.parent = transform;

        NavMeshSurface navSurface = navMeshContainer.AddComponent<NavMeshSurface>();       
        // Masking out the Player layer keeps the player's own colliders out of the baked geometry.
        navSurface.layerMask = ~(1 << LayerMask.NameToLayer("Player"));
        navSurface.useGeometry = UnityEngine.AI.NavMeshCollectGeometry.PhysicsColliders;
        navSurface.BuildNavMesh();
        
        navMeshContainer.transform.position = new Vector3(
            0,
            -2.0f/24.0f,
            0);
    }

    /// <summary>
    /// Starts every tile as plain sidewalk (1), so later steps work on a full grid with no roads,
    /// whatever the array held before.
    /// </summary>
    private void markInitialSidewalks()
    {
        for (int i = 0; i < mapData.GetLength(0); i++)
        {
            for (int j = 0; j < mapData.GetLength(1); j++)
            {
                mapData[i, j] = 1;
            }
        }
    }

    /// <summary>
    /// Cuts up to 4 to 8 rectangular lots into the sidewalk beside existing roads, trying at most
    /// 50 random road tiles as seeds. From a seed it picks a non-road side and needs more than 3
    /// free tiles in that direction. It then slides left and right along road tiles with the same
    /// free depth to find a straight frontage. Two tiles are kept free at each end, and the lot,
    /// with even length of at least 4 and width 1 to 3, is filled with road so it joins the street.
    /// </summary>
    private void selectAndMarkParkingLots()
    {
        Random.InitState(randomSeed);

        markers.Add("parkings", new List<Vector2Int>());

        const int spawnBorder = 2;
        List<Vector2Int> availableLocations = new List<Vector2Int>();

        for (int i = spawnBorder; i < mapData.GetLength(0) - spawnBorder; i++)
        {
            for (int j = spawnBorder; j < mapData.GetLength(1) - spawnBorder; j++)
            {
                if ((mapData[i, j] & 4) > 0)
                {
                    availableLocations.Add(new Vector2Int(i, j));
                }
            }
        }

        int numberOfAttemps = 50;
        // Random.Range(4, 9) draws 4 to 8 lots. The loop returns once that many are placed;
        // otherwise it stops after 50 seeds.
        int totalParkingLots = Random.Range(4, 9);

        for (int i = 0; i < numberOfAttemps; i++)
        {
            int selectedIndex = Random.Range(0, availableLocations.Count);
            Vector2Int selectedLocation = availableLocations[selectedIndex];
            // Removing the seed keeps later attempts from reusing it. The list holds only road
            // tiles at least 2 tiles from the map border.
            availableLocations.RemoveAt(selectedIndex);

            // Only a side whose neighbour is inside the map and not road can hold a lot. Sides are
            // removed back to front so RemoveAt never shifts an entry that is still to be checked.
            List<Vector2Int> selectedLocationFreeNeighbors = new List<Vector2Int>() { Vector2Int.down, Vector2Int.left, Vector2Int.up, Vector2Int.right };

            for (int j = selectedLocationFreeNeighbors.Count - 1; j >= 0; j--)
            {
                Vector2Int neighbourLocation = selectedLocation + selectedLocationFreeNeighbors[j];
                if (MathUtils.IsOutOfBounds(neighbourLocation, mapData) ||
                    (mapData[neighbourLocation.x, neighbourLocation.y] & 4) > 0)
                {
                    selectedLocationFreeNeighbors.RemoveAt(j);
                }
            }

            if (selectedLocationFreeNeighbors.Count > 0)
            {
                int distanceToRoadOrWater = 0;

                Vector2Int selectedConstructionDirection = selectedLocationFreeNeighbors[Random.Range(0, selectedLocationFreeNeighbors.Count)];
                distanceToRoadOrWater = getPointDistanceToRoadOrWater(selectedLocation, selectedConstructionDirection);

                // More than 3 free tiles of depth keeps a lot off the next road or water, since
                // the width is at most 2 for a depth of 4 or 5 and at most 3 beyond that.
                if (distanceToRoadOrWater > 3)
                {
                    Vector2Int rightConstructionDirection = MathUtils.RotateVector2Int(selectedConstructionDirection, 90);
                    Vector2Int leftConstructionDirection = MathUtils.RotateVector2Int(selectedConstructionDirection, 270);
                    int maxRightSpace = 0, maxLeftSpace = 0;

                    // Walks sideways while each tile is still road and has exactly the same free
                    // depth, so the lot's back edge faces an even strip. maxRightSpace ends as the
                    // count of such tiles beyond the seed.
                    while (true)
                    {
                        Vector2Int rightExploredPoint = rightConstructionDirection * (maxRightSpace + 1) + selectedLocation;
                        if (getPointDistanceToRoadOrWater(rightExploredPoint, selectedConstructionDirection) == distanceToRoadOrWater && (mapData[rightExploredPoint.x, rightExploredPoint.y] & 4) > 0)
                        {
                            maxRightSpace++;
                        } else {
                            break;
                        }
                    }

                    // Same walk on the other side. The two counts plus the seed give the usable
                    // frontage.
                    while (true)
                    {
                        Vector2Int leftExploredPoint = leftConstructionDirection * (maxLeftSpace + 1) + selectedLocation;
                        if (getPointDistanceToRoadOrWater(leftExploredPoint, selectedConstructionDirection) == distanceToRoadOrWater && (mapData[leftExploredPoint.x, leftExploredPoint.y] & 4) > 0)
                        {
                            maxLeftSpace++;
                        } else {
                            break;
                        }
                    }

                    // Example: 5 tiles to the right and 6 to the left give 12 frontage tiles;
                    // after 2 are kept at each end, 8 remain. The length is then drawn from 4 to
                    // 8, and an odd draw such as 7 drops to 6, leaving 2 tiles of slack for the
                    // random shift below.
                    int maximumAvailableSpace = maxRightSpace + maxLeftSpace + 1;
                    maximumAvailableSpace -= 4;

                    if (maximumAvailableSpace > 3)
                    {
                        int selectedLength = Random.Range(4, maximumAvailableSpace + 1);                        
                        if (selectedLength % 2 != 0) { selectedLength--; }

                        int selectedWidth = 1;
                        // Inside this branch the depth is already above 3, so a second row is
                        // added on a 75% draw. A third row needs a depth above 5 and a 50% draw.
                        if (distanceToRoadOrWater > 3 && Random.Range(0f, 1f) > 0.25f)
                        {
                            selectedWidth++;
                        }

                        if (distanceToRoadOrWater > 5 && Random.Range(0f, 1f) > 0.5f)
                        {
                            selectedWidth++;
                        }

                        // Starts from the tile in front of the farthest right frontage tile, then
                        // steps two tiles left to keep the end margin. The lot extends leftward
                        // and outward from there.
                        Vector2Int gridStartingPoint = rightConstructionDirection * maxRightSpace + selectedLocation + selectedConstructionDirection;
                        gridStartingPoint += leftConstructionDirection * 2;

                        int remainingSpaceLength = maximumAvailableSpace - selectedLength;
                        if (remainingSpaceLength > 0)
                        {
                            // A shift of 0 up to the slack slides the lot along the frontage, so
                            // it need not sit at the right end.
                            int spacesToRandomize = Random.Range(0, remainingSpaceLength + 1);
                            gridStartingPoint += leftConstructionDirection * spacesToRandomize;
                        }

                        // The far corner lies width-1 tiles out from the road and length-1 tiles
                        // to the left. The min/max below turn the two corners into an inclusive
                        // box whatever the signs of the directions.
                        Vector2Int oppositeGridCorner = gridStartingPoint + (selectedConstructionDirection * (selectedWidth - 1)) + (leftConstructionDirection * (selectedLength - 1));

                        Vector2Int minRectangle = new Vector2Int(Mathf.Min(gridStartingPoint.x, oppositeGridCorner.x), Mathf.Min(gridStartingPoint.y, oppositeGridCorner.y));
                        Vector2Int maxRectangle = new Vector2Int(Mathf.Max(gridStartingPoint.x, oppositeGridCorner.x), Mathf.Max(gridStartingPoint.y, oppositeGridCorner.y)); ;

                        for (int x = minRectangle.x; x <= maxRectangle.x; x++)
                        {
                            for (int y = minRectangle.y; y <= maxRectangle.y; y++)
                            {
                                // Lot tiles become plain road (4). Later attempts and steps
                                // therefore treat them as street, both as seeds and when measuring
                                // depth.
                                mapData[x, y] = 4;
                            }
                        }

                        Vector2Int parkingEntrance = oppositeGridCorner + (rightConstructionDirection * (selectedLength - 1));
                        
                        // Each lot adds two consecutive markers, the far corner then the entrance,
                        // so readers of parkings can take them in pairs.
                        markers["parkings"].Add(oppositeGridCorner);
                        markers["parkings"].Add(parkingEntrance);
                        totalParkingLots--;

                        if (totalParkingLots == 0) { return; }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts tiles starting next to point and stepping in direction, until the map edge, a road
    /// bit or a water bit; point itself is not tested. Example: sidewalk, sidewalk, sidewalk, then
    /// road gives 3. Zero means the very next tile is road, water or outside the map.
    /// </summary>
    private int getPointDistanceToRoadOrWater(Vector2Int point, Vector2Int direction)
    {
        int distance = 0;
        Vector2Int exploredPoint = point + direction;

        while (!MathUtils.IsOutOfBounds(exploredPoint, mapData) && (mapData[(int)exploredPoint.x, (int)exploredPoint.y] & 4) == 0 && (mapData[(int)exploredPoint.x, (int)exploredPoint.y] & 2) == 0)
        {
            exploredPoint += direction;
            distance++;
        }

        return distance;
    }
    /// <summary>
    /// Looks for the exact cross-section water, sidewalk, road, road, sidewalk, water along each of
    /// the four border lines and marks a bridge wherever it matches. Values are compared exactly,
    /// so a tile carrying extra bits, such as an earlier bridge mark, does not match.
    /// </summary>
    private void findAndMarkBridges()
    {        
        int[] pattern = new int[] { 2, 1, 4, 4, 1, 2 };

        int maxX = mapData.GetLength(0) - 1;
        int maxZ = mapData.GetLength(1) - 1;

        markers.Add("bridges", new List<Vector2Int>());

        // The scans run along the y = 0 row with x rising, the x = maxX column with y rising, the
        // y = maxZ row with x falling, and the x = 0 column with y falling.
        findAndMarkBridgesInDirection(pattern, new Vector2Int(1, 0), new Vector2Int(0, 0));
        findAndMarkBridgesInDirection(pattern, new Vector2Int(0, 1), new Vector2Int(maxX, 0));
        findAndMarkBridgesInDirection(pattern, new Vector2Int(-1, 0), new Vector2Int(maxX, maxZ));
        findAndMarkBridgesInDirection(pattern, new Vector2Int(0, -1), new Vector2Int(0, maxZ));
    }

    /// <summary>
    /// Slides a six-tile window along one border line. patternCheckingCount is the last start
    /// offset whose window still fits, so on a 40-tile line offsets 0 to 34 are tried. Each match
    /// starts a bridge walk at right angles to the line.
    /// </summary>
    private void findAndMarkBridgesInDirection(int[] pattern, Vector2Int checkDirection, Vector2Int startingPoint)
    {
        int patternCheckingCount = checkDirection.x != 0 
            ? mapData.GetLength(0) - pattern.Length 
            : mapData.GetLength(1) - pattern.Length;

        for (int i = 0; i <= patternCheckingCount; i++)
        {
            Vector2Int checkingStartPoint = startingPoint + checkDirection * i;

            bool patternMatched = checkPatternInDirection(pattern, checkDirection, checkingStartPoint);

            if (patternMatched)
            {
                Vector2Int bridgeDirection = MathUtils.RotateVector2Int(checkDirection, 90);
                markBridgeInDirection(bridgeDirection, checkingStartPoint, pattern);
            }
        }
    }

    /// <summary>
    /// Returns true only when every tile of the window, stepping from startPoint in direction,
    /// equals its pattern value exactly. It does no bounds checks, so the caller must keep the
    /// whole window inside the map.
    /// </summary>
    private bool checkPatternInDirection(int[] pattern, Vector2Int direction, Vector2Int startPoint)
    {        
        for (int i = 0; i < pattern.Length; i++)
        {
            if (mapData[startPoint.x + i * direction.x, startPoint.y + i * direction.y] != pattern[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Steps row by row away from the starting row and rereads the same six-tile cross-section each
    /// time, until a row stops matching. It then ORs bit 8 into the two sidewalk tiles (pattern
    /// positions 1 and 4) of the matched stretch. The sidewalk tile at position 1 in the first and
    /// last marked rows becomes the bridge's marker pair.
    /// </summary>
    private void markBridgeInDirection(Vector2Int direction, Vector2Int startPoint, int[] pattern)
    {
        bool found = true;
        Vector2Int checkingPoint = startPoint;
        Vector2Int patternCheckingDirection = MathUtils.RotateVector2Int(direction, 270);
        int bridgeLength = 0;

        while (found)
        {
            checkingPoint += direction;
            bridgeLength++;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (mapData[checkingPoint.x + i * patternCheckingDirection.x, checkingPoint.y + i * patternCheckingDirection.y] != pattern[i])
                {
                    found = false;
                }
            }
        }

        // The loop also counted the row that failed, so one is taken off. Example: if three rows
        // match and the fourth fails, bridgeLength ends at 3, and the marking below covers the
        // starting row and the two after it.
        bridgeLength--;        
        checkingPoint = startPoint;

        for (int i = 0; i < bridgeLength; i++)
        {
            mapData[checkingPoint.x + patternCheckingDirection.x, checkingPoint.y + patternCheckingDirection.y] |= 8;
            mapData[checkingPoint.x + 4 * patternCheckingDirection.x, checkingPoint.y + 4 * patternCheckingDirection.y] |= 8;

            checkingPoint += direction;
        }

        // The end marker uses bridgeLength - 1, so it lands on the last row marked above.
        markers["bridges"].Add(startPoint + patternCheckingDirection);
        markers["bridges"].Add(startPoint + patternCheckingDirection + direction * (bridgeLength - 1));
    }

    /// <summary>
    /// One pass over plain water tiles (exactly 2) at least 2 tiles from the border. The flags test
    /// bit 1, the sidewalk bit. A tile turns to sidewalk when three or more side neighbours have
    /// it, or both of an opposite pair do. The grid is edited in place in index order, so a tile
    /// that changes can make a later neighbour qualify in the same pass. Example: water with
    /// sidewalk at y-1 and y+1 is a one-tile strip and is removed.
    /// </summary>
    private void eliminateNarrowWaterAreas()
    {
        int borderSize = 2;

        for (int i = borderSize; i < mapData.GetLength(0) - borderSize; i++)
        {
            for (int j = borderSize; j < mapData.GetLength(1) - borderSize; j++)
            {
                if (mapData[i, j] == 2)
                {
                    bool rightHasRoad = (mapData[i, j + 1] & 1) != 0;
                    bool leftHasRoad = (mapData[i, j - 1] & 1) != 0;
                    bool upHasRoad = (mapData[i - 1, j] & 1) != 0;
                    bool downHasRoad = (mapData[i + 1, j] & 1) != 0;
                    int checkSum = 0;

                    if (rightHasRoad) { checkSum++; }
                    if (leftHasRoad) { checkSum++; }
                    if (upHasRoad) { checkSum++; }
                    if (downHasRoad) { checkSum++; }

                    if (checkSum >= 3 || (leftHasRoad && rightHasRoad) || (upHasRoad && downHasRoad))
                    {
                        mapData[i, j] = 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns an unbroken run of outer-ring sectors into a river. The ring is listed as a loop: row
    /// 0 by rising x, the last column by rising y, the last row back, then the first column back
    /// down. That gives 2 * (columns + rows) - 4 entries. A run of 2 up to entries - 2 is drawn and
    /// wraps with modulo. Example: 4 by 4 sectors give 12 entries, so the river covers 2 to 10 of
    /// them.
    /// </summary>
    private void selectAndMarkWaterSectors(Dictionary<Vector2Int, RectInt> sectorsRects, bool[,] selectedRoadSectors)
    {
        Random.InitState(randomSeed);

        int totalSectorsOuter = 2 * (selectedRoadSectors.GetLength(0) + selectedRoadSectors.GetLength(1)) - 4;
        int totalRiverSectors = Random.Range(2, totalSectorsOuter - 1);
        // The start slot is drawn from 0 up to the ring count inclusive. The modulo below maps the
        // top value back to slot 0.
        int downRightDiagonalRiverInitSlot = Random.Range(0, totalSectorsOuter + 1);

        List<Vector2Int> outerSectorLocations = new List<Vector2Int>();
        List<Vector2Int> river = new List<Vector2Int>();

        for (int i = 0; i < selectedRoadSectors.GetLength(0); i++) { outerSectorLocations.Add(new Vector2Int(i, 0)); }
        for (int i = 1; i < selectedRoadSectors.GetLength(1); i++) { outerSectorLocations.Add(new Vector2Int(selectedRoadSectors.GetLength(0) - 1, i)); }
        for (int i = selectedRoadSectors.GetLength(0) - 2; i >= 0; i--) { outerSectorLocations.Add(new Vector2Int(i, selectedRoadSectors.GetLength(1) - 1)); }
        for (int i = selectedRoadSectors.GetLength(1) - 2; i >= 1; i--) { outerSectorLocations.Add(new Vector2Int(0, i)); }

        for (int i = 0; i < totalRiverSectors; i++)
        {
            int currentIndex = (downRightDiagonalRiverInitSlot + i) % totalSectorsOuter;
            river.Add(outerSectorLocations[currentIndex]);
        }

        foreach (Vector2Int sectorLocation in river)
        {
            RectInt sectorRect = sectorsRects[sectorLocation];

            for (int i = sectorRect.x; i < sectorRect.x + sectorRect.width; i++)
            {
                for (int j = sectorRect.y; j < sectorRect.y + sectorRect.height; j++)
                {
                    bool hasRight = i < mapData.GetLength(0) - 1;
                    bool hasLeft = i > 0;
                    bool hasUp = j < mapData.GetLength(1) - 1;
                    bool hasDown = j > 0;

                    // A tile becomes water only when none of its eight neighbours has the road
                    // bit, so a strip at least one tile wide stays between every road and the
                    // river. Neighbours outside the map count as clear.
                    bool tileCanBecomeRiver = (!hasRight || (mapData[i + 1, j] & 4) == 0)
                        && (!hasUp || (mapData[i, j + 1] & 4) == 0)
                        && (!hasLeft || (mapData[i - 1, j] & 4) == 0)
                        && (!hasDown || (mapData[i, j - 1] & 4) == 0)
                        && (!hasRight || !hasDown || (mapData[i + 1, j - 1] & 4) == 0)
                        && (!hasLeft || !hasDown || (mapData[i - 1, j - 1] & 4) == 0)
                        && (!hasLeft || !hasUp || (mapData[i - 1, j + 1] & 4) == 0)
                        && (!hasRight || !hasUp || (mapData[i + 1, j + 1] & 4) == 0);

                    if (tileCanBecomeRiver)
                    {
                        mapData[i, j] = 2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Repeatedly picks among the cells farthest from any road or water and, where possible, runs a
    /// one-tile, one-way road through that cell in two directions until both ends meet road, water
    /// or the map edge. The loop ends when no candidate is left or the largest distance found is 4
    /// or less. A start with fewer than two usable directions bans its 5 by 5 neighbourhood, so
    /// later rounds pick elsewhere.
    /// </summary>
    private void selectAndMarkNarrowRoads()
    {
        Random.InitState(randomSeed);
        List<Vector2Int> farthestCellsFromRoads = new List<Vector2Int>();
        bool[,] bannedRoadStartPoints = new bool[mapData.GetLength(0), mapData.GetLength(1)];
        int highestNumber = int.MaxValue;
        int highestNumberThreshold = 4;
        
        markers.Add("narrowRoadsEnds", new List<Vector2Int>());
        markers.Add("narrowRoadsStarts", new List<Vector2Int>());
        
        while(highestNumber > highestNumberThreshold)
        {
            // Recomputed every round, because the road just added changes the distances.
            int[,] roadDistanceMap = calculateRoadDistanceMap();
            highestNumber = calculatePointsFarthestFromRoads(roadDistanceMap, farthestCellsFromRoads, bannedRoadStartPoints);
            if (farthestCellsFromRoads.Count == 0)
            {
                break;
            }
            
            Vector2Int chosenRoadStart = farthestCellsFromRoads[Random.Range(0, farthestCellsFromRoads.Count)];
            List<Vector2Int> options = new List<Vector2Int>() { Vector2Int.down, Vector2Int.left, Vector2Int.up, Vector2Int.right };
            
            for (int i = options.Count - 1; i >= 0; i--)
            {
                bool optionVerificationResult = isNarrowRoadDirectionValid(chosenRoadStart, options[i]);                
                if (!optionVerificationResult)
                {
                    options.RemoveAt(i);
                }
            }
            
            // Se crean dos sentidos y en ambos sentidos hay espacio (se marca una ruta estrecha)
            if (options.Count > 1)
            {
                mapData[chosenRoadStart.x, chosenRoadStart.y] = 4;
                Vector2Int[] randomDirections = new Vector2Int[2];

                // Two distinct directions are drawn. The first branch is built forward and the
                // second backward with a reversed heading, so traffic comes in along the second
                // branch, passes the start and leaves along the first. randomDirections keeps the
                // flow heading on each side for the start tile.
                for (int i = 0; i < 2; i++)
                {
                    Vector2Int randomDirection = options[Random.Range(0, options.Count)];
                    Vector2Int chosenConstructionDirection = chosenRoadStart;

                    if (i % 2 != 0)
                    {
                        randomDirections[i] = randomDirection * -1;
                    }
                    else
                    {
                        randomDirections[i] = randomDirection;
                    }

                    options.Remove(randomDirection);
                    markNarrowRoadInDirection(chosenConstructionDirection + randomDirection, randomDirection, roadDistanceMap, i % 2 == 0);
                }

                int rotationDir1 = MathUtils.Vector2IntToRotation(randomDirections[0]);
                int rotationDir2 = MathUtils.Vector2IntToRotation(randomDirections[1]);

                // The start tile's heading is the mean of the two flow headings. Because the
                // branches differ, the flows are either equal or a quarter turn apart. A pair
                // whose values differ by 270, such as 0 and 270, would give a plain mean of 135,
                // so 315 is used there instead. Example: 90 and 180 give 135.
                int avgRotation = (rotationDir1 + rotationDir2)/2;
                
                if (Mathf.Abs(rotationDir1 - rotationDir2) == 270)
                {
                    avgRotation = 315;
                }

                roadDirectionMap[(int)chosenRoadStart.x, (int)chosenRoadStart.y] = avgRotation;
            }
            else
            {
                // Bans the 5 by 5 block centred on the rejected start, clipped to the map, so
                // calculatePointsFarthestFromRoads skips those cells in later rounds.
                for (int i = (int)chosenRoadStart.x - 2; i <= (int)chosenRoadStart.x + 2; i++)
                {
                    for (int j = (int)chosenRoadStart.y - 2; j <= (int)chosenRoadStart.y + 2; j++)
                    {
                        if(!MathUtils.IsOutOfBounds(new Vector2Int(i, j), mapData))
                        {
                            bannedRoadStartPoints[i, j] = true;
                        }                        
                    }
                }  
            }                     
        }
    }
    
    /// <summary>
    /// Walks from the start in roadDirection and succeeds as soon as it steps onto a road tile or
    /// off the map; that final tile's sides are not checked. Every earlier tile must have three
    /// tiles on each side that are inside the map and free of road and water, and must not be water
    /// itself; otherwise the walk fails. The start tile is not tested.
    /// </summary>
    private bool isNarrowRoadDirectionValid(Vector2Int currentRoadPoint, Vector2Int roadDirection)
    {
        Vector2Int rightDirection = MathUtils.RotateVector2Int(roadDirection, 90);
        Vector2Int leftDirection = MathUtils.RotateVector2Int(roadDirection, 270);

        Vector2Int[] positionsToVerify = new Vector2Int[6];

        while(true)
        {            
            currentRoadPoint = currentRoadPoint + roadDirection;

            positionsToVerify[0] = currentRoadPoint + rightDirection;
            positionsToVerify[1] = currentRoadPoint + rightDirection + rightDirection;
            positionsToVerify[2] = currentRoadPoint + rightDirection + rightDirection + rightDirection;
            positionsToVerify[3] = currentRoadPoint + leftDirection;
            positionsToVerify[4] = currentRoadPoint + leftDirection + leftDirection;
            positionsToVerify[5] = currentRoadPoint + leftDirection + leftDirection + leftDirection;

            if(MathUtils.IsOutOfBounds(currentRoadPoint, mapData) || (mapData[(int)currentRoadPoint.x, (int)currentRoadPoint.y] & 4) > 0)
            {                
                return true;
            }

            for(int i = 0; i < positionsToVerify.Length; i++)
            {
                if(MathUtils.IsOutOfBounds(positionsToVerify[i], mapData) || (mapData[(int)positionsToVerify[i].x, (int)positionsToVerify[i].y] & (4 | 2)) > 0)
                {
                    return false;
                }
            }
            
            if((mapData[(int)currentRoadPoint.x, (int)currentRoadPoint.y] & 2) > 0)
            {                
                return false;
            }
        }
    }
    
    /// <summary>
    /// Paints road and one heading from currentRoadPoint onward, until the next tile is outside the
    /// map or had distance 0 (road or water) in the map from the start of this round. A forward
    /// branch stores its last painted tile and the tile beyond it as narrowRoadsEnds, and that tile
    /// may lie outside the map. A backward branch stores only its last painted tile as
    /// narrowRoadsStarts.
    /// </summary>
    private void markNarrowRoadInDirection(Vector2Int currentRoadPoint, Vector2Int roadDirection, int[,] roadDistanceMap, bool forwardDirection)
    {
        int narrowRoadDirectionRotation = forwardDirection ? MathUtils.Vector2IntToRotation(roadDirection) : MathUtils.Vector2IntToRotation(roadDirection * -1);
        
        while(true)
        {
            mapData[(int)currentRoadPoint.x, (int)currentRoadPoint.y] = 4;
            roadDirectionMap[(int)currentRoadPoint.x, (int)currentRoadPoint.y] = narrowRoadDirectionRotation;
            currentRoadPoint = currentRoadPoint + roadDirection;
            
            if(MathUtils.IsOutOfBounds(currentRoadPoint, mapData) || roadDistanceMap[(int)currentRoadPoint.x, (int)currentRoadPoint.y] == 0)
            {
                if(forwardDirection)
                {
                    markers["narrowRoadsEnds"].Add(currentRoadPoint - roadDirection);
                    markers["narrowRoadsEnds"].Add(currentRoadPoint);
                } 
                else 
                {
                    markers["narrowRoadsStarts"].Add(currentRoadPoint - roadDirection);
                }
                break;
            }
        }
    }
    
    /// <summary>
    /// For each cell, gives the number of steps along its row or column to the nearest road or
    /// water, as if road lay just outside the map. Each of the four sweeps keeps a counter that
    /// resets to 0 on road or water and grows by one on other tiles, and the minimum over all
    /// sweeps is kept. Example on one line S S R S S S: forward gives 1 2 0 1 2 3, backward 2 1 0 3
    /// 2 1, result 1 1 0 1 2 1.
    /// </summary>
    private int[,] calculateRoadDistanceMap()
    {
        int[,] roadDistancesMap = new int[mapData.GetLength(0), mapData.GetLength(1)];

        // Left
        for (int i = 0; i < mapData.GetLength(0); i++)
        {
            int currentMaxDistance = 0;
            for (int j = 0; j < mapData.GetLength(1); j++)
            {
                if ((mapData[i, j] & (4 | 2)) > 0)
                {
                    currentMaxDistance = 0;
                }
                else
                {
                    currentMaxDistance++;
                }

                roadDistancesMap[i, j] = currentMaxDistance;
            }
        }

        // Right
        for (int i = 0; i < mapData.GetLength(0); i++)
        {
            int currentMaxDistance = 0;
            for (int j = mapData.GetLength(1) - 1; j >= 0; j--)
            {
                if ((mapData[i, j] & (4 | 2)) > 0)
                {
                    currentMaxDistance = 0;
                }
                else
                {
                    currentMaxDistance++;
                }

                roadDistancesMap[i, j] = Mathf.Min(roadDistancesMap[i, j], currentMaxDistance);
            }
        }

        // Down
        for (int j = mapData.GetLength(1) - 1; j >= 0; j--)
        {
            int currentMaxDistance = 0;
            for (int i = 0; i < mapData.GetLength(0); i++)
            {
                if ((mapData[i, j] & (4 | 2)) > 0)
                {
                    currentMaxDistance = 0;
                }
                else
                {
                    currentMaxDistance++;
                }

                roadDistancesMap[i, j] = Mathf.Min(roadDistancesMap[i, j], currentMaxDistance);
            }
        }

        // Up
        for (int j = mapData.GetLength(1) - 1; j >= 0; j--)
        {
            int currentMaxDistance = 0;
            for (int i = mapData.GetLength(0) - 1; i >= 0; i--)
            {
                if ((mapData[i, j] & (4 | 2)) > 0)
                {
                    currentMaxDistance = 0;
                }
                else
                {
                    currentMaxDistance++;
                }

                roadDistancesMap[i, j] = Mathf.Min(roadDistancesMap[i, j], currentMaxDistance);
            }
        }

        return roadDistancesMap;
    }
    
    /// <summary>
    /// Fills highestNumberCells with every cell tied for the largest distance, leaving out cells
    /// within 2 tiles of the border and banned cells, and returns that distance (0 when none
    /// qualify). The list is cleared whenever a larger distance appears. Cells with road or water
    /// one or two steps away on a diagonal are skipped, which the row and column distance map does
    /// not see.
    /// </summary>
    private int calculatePointsFarthestFromRoads(int[,] roadDistanceMap, List<Vector2Int> highestNumberCells, bool[,] bannedRoadStartPoints)
    {
        int highestNumberFound = 0;
        highestNumberCells.Clear();

        for (int i = 2; i < roadDistanceMap.GetLength(0) - 2; i++)
        {
            for (int j = 2; j < roadDistanceMap.GetLength(1) - 2; j++)
            {
                bool ownNeighboursCheck = roadDistanceMap[i + 1, j + 1 ] == 0
                            || roadDistanceMap[i + 2, j + 2 ] == 0
                            || roadDistanceMap[i + 1, j - 1 ] == 0
                            || roadDistanceMap[i + 2, j - 2 ] == 0
                            || roadDistanceMap[i - 1, j + 1 ] == 0
                            || roadDistanceMap[i - 2, j + 2 ] == 0
                            || roadDistanceMap[i - 1, j - 1 ] == 0
                            || roadDistanceMap[i - 2, j - 2 ] == 0;

                bool banCheck = bannedRoadStartPoints[i, j];

                if (!ownNeighboursCheck && !banCheck)
                {
                    if (roadDistanceMap[i, j] > highestNumberFound)
                    {
                        highestNumberFound = roadDistanceMap[i, j];
                        highestNumberCells.Clear();
                    }

                    if (roadDistanceMap[i, j] == highestNumberFound)
                    {
                        highestNumberCells.Add(new Vector2Int(i, j));
                    }
                }
            }
        }

        return highestNumberFound;
    }

    /// <summary>
    /// Picks some crossing points of the sector grid that touch at least one road sector and moves
    /// each by one tile along x or y. It copies a block of tiles and headings around the crossing
    /// and pastes it shifted. The corner of sector (i, j) is where the roads at its x and y edges
    /// cross, so candidates start at index 1 and check the four sectors that share that corner.
    /// </summary>
    private void applyWideRoadDistortions(bool[,] selectedRoadSectors, Dictionary<Vector2Int, RectInt> sectorsRects)
    {
        Random.InitState(randomSeed);

        markers.Add("distortions", new List<Vector2Int>());
        List<Vector2Int> availableForIntersections = new List<Vector2Int>();

        for (int i = 1; i < selectedRoadSectors.GetLength(0); i++)
        {
            for (int j = 1; j < selectedRoadSectors.GetLength(1); j++)
            {
                if (selectedRoadSectors[i, j] || selectedRoadSectors[i - 1, j] || selectedRoadSectors[i, j - 1] || selectedRoadSectors[i - 1, j - 1])
                {
                    availableForIntersections.Add(new Vector2Int(i, j));
                }
            }
        }

        // Draws between a rounded eighth and a rounded third of the candidates, with the upper
        // bound exclusive. Example: 9 candidates give RoundToInt(1.125) = 1 and RoundToInt(3) = 3,
        // so 1 or 2 crossings move.
        int totalIntersections = Random.Range(Mathf.RoundToInt(availableForIntersections.Count / 8f), Mathf.RoundToInt(availableForIntersections.Count / 3f));

        for (int i = 0; i < totalIntersections; i++)
        {
            Vector2Int chosenSectorPosition = availableForIntersections[Random.Range(0, availableForIntersections.Count)];
            availableForIntersections.Remove(chosenSectorPosition);

            RectInt topLeftSectorRect = sectorsRects[chosenSectorPosition - Vector2Int.one];
            RectInt botRightSectorRect = sectorsRects[chosenSectorPosition];
            // The 2 by 2 block at the corner covers the crossing of the two-tile roads, and it
            // grows by at least 2 tiles on each side. Example: a 12-wide sector gives
            // Random.Range(2, 5), an offset of 2 to 4. Corner (19, 19) with offsets 3 left, 2
            // down, 4 right and 2 up gives a 9 by 6 block at (16, 17).
            RectInt estimatedCenterRect = new RectInt(sectorsRects[chosenSectorPosition].position, new Vector2Int(2, 2));

            int leftXOffset = Random.Range(2, (topLeftSectorRect.width - 2) / 2);
            int downYOffset = Random.Range(2, (topLeftSectorRect.height - 2) / 2);
            int rightXOffset = Random.Range(2, (botRightSectorRect.width - 2) / 2);
            int upYOffset = Random.Range(2, (botRightSectorRect.height - 2) / 2);

            estimatedCenterRect.position -= new Vector2Int(leftXOffset, downYOffset);
            estimatedCenterRect.size += new Vector2Int(leftXOffset + rightXOffset, downYOffset + upYOffset);

            // The block is copied first so the shifted paste reads the old values even where
            // source and target overlap. After the paste, the row or column on the trailing side
            // keeps its old tiles, so it repeats the one next to it.
            int[,] copiedMapDataSelection = new int[(int)estimatedCenterRect.size.x, (int)estimatedCenterRect.size.y];
            int[,] copiedRoadDirectionMapSelection = new int[(int)estimatedCenterRect.size.x, (int)estimatedCenterRect.size.y];

            for (int x = 0; x < copiedMapDataSelection.GetLength(0); x++)
            {
                for (int y = 0; y < copiedMapDataSelection.GetLength(1); y++)
                {
                    copiedMapDataSelection[x, y] = mapData[(int)estimatedCenterRect.x + x, (int)estimatedCenterRect.y + y];
                    copiedRoadDirectionMapSelection[x, y] = roadDirectionMap[(int)estimatedCenterRect.x + x, (int)estimatedCenterRect.y + y];
                }
            }

            Vector2Int intersectionChosenDirection = Random.Range(0f, 1f) > 0.5f ? Vector2Int.up : Vector2Int.right;
            intersectionChosenDirection *= Random.Range(0f, 1f) > 0.5f ? 1 : -1;

            for (int x = 0; x < copiedMapDataSelection.GetLength(0); x++)
            {
                for (int y = 0; y < copiedMapDataSelection.GetLength(1); y++)
                {
                    mapData[(int)estimatedCenterRect.x + x + intersectionChosenDirection.x, (int)estimatedCenterRect.y + y + intersectionChosenDirection.y] = copiedMapDataSelection[x, y];
                    roadDirectionMap[(int)estimatedCenterRect.x + x + intersectionChosenDirection.x, (int)estimatedCenterRect.y + y + intersectionChosenDirection.y] = copiedRoadDirectionMapSelection[x, y];
                }
            }

            // Gets the block as it was before the shift, with horizontal set when the shift was
            // along x.
            markSkewedTiles(estimatedCenterRect, intersectionChosenDirection.x != 0);
            // Every road sector around this crossing added this point in markRoadSector, and
            // duplicates were removed, so the lookup finds the single entry and moves it with the
            // roads.
            int sectorPositionToChange = markers["intersections"].IndexOf(sectorsRects[chosenSectorPosition].position);
            markers["intersections"][sectorPositionToChange] += intersectionChosenDirection;
        }
    }

    /// <summary>
    /// On the two sides of the moved block that run along the shift, scans from opposite corners in
    /// opposite directions for the first tile that is exactly road. Near that tile it flags four
    /// tiles in replacedTiles, using one of two offset sets rotated to the scan heading; the set
    /// depends on whether the tile to the checker side is also road. The middle two flagged tiles
    /// go to distortions, and the box between them loses its headings. Each scan stops at its first
    /// hit.
    /// </summary>
    private void markSkewedTiles(RectInt rect, bool horizontal)
    {
        Vector2Int[] searchRoadDirections =  horizontal
            ? new Vector2Int[] { new Vector2Int(1, 0), new Vector2Int(-1, 0) }
            : new Vector2Int[] { new Vector2Int(0, 1), new Vector2Int(0, -1) };

        Vector2Int[] searchRoadStarters = horizontal
            ? new Vector2Int[] { new Vector2Int(rect.x, rect.y), new Vector2Int(rect.x + rect.width - 1, rect.y + rect.height - 1) }
            : new Vector2Int[] { new Vector2Int(rect.x + rect.width - 1, rect.y), new Vector2Int(rect.x, rect.y + rect.height - 1) };

        int searchesLoopCount = horizontal ? rect.width : rect.height;

        Vector2Int[] skewWithOppositeRoad = new Vector2Int[] { new Vector2Int(-2, 1), new Vector2Int(-1, 1), new Vector2Int(1, 0), new Vector2Int(2, 0) };
        Vector2Int[] skewWithoutOppositeRoad = new Vector2Int[] { new Vector2Int(-3, 0), new Vector2Int(-2, 0), new Vector2Int(0, 1), new Vector2Int(1, 1) };

        for (int i = 0; i < searchRoadDirections.Length; i++)
        {
            Vector2Int roadSearchStarter = searchRoadStarters[i];
            Vector2Int roadSearchChecker = MathUtils.RotateVector2Int(searchRoadDirections[i], 270);

            for (int j = 0; j < searchesLoopCount; j++)
            {
                if (mapData[roadSearchStarter.x, roadSearchStarter.y] == 4)
                {
                    Vector2Int[] skewOffsets;

                    if (mapData[roadSearchStarter.x + roadSearchChecker.x, roadSearchStarter.y + roadSearchChecker.y] == 4)
                    {
                        skewOffsets = skewWithOppositeRoad;
                    }
                    else
                    {
                        skewOffsets = skewWithoutOppositeRoad;
                    }

                    // Rotating by 360 minus the checker's heading turns the offset tables to the
                    // orientation of this scan.
                    int rotationInverse = 360 - MathUtils.Vector2IntToRotation(roadSearchChecker);

                    for (int offsetIndex = 0; offsetIndex < skewOffsets.Length; offsetIndex++)
                    {
                        Vector2Int rotatedOffset = MathUtils.RotateVector2Int(skewOffsets[offsetIndex], rotationInverse);
                        replacedTiles[roadSearchStarter.x + rotatedOffset.x, roadSearchStarter.y + rotatedOffset.y] = true;
                        if(offsetIndex == 1 || offsetIndex == 2) {
                            markers["distortions"].Add(new Vector2Int(roadSearchStarter.x + rotatedOffset.x, roadSearchStarter.y + rotatedOffset.y));
                        }
                    }

                    Vector2Int rotatedCornerA = roadSearchStarter + MathUtils.RotateVector2Int(skewOffsets[1], rotationInverse);
                    Vector2Int rotatedCornerB = roadSearchStarter + MathUtils.RotateVector2Int(skewOffsets[2], rotationInverse);

                    Vector2Int minPoint = new Vector2Int(Math.Min(rotatedCornerA.x, rotatedCornerB.x), Math.Min(rotatedCornerA.y, rotatedCornerB.y));
                    Vector2Int maxPoint = new Vector2Int(Math.Max(rotatedCornerA.x, rotatedCornerB.x), Math.Max(rotatedCornerA.y, rotatedCornerB.y));

                    markAreaWithoutCars(minPoint, maxPoint);

                    break;
                }
                else
                {
                    roadSearchStarter += searchRoadDirections[i];
                }
            }
        }
    }

    /// <summary>
    /// Clears headings to -1 over the inclusive box from pointA to pointB. pointA must hold the
    /// smaller x and y, as the caller's min/max ensure, or nothing is cleared.
    /// </summary>
    private void markAreaWithoutCars(Vector2Int pointA, Vector2Int pointB)
    {
        for (int i = pointA.x; i <= pointB.x; i++)
        {
            for (int j = pointA.y; j <= pointB.y; j++)
            {
                roadDirectionMap[i, j] = -1;
            }
        }
    }

    /*
        * Creates roads in selected sectors by an array of booleans.
        * 
        * @param rectInts       The sectors as individual grids.
        * @param roadSectors    The sectors with road.
        * 
        */
    private void markWideRoadsSectors(Dictionary<Vector2Int, RectInt> rectInts, bool[,] roadSectors)
    {
        markers.Add("intersections", new List<Vector2Int>());

        for (int i = 0; i < roadSectors.GetLength(0); i++)
        {
            for (int j = 0; j < roadSectors.GetLength(1); j++)
            {
                if (roadSectors[i, j])
                {
                    markRoadSector(rectInts[new Vector2Int(i, j)]);
                }
            }
        }

        // Neighbouring road sectors share corners, so the same point is added more than once.
        // Distinct keeps one entry per corner, which the distortion step relies on when it looks a
        // corner up.
        markers["intersections"] = markers["intersections"].Distinct().ToList();
    }

    /*
        * Returns which sectors in the XY grid have roads.
        * 
        * @param xCount  How many sectors can be in the width.
        * @param yCount   How many sectors can be in the length.
        * @returns       Bool array with sectors selected for road.
        * 
        */
    private bool[,] selectRoadSectors(int xCount, int yCount)
    {
        Random.InitState(randomSeed);

        // Only sectors off the outer ring can hold roads. Example: 4 by 4 sectors leave 2 by 2 = 4
        // inner ones, and Random.Range(2, 3) then picks exactly 2.
        int validSectorsTotal = (xCount - 2) * (yCount - 2);
        int chosenSectorsTotal = Random.Range(Mathf.RoundToInt(validSectorsTotal * 0.5f), Mathf.RoundToInt(validSectorsTotal * 0.75f));

        Vector2Int chosenSectorAmounts = new Vector2Int(xCount, yCount);
        bool[,] isSectorChosen = new bool[chosenSectorAmounts.x, chosenSectorAmounts.y];

        // The first road sector is drawn from the inner sectors. Each later one must be an
        // unchosen inner sector that shares a side with a chosen one, so the road sectors always
        // form one connected group.
        Vector2Int firstSectorChosen = new Vector2Int(Random.Range(1, chosenSectorAmounts.x - 1), Random.Range(1, chosenSectorAmounts.y - 1));
        isSectorChosen[firstSectorChosen.x, firstSectorChosen.y] = true;

        for (int x = 0; x < chosenSectorsTotal - 1; x++)
        {
            List<Vector2Int> sectorsPossibleToSelect = getSectorsPossibleToSelect(isSectorChosen);
            Vector2Int chosenSector = sectorsPossibleToSelect[Random.Range(0, sectorsPossibleToSelect.Count)];
            isSectorChosen[chosenSector.x, chosenSector.y] = true;
        }

        return isSectorChosen;
    }

    /*
        * Returns a dictionary containing the rects (X-Y grid) of every sector.
        * 
        * @param sectorEdgesX   List of X axis cut points.
        * @param sectorEdgesY   List of Y axis cut points.
        * @param mapSize     XY axis size.
        * @returns   Dictionary of rects by position in XY grid.
        * 
        */
    private Dictionary<Vector2Int, RectInt> calculateSectorsRectangles(List<int> sectorEdgesX, List<int> sectorEdgesY, Vector2Int mapSize)
    {
        Dictionary<Vector2Int, RectInt> rects = new Dictionary<Vector2Int, RectInt>();

        for (int i = 0; i < sectorEdgesX.Count; i++)
        {
            for (int j = 0; j < sectorEdgesY.Count; j++)
            {
                // The last column and row run to the map edge. Example: cuts 0, 8, 19, 32 on a
                // 40-wide map give widths 8, 11, 13 and 8.
                int width = i == sectorEdgesX.Count - 1 ? mapSize.x - sectorEdgesX[sectorEdgesX.Count - 1] : sectorEdgesX[i + 1] - sectorEdgesX[i];
                int height = j == sectorEdgesY.Count - 1 ? mapSize.y - sectorEdgesY[sectorEdgesY.Count - 1] : sectorEdgesY[j + 1] - sectorEdgesY[j];

                rects.Add(new Vector2Int(i, j), new RectInt(sectorEdgesX[i], sectorEdgesY[j], width, height));
            }
        }

        return rects;
    }

    /// <summary>
    /// Collects candidate exit points on all four map borders at the edges of each sector column
    /// and row that contains a road sector. It keeps a random half to three quarters of them and
    /// paints each as a two-tile road from the border inward until it meets road. Along x the start
    /// is the cut itself at y = 0 and the cut plus one at the far side; along y it is the cut plus
    /// one at x = 0 and the cut itself at the far side.
    /// </summary>
    private void selectAndMarkExitRoads(bool[,] selectedRoadSectors, List<int> sectorEdgesX, List<int> sectorEdgesY, Vector2Int mapSize)
    {
        Random.InitState(randomSeed);
        markers.Add("exitRoads", new List<Vector2Int>());

        List<PositionDirection> exitRoadOptions = new List<PositionDirection>();

        for (int i = 0; i < selectedRoadSectors.GetLength(0); i++)
        {
            bool addedRoad = false;
            for (int j = 0; j < selectedRoadSectors.GetLength(1); j++)
            {
                if (selectedRoadSectors[i, j])
                {
                    addedRoad = true;
                    break;
                }
            }

            // A column with a road sector is never on the outer ring, so sectorEdgesX[i + 1]
            // exists.
            if (addedRoad)
            {
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(sectorEdgesX[i], 0), Direction = Vector2Int.up });
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(sectorEdgesX[i + 1], 0), Direction = Vector2Int.up });

                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(sectorEdgesX[i] + 1, mapSize.y - 1), Direction = Vector2Int.down });
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(sectorEdgesX[i + 1] + 1, mapSize.y - 1), Direction = Vector2Int.down });
            }
        }

        for (int i = 0; i < selectedRoadSectors.GetLength(1); i++)
        {
            bool addedRoad = false;
            for (int j = 0; j < selectedRoadSectors.GetLength(0); j++)
            {
                if (selectedRoadSectors[j, i])
                {
                    addedRoad = true;
                    break;
                }
            }

            if (addedRoad)
            {
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(0, sectorEdgesY[i] + 1), Direction = Vector2Int.right });
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(0, sectorEdgesY[i + 1] + 1), Direction = Vector2Int.right });

                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(mapSize.x - 1, sectorEdgesY[i]), Direction = Vector2Int.left });
                exitRoadOptions.Add(new PositionDirection() { Position = new Vector2Int(mapSize.x - 1, sectorEdgesY[i + 1]), Direction = Vector2Int.left });
            }
        }

        // 50% - 75%
        exitRoadOptions = exitRoadOptions.Distinct().ToList();
        // Both bounds are truncated and the upper one is exclusive. Example: 12 candidates give
        // Random.Range(6, 9), so 6 to 8 exits.
        int exitRoadTotalOptions = Random.Range((int)(exitRoadOptions.Count * 0.5f), (int)(exitRoadOptions.Count * 0.75f));

        for (int i = 0; i < exitRoadTotalOptions; i++)
        {
            PositionDirection selectedExitRoad = exitRoadOptions[Random.Range(0, exitRoadOptions.Count)];
            // The second lane lies one tile to the side reached by turning the heading by 270.
            // Tiles on the start line get the heading opposite to the walk, and the side lane gets
            // the walk's heading, giving one lane each way.
            Vector2Int inverseExpansion = MathUtils.RotateVector2Int(selectedExitRoad.Direction, 270);

            Vector2Int roadTile = selectedExitRoad.Position;

            // The walk stops at the first tile that already carries the road bit. A road tile must
            // lie on the walk's line before the map edge.
            while ((mapData[roadTile.x, roadTile.y] & 4) == 0)
            {
                mapData[roadTile.x, roadTile.y] = 4;
                mapData[roadTile.x + inverseExpansion.x, roadTile.y + inverseExpansion.y] = 4;

                roadDirectionMap[roadTile.x, roadTile.y] = MathUtils.Vector2IntToRotation(selectedExitRoad.Direction * -1);
                roadDirectionMap[roadTile.x + inverseExpansion.x, roadTile.y + inverseExpansion.y] = MathUtils.Vector2IntToRotation(selectedExitRoad.Direction);

                roadTile += selectedExitRoad.Direction;
            }

            markers["exitRoads"].Add(selectedExitRoad.Position + inverseExpansion);
            markers["exitRoads"].Add(selectedExitRoad.Position);
            // Removing the chosen option keeps it from being picked twice.
            exitRoadOptions.Remove(selectedExitRoad);
        }
    }

    /// <summary>
    /// Paints a two-tile road ring: the first two rows and columns of the sector, plus the two just
    /// past its far side, which are the first two of the next sector. Adjacent road sectors
    /// therefore share one road. Example: a sector at x 8 with width 11 gets road columns 8, 9, 19
    /// and 20.
    /// </summary>
    private void markRoadSector(RectInt sectorRect)
    {
        for (int i = sectorRect.x; i < sectorRect.x + sectorRect.width + 2; i++)
        {
            for (int j = sectorRect.y; j < sectorRect.y + sectorRect.height + 2; j++)
            {
                if (i < sectorRect.x + 2 || i > sectorRect.x + sectorRect.width - 1 || j < sectorRect.y + 2 || j > sectorRect.y + sectorRect.height - 1)
                {
                    mapData[i, j] = 4;
                }
            }
        }

        markers["intersections"].Add(new Vector2Int(sectorRect.x, sectorRect.y));
        markers["intersections"].Add(new Vector2Int(sectorRect.x, sectorRect.y + sectorRect.height));
        markers["intersections"].Add(new Vector2Int(sectorRect.x + sectorRect.width, sectorRect.y));
        markers["intersections"].Add(new Vector2Int(sectorRect.x + sectorRect.width, sectorRect.y + sectorRect.height));

        // The headings give one lane each way: the outer line of each side runs one way and the
        // inner line the other. The far-side values match what a neighbouring sector writes on its
        // near side. In each corner, the outermost tile and the inner tile diagonal to it are not
        // written here and keep their earlier heading.
        for (int i = sectorRect.x + 1; i < sectorRect.x + sectorRect.width + 1; i++)
        {
            roadDirectionMap[i, sectorRect.y] = 90;
            roadDirectionMap[i, sectorRect.y + sectorRect.height + 1] = 270;
        }

        for (int i = sectorRect.x + 2; i < sectorRect.x + sectorRect.width; i++)
        {
            roadDirectionMap[i, sectorRect.y + 1] = 270;
            roadDirectionMap[i, sectorRect.y + sectorRect.height] = 90;
        }

        for (int i = sectorRect.y + 1; i < sectorRect.y + sectorRect.height + 1; i++)
        {
            roadDirectionMap[sectorRect.x, i] = 180;
            roadDirectionMap[sectorRect.x + sectorRect.width + 1, i] = 0;
        }

        for (int i = sectorRect.y + 2; i < sectorRect.y + sectorRect.height; i++)
        {
            roadDirectionMap[sectorRect.x + 1, i] = 0;
            roadDirectionMap[sectorRect.x + sectorRect.width, i] = 180;
        }
    }
    /// <summary>
    /// Lists unchosen inner sectors that have a chosen side neighbour. Outer-ring sectors are never
    /// chosen, so only inner neighbours can qualify, and the caller rebuilds the list for every
    /// pick.
    /// </summary>
    private List<Vector2Int> getSectorsPossibleToSelect(bool[,] sectorsSelectedSoFar)
    {
        List<Vector2Int> sectorsPossibleToSelect = new List<Vector2Int>();

        for (int i = 1; i < sectorsSelectedSoFar.GetLength(0) - 1; i++)
        {
            for (int j = 1; j < sectorsSelectedSoFar.GetLength(1) - 1; j++)
            {
                bool checkingCurrentSector = !sectorsSelectedSoFar[i, j];

                if (checkingCurrentSector)
                {
                    bool hasNeighbour = sectorsSelectedSoFar[i + 1, j]
                            || sectorsSelectedSoFar[i - 1, j]
                            || sectorsSelectedSoFar[i, j + 1]
                            || sectorsSelectedSoFar[i, j - 1];

                    if (hasNeighbour)
                    {
                        sectorsPossibleToSelect.Add(new Vector2Int(i, j));
                    }
                }
            }
        }

        return sectorsPossibleToSelect;
    }
    /// <summary>
    /// Cuts an axis into sectors of 10 to 16 tiles starting at 0 and drops any cut at or past size
    /// - 1. It then shifts every cut after 0 so the first and last sectors come out nearly equal.
    /// Example: size 40 with draws 12, 11, 13 gives cuts 0, 12, 23, 36 (first sector 12, last 4).
    /// The centre (12 + 4) / 2 = 8 shifts them by -4 to 0, 8, 19, 32, making both ends 8 wide.
    /// </summary>
    private List<int> calculateSectorEdges(int size)
    {
        Random.InitState(randomSeed);

        List<int> sectorEdges = new List<int>() { 0 };

        for (int i = 0; i < size;)
        {
            int randomSectorSize = Random.Range(minSectorSize, maxSectorSize + 1);
            int nextSectorEdgePoint = i + randomSectorSize;

            if (nextSectorEdgePoint < size - 1)
            {
                sectorEdges.Add(nextSectorEdgePoint);
            }

            i = nextSectorEdgePoint;
        }

        int centralPoint = (sectorEdges[1] + (size - sectorEdges[sectorEdges.Count - 1])) / 2;
        int remainingToCenter = centralPoint - sectorEdges[1];

        for (int i = 1; i < sectorEdges.Count; i++)
        {
            sectorEdges[i] += remainingToCenter;
        }

        return sectorEdges;
    }

    /// <summary>
    /// True when the tile is exactly plain sidewalk and unblocked, and every tile of its 3 by 3
    /// block that lies inside the map is exactly plain sidewalk or plain water and unblocked. Tiles
    /// outside the map are ignored, so border tiles can qualify. A tile with combined bits, such as
    /// sidewalk under a bridge, fails.
    /// </summary>
    public static bool IsPlazaTile(int[,] mapData, bool[,] blockedTiles, int x, int y)
    {
        if (mapData[x, y] != 1 || blockedTiles[x, y])
        {
            return false;
        }

        for (int i = x - 1; i <= x + 1; i++)
        {
            for (int j = y - 1; j <= y + 1; j++)
            {
                if (!MathUtils.IsOutOfBounds(new Vector2Int(i, j), mapData) && ((mapData[i, j] != 1 && mapData[i, j] != 2) || blockedTiles[i, j]))
                {                    
                    return false;
                }
            }
        }

        return true;
    }
}
