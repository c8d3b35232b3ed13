/*
 * Decorates generated roads with road surface tiles, moving cars, pedestrian crossings with
 * traffic lights, direction arrows with give-way signs, parking lines with parked cars, skewed
 * road pieces, lane dividers with trees, and sidewalk decorations. PlaceTiles seeds Unity's global
 * random generator and runs each placer in a fixed order. The same seed and inputs therefore
 * reproduce a layout only while that order and the number of random draws stay unchanged. Tiles
 * are five world units apart, and road tiles are recognised by the value 4. A shared bool grid is
 * filled by the crossing and parking steps and then read by the divider and sidewalk steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapGeneratorRoadDetailsPlacer
{
    /// <summary>
    /// Assigned inside PlaceTiles before any placer runs; every placer reads its prefabs from it.
    /// </summary>
    private MapGeneratorPrefabs prefabs;
    /// <summary>
    /// Recreated on each PlaceTiles call under the given parent. Every placer except the road
    /// surface step parents its instances here.
    /// </summary>
    private GameObject roadDetailsContainer;

    /// <summary>
    /// Height used for flat markings (divider lines, parking lines, crossings, arrows) so they are
    /// set slightly above objects placed at height 0.
    /// </summary>
    private float roadPaintVerticalPosition = 0.05f;

    public MapGeneratorRoadDetailsPlacer() { }

    public void PlaceTiles(MapGeneratorPrefabs prefabs, int[,] mapData, int[,] roadDirectionMap, bool[,] blockedTiles, bool[,] replacedTiles,
        Dictionary<string, List<Vector2Int>> markers, int randomSeed, Transform parent)
    {
        // Every later Random call in this class draws from this one stream, so adding, removing or
        // reordering a draw shifts all later placements for the same seed.
        UnityEngine.Random.InitState(randomSeed); // set random seed

        roadDetailsContainer = new GameObject("RoadDetailsContainer");
        roadDetailsContainer.transform.parent = parent;

        // Written by the crossing and parking steps and read by the divider and sidewalk steps;
        // this is why those steps run in the order below.
        bool[,] crossingsTiles = new bool[mapData.GetLength(0), mapData.GetLength(1)];
        // Each entry is an offset from an intersection marker to the first of two crossing tiles,
        // plus the direction toward the second tile. The divider step reuses only the first two
        // entries.
        PositionDirection[] possibleCrossings = new PositionDirection[]
        {
            new PositionDirection()
            {
                Position = new Vector2Int(0, -1),
                Direction = Vector2Int.right
            },
            new PositionDirection()
            {
                Position = new Vector2Int(-1, 1),
                Direction = Vector2Int.down
            },
            new PositionDirection()
            {
                Position = new Vector2Int(2, 0),
                Direction = Vector2Int.up
            },
            new PositionDirection()
            {
                Position = new Vector2Int(1, 2),
                Direction = Vector2Int.left
            },
        };
        this.prefabs = prefabs;
        placeRoadTiles(mapData, replacedTiles, parent);
        placeCarsOnRoads(mapData, blockedTiles, roadDirectionMap);
        // markers must hold every key looked up here; a missing key throws KeyNotFoundException
        // from the Dictionary indexer.
        placePedestrianCrossings(mapData, blockedTiles, crossingsTiles, markers["intersections"], possibleCrossings);
        placeNarrowRoadsEndsArrows(mapData, roadDirectionMap, markers["narrowRoadsEnds"]); // before the parking lines
        placeNarrowRoadsStartsArrows(roadDirectionMap, markers["narrowRoadsStarts"]);
        // Parking bays are also written into crossingsTiles, so the divider walk and sidewalk
        // decorations avoid them as well as the crossings.
        placeParkingLinesAndParkingCars(blockedTiles, crossingsTiles, markers["parkings"]);
        placeSkewedRoads(markers["distortions"]);
        placeRoadDividerLines(mapData, crossingsTiles, blockedTiles, markers["intersections"], markers["exitRoads"], possibleCrossings);
        placeSidewalkDecorations(mapData, crossingsTiles, blockedTiles);
    }
    /// <summary>
    /// Places a road prefab with a random quarter turn on each tile that has bit 4 set and that no
    /// brush has already replaced. These go into their own RoadsContainer, parented directly to
    /// parent.
    /// </summary>
    private void placeRoadTiles(int[,] mapData, bool[,] replacedTiles, Transform parent)
    {
        GameObject roadsContainer = new GameObject("RoadsContainer");
        roadsContainer.transform.parent = parent;

        for (int i = 0; i < mapData.GetLength(0); i++)
        {
            for (int j = 0; j < mapData.GetLength(1); j++)
            {
                if ((mapData[i, j] & 4) != 0 && !replacedTiles[i, j])
                {
                    var chosenPrefab = prefabs.RoadPrefabs.GetRandomPrefab();
                    GameObject.Instantiate(chosenPrefab, new Vector3(i * 5, 0, j * 5),
                        Quaternion.Euler(0.0f, 90 * UnityEngine.Random.Range(0, 4), 0.0f), roadsContainer.transform);
                }
            }
        }
    }
    /// <summary>
    /// Collects the four neighbours that carry the same direction value as (x, y), are not -1 and
    /// are not blocked, and returns one at random, or (-1, -1) when none qualify. Neighbours are
    /// indexed without bounds checks, so callers pass only interior tiles.
    /// </summary>
    private Vector2Int getRandomCarNeighbourTile(int[,] mapData, bool[,] blockedTiles, int[,] roadDirectionMap, int x, int y, Vector2Int[] directions)
    {
        var neighbourList = new List<Vector2Int>();
        for (int i = 0; i < directions.Length; i++)
        {
            int neighbourX = x + directions[i].x;
            int neighbourY = y + directions[i].y;

            if (roadDirectionMap[neighbourX, neighbourY] != -1 && roadDirectionMap[neighbourX, neighbourY] == roadDirectionMap[x, y] &&
                !blockedTiles[neighbourX, neighbourY])
            {
                neighbourList.Add(new Vector2Int(neighbourX, neighbourY));
            }
        }

        if (neighbourList.Count > 0)
        {
            return neighbourList[UnityEngine.Random.Range(0, neighbourList.Count)];
        }
        else
        {
            return new Vector2Int(-1, -1);
        }
    }
    private void placeCarsOnRoads(int[,] mapData, bool[,] blockedTiles, int[,] roadDirectionMap)
    {
        Vector2Int[] directions = new Vector2Int[]
        {
            Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left
        };

        // Works on a copy so tiles used by a car can be set to -1 without altering the caller's
        // map, which the arrow steps read later.
        var roadDirectionMapCopy = new int[roadDirectionMap.GetLength(0), roadDirectionMap.GetLength(1)];
        Array.Copy(roadDirectionMap, roadDirectionMapCopy, roadDirectionMap.Length);

        // place cars but avoid 'intersections'
        for (int i = 1; i < mapData.GetLength(0) - 1; i++)
        {
            for (int j = 1; j < mapData.GetLength(1) - 1; j++)
            {
                // Roughly one eligible tile in four (a draw above 0.75) tries to spawn a car.
                if (roadDirectionMapCopy[i, j] != -1 && !blockedTiles[i, j] && UnityEngine.Random.Range(0f, 1f) > 0.75f)
                {
                    var neighbourTile = getRandomCarNeighbourTile(mapData, blockedTiles, roadDirectionMapCopy, i, j, directions);

                    if (neighbourTile.x != -1)
                    {
                        // The ratio weights the current tile. With i = 3, neighbour x = 4 and
                        // ratio 0.25, x is (0.75 + 3) * 5 = 18.75, which is nearer the neighbour.
                        float interpolationRatio = UnityEngine.Random.Range(0.05f, 0.95f);

                        var interpolatedX = (i * interpolationRatio + neighbourTile.x * (1 - interpolationRatio)) * 5;
                        var interpolatedY = (j * interpolationRatio + neighbourTile.y * (1 - interpolationRatio)) * 5;

                        var chosenPrefab = prefabs.CarsPrefabs.GetRandomPrefab();
                        // The direction value is used directly as yaw in degrees, with up to 10
                        // degrees of random jitter either way.
                        GameObject.Instantiate(chosenPrefab, new Vector3(interpolatedX, 0, interpolatedY),
                            Quaternion.Euler(0.0f, roadDirectionMapCopy[i, j] + UnityEngine.Random.Range(-10f, 10f), 0.0f), roadDetailsContainer.transform);

                        // Clearing both tiles stops later iterations from putting a second car on
                        // either tile or picking them as a neighbour.
                        roadDirectionMapCopy[neighbourTile.x, neighbourTile.y] = -1;
                        roadDirectionMapCopy[i, j] = -1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Markers are read in pairs of tiles one step apart in x or y. Each pair gets one distorted
    /// road piece centred between its two tiles.
    /// </summary>
    private void placeSkewedRoads(List<Vector2Int> distortionMarkers)
    {
        for (int i = 0; i < distortionMarkers.Count; i += 2)
        {
            // For (2,3) and (3,4) the centre is (2.5, 3.5) in tiles, which is (12.5, 17.5) in
            // world units.
            Vector2 roadPosition = (Vector2)(distortionMarkers[i] + distortionMarkers[i + 1]) * 0.5f * 5;

            int deltaX = distortionMarkers[i + 1].x - distortionMarkers[i].x;
            int deltaY = distortionMarkers[i + 1].y - distortionMarkers[i].y;

            bool isHorizontal = deltaX == 1 || deltaX == -1;
            // A pair one step apart in x is horizontal and gets a 90 degree turn. It is mirrored
            // on x when, for a horizontal pair, both deltas share a sign, or, for any other pair,
            // they differ in sign. So (2,3) to (3,4) is horizontal and mirrored, while a zero
            // delta never mirrors.
            bool isFlipped = (isHorizontal && deltaX * deltaY > 0) || (!isHorizontal && deltaX * deltaY < 0);

            Quaternion rotation = isHorizontal ? Quaternion.Euler(0, 90, 0) : Quaternion.identity;
            Vector3 scale = isFlipped ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);

            var skewedRoadInsance = GameObject.Instantiate(prefabs.DistortedRoadPrefab, new Vector3(roadPosition.x, 0, roadPosition.y), rotation, roadDetailsContainer.transform);
            skewedRoadInsance.transform.localScale = scale;
        }
    }
    /// <summary>
    /// Starts divider lines near each intersection and at exit road pairs, then leaves each line to
    /// placeRoadDividersInDirection. Because occupiedTiles already holds crossings and parking
    /// bays, those walks stop where they meet them.
    /// </summary>
    private void placeRoadDividerLines(int[,] mapData, bool[,] occupiedTiles, bool[,] blockedTiles, List<Vector2Int> intersectionMarkers, List<Vector2Int> exitRoadsMarkers,
        PositionDirection[] possibleCrossings)
    {
        PositionDirection[] dividerPlacementDirections = new PositionDirection[] { possibleCrossings[0], possibleCrossings[1] };

        for (int j = 0; j < intersectionMarkers.Count; j++)
        {
            // place lines in possible direction
            for (int i = 0; i < dividerPlacementDirections.Length; i++)
            {
                // Each of the two candidate lines per intersection is started with 80 percent
                // chance.
                if (UnityEngine.Random.Range(0f, 1f) > 0.2f)
                {
                    Vector2Int orthogonalDirection = MathUtils.RotateVector2Int(dividerPlacementDirections[i].Direction, -90);
                    // The start is one step past the crossing offset in the rotated direction,
                    // which is also the direction the line walks.
                    Vector2Int startPosition = intersectionMarkers[j] + dividerPlacementDirections[i].Position + orthogonalDirection;

                    placeRoadDividersInDirection(mapData, occupiedTiles, blockedTiles, startPosition, orthogonalDirection);
                }
            }
        }

        for (int i = 0; i < exitRoadsMarkers.Count; i += 2)
        {
            if (exitRoadsMarkers[i].x != mapData.GetLength(0) - 1 && exitRoadsMarkers[i].y != mapData.GetLength(1) - 1) continue; // only last row/column

            // Exit markers are read in pairs, and a qualifying pair starts a line with 90 percent
            // chance.
            if (UnityEngine.Random.Range(0f, 1f) > 0.1f)
            {
                // The walk direction is the vector from the second exit marker to the first,
                // turned by 90 degrees.
                Vector2Int orthogonalDirection = MathUtils.RotateVector2Int((exitRoadsMarkers[i] - exitRoadsMarkers[i + 1]), 90);
                Vector2Int startPosition = exitRoadsMarkers[i];

                placeRoadDividersInDirection(mapData, occupiedTiles, blockedTiles, startPosition, orthogonalDirection);
            }
        }
    }
    /// <summary>
    /// Only interior tiles are tried. About one in five (a draw above 0.8) is passed to
    /// canPlaceSidewalkDecoration, which decides and supplies the facing direction.
    /// </summary>
    private void placeSidewalkDecorations(int[,] mapData, bool[,] occupiedTiles, bool[,] blockedTiles)
    {
        Vector2Int[] directions = new Vector2Int[]
        {
            Vector2Int.down, Vector2Int.left, Vector2Int.up, Vector2Int.right
        };

        for (int i = 1; i < mapData.GetLength(0) - 1; i++)
        {
            for (int j = 1; j < mapData.GetLength(1) - 1; j++)
            {
                if (UnityEngine.Random.Range(0f, 1f) > 0.8f)
                {
                    Vector2Int decorationDirection;
                    bool canPlace = canPlaceSidewalkDecoration(mapData, i, j, occupiedTiles, blockedTiles, directions, out decorationDirection);

                    if (canPlace)
                    {
                        Quaternion roadDividerRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(decorationDirection), 0);

                        var chosenPrefab = prefabs.SidewalksDecorationPrefabs.GetRandomPrefab();
                        GameObject.Instantiate(chosenPrefab, new Vector3(i * 5, 0, j * 5), roadDividerRotation, roadDetailsContainer.transform);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Walks from currentPoint along roadDirection and records each tile where it and its neighbour
    /// across the flow are both free road. It then places a mirrored pair of divider prefabs on
    /// each recorded tile and may add tree pairs.
    /// </summary>
    private void placeRoadDividersInDirection(int[,] mapData, bool[,] occupiedTiles, bool[,] blockedTiles, Vector2Int currentPoint, Vector2Int roadDirection)
    {
        Vector2Int orthogonalDirectionToTrafficFlow = MathUtils.RotateVector2Int(roadDirection, 90);
        List<Vector2Int> dividerPositions = new List<Vector2Int>();

        bool shouldPlantTrees = true;
        // Nothing is recorded unless the start tile and its cross neighbour both lie inside the
        // map and both equal 4 exactly; this is a value comparison, unlike the bit test used for
        // road tiles.
        bool hasSpaceForTwoLanes = !MathUtils.IsOutOfBounds(currentPoint, mapData) && !MathUtils.IsOutOfBounds(currentPoint + orthogonalDirectionToTrafficFlow, mapData) &&
            mapData[currentPoint.x, currentPoint.y] == 4 && mapData[currentPoint.x + orthogonalDirectionToTrafficFlow.x, currentPoint.y + orthogonalDirectionToTrafficFlow.y] == 4;

        if (hasSpaceForTwoLanes)
        {
            // The walk ends at the map edge or at the first tile claimed by a crossing or parking
            // area.
            while (!MathUtils.IsOutOfBounds(currentPoint, mapData) && !occupiedTiles[currentPoint.x, currentPoint.y])
            {
                Vector2Int nextPoint = currentPoint + orthogonalDirectionToTrafficFlow;

                bool hasRoadOnCurrentPosition = mapData[currentPoint.x, currentPoint.y] == 4 && !occupiedTiles[currentPoint.x, currentPoint.y];
                bool hasRoadOnNextPosition = mapData[nextPoint.x, nextPoint.y] == 4 && !occupiedTiles[nextPoint.x, nextPoint.y];
                bool hasTwoRoadsOnNextPosition = mapData[nextPoint.x + orthogonalDirectionToTrafficFlow.x, nextPoint.y + orthogonalDirectionToTrafficFlow.y] == 4 && !occupiedTiles[nextPoint.x + orthogonalDirectionToTrafficFlow.x, nextPoint.y + orthogonalDirectionToTrafficFlow.y];
                bool hasTwoRoadsOnPreviousPosition = mapData[currentPoint.x - orthogonalDirectionToTrafficFlow.x, currentPoint.y - orthogonalDirectionToTrafficFlow.y] == 4 && !occupiedTiles[currentPoint.x - orthogonalDirectionToTrafficFlow.x, currentPoint.y - orthogonalDirectionToTrafficFlow.y];

                bool allowsTreePlanting = true;

                bool hasTwoRoads = hasRoadOnCurrentPosition && hasRoadOnNextPosition;
                // adapt straight dividers placement to narrower roads;
                if (!hasTwoRoads)
                {
                    // When the two lanes shift one tile across the flow, the walk slides with
                    // them: back if only the tile behind is road, forward if the two tiles ahead
                    // are. The sliding step records no position, drops the previous one, and turns
                    // trees off for the whole line.
                    if (hasRoadOnCurrentPosition && !hasRoadOnNextPosition && hasTwoRoadsOnPreviousPosition)
                    {
                        currentPoint -= orthogonalDirectionToTrafficFlow;
                        hasTwoRoads = true;
                        if (dividerPositions.Count > 0)
                            dividerPositions.RemoveAt(dividerPositions.Count - 1);
                        allowsTreePlanting = false;
                        shouldPlantTrees = false;
                    }
                    else if (!hasRoadOnCurrentPosition && hasRoadOnNextPosition && hasTwoRoadsOnNextPosition)
                    {
                        currentPoint += orthogonalDirectionToTrafficFlow;
                        hasTwoRoads = true;
                        if (dividerPositions.Count > 0)
                            dividerPositions.RemoveAt(dividerPositions.Count - 1);
                        allowsTreePlanting = false;
                        shouldPlantTrees = false;
                    }
                }

                // With no two-lane pair even after sliding, the line ends here.
                if (hasTwoRoads)
                {
                    if (allowsTreePlanting)
                    {
                        dividerPositions.Add(currentPoint);
                    }
                }
                else
                    break;

                currentPoint += roadDirection;
            }
        }

        Quaternion firstDividerRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(roadDirection), 0);
        // The second divider of each pair sits on the cross neighbour and faces the opposite way.
        Quaternion secondDividerRotation = Quaternion.Euler(0, 180 + MathUtils.Vector2IntToRotation(roadDirection), 0);

        for (int i = 0; i < dividerPositions.Count; i++)
        {
            var firstDivider = prefabs.RoadDividerLinesPrefabs.GetRandomPrefab();
            var secondDivider = prefabs.RoadDividerLinesPrefabs.GetRandomPrefab();

            GameObject.Instantiate(firstDivider, new Vector3(dividerPositions[i].x * 5, roadPaintVerticalPosition, dividerPositions[i].y * 5), firstDividerRotation, roadDetailsContainer.transform);
            GameObject.Instantiate(secondDivider, new Vector3((dividerPositions[i].x + orthogonalDirectionToTrafficFlow.x) * 5, roadPaintVerticalPosition, (dividerPositions[i].y + orthogonalDirectionToTrafficFlow.y) * 5), secondDividerRotation, roadDetailsContainer.transform);
        }

        // This holds only for 2, 5, 8, ... positions. For 0 or 1 the C# remainder is negative (-2
        // or -1), so no trees are planted.
        bool shouldAddTrees = (dividerPositions.Count - 2) % 3 == 0;

        // place tree couple
        if (shouldPlantTrees && shouldAddTrees)
        {
            // Trees go at the centre of the 2x2 block formed by a position, its cross neighbour
            // and the next tile along the road, on every third position. With 5 positions they
            // stand at indices 0 and 3, covering positions 0-1 and 3-4.
            var middleDirection = orthogonalDirectionToTrafficFlow + roadDirection;
            Vector2 middle = (Vector2)middleDirection * 0.5f;
            for (int i = 0; i < dividerPositions.Count - 1; i += 3)
            {
                // A tree pair is skipped where either the position or the diagonal tile of its
                // block is blocked.
                if (!blockedTiles[dividerPositions[i].x, dividerPositions[i].y] && !blockedTiles[dividerPositions[i].x + middleDirection.x, dividerPositions[i].y + middleDirection.y])
                {

                    var roadDividerTrees = GameObject.Instantiate(prefabs.RoadTreesDividerPrefab,
                        new Vector3((dividerPositions[i].x + middle.x) * 5, 0, (dividerPositions[i].y + middle.y) * 5),
                        firstDividerRotation, roadDetailsContainer.transform);
                }
            }
        }
    }
    /// <summary>
    /// Parking markers come in start/end pairs of a straight bay. Each bay gets one line and up to
    /// three cars per two tiles, and its rectangle is then marked in occupiedTiles.
    /// </summary>
    private void placeParkingLinesAndParkingCars(bool[,] blockedTiles, bool[,] occupiedTiles, List<Vector2Int> parkingMarkers)
    {
        for (int i = 0; i < parkingMarkers.Count; i += 2)
        {
            var startParking = parkingMarkers[i];
            var endParking = parkingMarkers[i + 1];

            var parkingDiff = endParking - startParking;
            // For markers five tiles apart along one axis the length is 6, giving 3 lines and 3
            // spots. With an odd length, the integer halving leaves the last tile without a line
            // or a spot.
            int parkingLength = Math.Max(Math.Abs(parkingDiff.x), Math.Abs(parkingDiff.y)) + 1;

            var parkingDirection = MathUtils.NormalizeDirection(parkingDiff);
            var parkingPerpendicularDirection = MathUtils.RotateVector2Int(parkingDirection, 90);

            // Cars face across the bay; the opposite rotation is the same heading turned a further
            // 180 degrees.
            float parkingCarRotation = MathUtils.Vector2IntToRotation(parkingDirection) + 90;
            float oppositeParkingCarRotation = MathUtils.Vector2IntToRotation(parkingDirection) + 270;

            Quaternion parkingLineRotation = Quaternion.Euler(0.0f, parkingCarRotation, 0.0f);

            for (int j = 0; j < parkingLength / 2; j++)
            {
                // Each line sits half a parkingDirection step past tile 2j, between the two tiles
                // of a spot.
                var parkingLine = GameObject.Instantiate(prefabs.ParkingLinesPrefab,
                        new Vector3((parkingMarkers[i].x + parkingDirection.x * j * 2 + parkingDirection.x * 0.5f) * 5, roadPaintVerticalPosition, (parkingMarkers[i].y + parkingDirection.y * j * 2 + parkingDirection.y * 0.5f) * 5),
                        parkingLineRotation, roadDetailsContainer.transform);
            }

            // Slots are 2/3 of a parkingDirection step apart, and k = j + 3*i2 numbers them
            // continuously across spots. For spot 0 the three slot centres lie -1/6, 1/2 and 7/6
            // steps from the start, splitting the span from -0.5 to 1.5 into equal thirds.
            Vector2 carsOffset = (Vector2)startParking - (Vector2)parkingDirection / 6f;
            Vector2 carsSpacing = (Vector2)parkingDirection * 2 / 3f;

            int parkingSpotsCount = parkingLength / 2;
            for (int i2 = 0; i2 < parkingSpotsCount; i2++)
            {
                Vector2Int currentSpot = startParking + parkingDirection * i2 * 2;
                Vector2Int nextSpot = currentSpot + parkingDirection;

                // A spot is left empty when either of its two tiles is blocked.
                if (!blockedTiles[currentSpot.x, currentSpot.y] && !blockedTiles[nextSpot.x, nextSpot.y])
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Each slot is filled with 40 percent chance. 75 percent of cars take the
                        // main heading, with up to 5 degrees and 0.4 world units of random jitter.
                        if (UnityEngine.Random.Range(0f, 1f) > 0.6f)
                        {
                            float carRotation = UnityEngine.Random.Range(0f, 1f) < 0.75f ? parkingCarRotation : oppositeParkingCarRotation;
                            float randomAdjustment = UnityEngine.Random.Range(-5f, 5f);
                            carRotation += randomAdjustment;

                            Quaternion carRotationFinal = Quaternion.Euler(0.0f, carRotation, 0.0f);
                            Vector3 carPositionRandomness = new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0f, UnityEngine.Random.Range(-0.4f, 0.4f));

                            var chosenPrefab = prefabs.CarsPrefabs.GetRandomPrefab();
                            GameObject.Instantiate(chosenPrefab,
                                        new Vector3((carsOffset.x + carsSpacing.x * (j + 3 * i2)) * 5, 0, (carsOffset.y + carsSpacing.y * (j + 3 * i2)) * 5) + carPositionRandomness,
                                        carRotationFinal, roadDetailsContainer.transform);
                        }
                    }
                }

            }

            // The whole rectangle from start to end is marked, including a trailing tile that
            // received no spot.
            Vector2Int min = new Vector2Int(Math.Min(startParking.x, endParking.x), Math.Min(startParking.y, endParking.y));
            Vector2Int max = new Vector2Int(Math.Max(startParking.x, endParking.x), Math.Max(startParking.y, endParking.y));

            // mark all tiles as occupied; so not decorations are placed in them
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    occupiedTiles[x, y] = true;
                }
            }
        }
    }
    /// <summary>
    /// Places a forward arrow on each start marker, turned by that tile's road direction value in
    /// degrees.
    /// </summary>
    private void placeNarrowRoadsStartsArrows(int[,] roadDirectionMap, List<Vector2Int> narrowRoadStartsMarkers)
    {
        for (int i = 0; i < narrowRoadStartsMarkers.Count; i++)
        {
            int targetDirectionDegree = roadDirectionMap[narrowRoadStartsMarkers[i].x, narrowRoadStartsMarkers[i].y];
            var instance = GameObject.Instantiate(prefabs.ForwardDirectionArrowPrefab, new Vector3(narrowRoadStartsMarkers[i].x * 5, roadPaintVerticalPosition, narrowRoadStartsMarkers[i].y * 5),
                Quaternion.Euler(0, targetDirectionDegree, 0), roadDetailsContainer.transform);
        }
    }
    /// <summary>
    /// Markers come in pairs: the end tile of a narrow road, then the tile it enters. A pair is
    /// skipped when its second tile lies outside the map.
    /// </summary>
    private void placeNarrowRoadsEndsArrows(int[,] mapData, int[,] roadDirectionMap, List<Vector2Int> narrowRoadEndsMarkers)
    {
        for (int i = 0; i < narrowRoadEndsMarkers.Count; i += 2)
        {
            if (!MathUtils.IsOutOfBounds(narrowRoadEndsMarkers[i + 1], mapData))
            {
                int currentRoadDirectionDegree = roadDirectionMap[narrowRoadEndsMarkers[i].x, narrowRoadEndsMarkers[i].y];
                int entryRoadDirectionDegree = roadDirectionMap[narrowRoadEndsMarkers[i + 1].x, narrowRoadEndsMarkers[i + 1].y];
                int sideEntryDifference = currentRoadDirectionDegree - entryRoadDirectionDegree;
                // Differences of 0, ±90, ±180 and ±270 pass. A current value of 180 against an
                // entry of 90 gives 90, so the arrow is mirrored; 0 against 270 gives -270, the
                // same quarter turn, and is mirrored too.
                if (sideEntryDifference % 90 == 0)
                {
                    // Both the arrow and the sign face from the end tile toward the tile it
                    // enters.
                    Vector2Int entryDirection = narrowRoadEndsMarkers[i + 1] - narrowRoadEndsMarkers[i];
                    int entryDirectionDegree = MathUtils.Vector2IntToRotation(entryDirection);
                    Quaternion rotation = Quaternion.Euler(0, entryDirectionDegree, 0);
                    var instance = GameObject.Instantiate(prefabs.ChangeDirectionArrowPrefab, new Vector3(narrowRoadEndsMarkers[i].x * 5, roadPaintVerticalPosition, narrowRoadEndsMarkers[i].y * 5),
                        rotation, roadDetailsContainer.transform);
                    if (sideEntryDifference == 90 || sideEntryDifference == -270)
                    {
                        instance.transform.localScale = new Vector3(-1, 1, 1);
                    }

                    // A give-way sign at ground level is added with 90 percent chance.
                    if (UnityEngine.Random.Range(0f, 1f) > 0.1f)
                        GameObject.Instantiate(prefabs.GiveWaySignPrefab, new Vector3(narrowRoadEndsMarkers[i].x * 5, 0, narrowRoadEndsMarkers[i].y * 5), rotation, roadDetailsContainer.transform);
                }
                // do not add any traffic rules to the rocks (`else` of the `if` above)
            }
        }
    }
    /// <summary>
    /// Indexes without bounds checks, so every test tile and the 4x4 block around each marker must
    /// lie inside the arrays.
    /// </summary>
    private void placePedestrianCrossings(int[,] mapData, bool[,] blockedTiles, bool[,] crossingsTiles, List<Vector2Int> intersectionMarkers, PositionDirection[] possibleCrossings)
    {
        for (int i = 0; i < intersectionMarkers.Count; i++)
        {
            for (int j = 0; j < possibleCrossings.Length; j++)
            {
                Vector2Int orthogonalDirection = MathUtils.RotateVector2Int(possibleCrossings[j].Direction, -90);

                // With P = marker + Position, D = Direction and O = D turned by -90, the tiles are
                // P-D, P, P+D, P+2D, P-D+O and P+2D+O.
                Vector2Int[] testPositions = new Vector2Int[]
                {
                    intersectionMarkers[i] + possibleCrossings[j].Position - possibleCrossings[j].Direction,
                    intersectionMarkers[i] +possibleCrossings[j].Position,
                    intersectionMarkers[i] + possibleCrossings[j].Position + possibleCrossings[j].Direction,
                    intersectionMarkers[i] + possibleCrossings[j].Position + possibleCrossings[j].Direction * 2,
                    intersectionMarkers[i] + possibleCrossings[j].Position - possibleCrossings[j].Direction + orthogonalDirection,
                    intersectionMarkers[i] + possibleCrossings[j].Position + possibleCrossings[j].Direction * 2 + orthogonalDirection,
                };

                bool isBlocked = false;
                for (int k = 0; k < testPositions.Length; k++)
                {
                    if (blockedTiles[testPositions[k].x, testPositions[k].y])
                    {
                        isBlocked = true;
                        break;
                    }
                }

                // A crossing needs none of the six tiles blocked, P and P+D exactly 4, and the
                // other four tiles not 4, that is a road exactly two tiles wide along D.
                if (!isBlocked && mapData[testPositions[0].x, testPositions[0].y] != 4 &&
                    mapData[testPositions[1].x, testPositions[1].y] == 4 &&
                    mapData[testPositions[2].x, testPositions[2].y] == 4 &&
                    mapData[testPositions[3].x, testPositions[3].y] != 4 &&
                    mapData[testPositions[4].x, testPositions[4].y] != 4 &&
                    mapData[testPositions[5].x, testPositions[5].y] != 4)
                {
                    // Two crossing pieces go on P and P+D, and a traffic light at ground level
                    // stands midway between them, facing D turned by 90 degrees.
                    Vector2 posA = (Vector2)testPositions[1] * 5;
                    Vector2 posB = posA + (Vector2)possibleCrossings[j].Direction * 5;
                    Vector2 pointBetweenRoads = (posA + posB) * 0.5f;

                    Vector2Int trafficLightDirection = MathUtils.RotateVector2Int(possibleCrossings[j].Direction, 90);
                    Quaternion trafficLightRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(trafficLightDirection), 0);

                    Quaternion crossingRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(possibleCrossings[j].Direction), 0);

                    GameObject.Instantiate(prefabs.PedestrianCrossingPrefab, new Vector3(posA.x, roadPaintVerticalPosition, posA.y), crossingRotation, roadDetailsContainer.transform);
                    GameObject.Instantiate(prefabs.PedestrianCrossingPrefab, new Vector3(posB.x, roadPaintVerticalPosition, posB.y), crossingRotation, roadDetailsContainer.transform);
                    GameObject.Instantiate(prefabs.TrafficLights, new Vector3(pointBetweenRoads.x, 0, pointBetweenRoads.y), trafficLightRotation, roadDetailsContainer.transform);
                }
            }


            // mark all tiles nearby intersections as occupied
            for (int x = intersectionMarkers[i].x - 1; x < intersectionMarkers[i].x + 3; x++)
            {
                // The block runs from marker-1 to marker+2 on both axes, 4x4 tiles, and is marked
                // whether or not any crossing was placed.
                for (int y = intersectionMarkers[i].y - 1; y < intersectionMarkers[i].y + 3; y++)
                {
                    crossingsTiles[x, y] = true;
                }
            }
        }
    }
}
