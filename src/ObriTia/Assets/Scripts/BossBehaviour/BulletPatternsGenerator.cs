/*
 * Builds a regular polygon of pooled projectiles. The corners sit on a circle around a point,
 * evenly spaced projectiles fill each edge, and all of them are placed at height 0.5.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletPatternsGenerator
{
    public static List<GameObject> GenerateRegularPolygonBulletsPattern(Vector3 position, float patternRadius, int patternSidesCount, int patternBulletsCount, float startingAngle, PoolIds projectileId)
    {
        GameObject[] regularPolygonBullets = new GameObject[patternSidesCount];
        for (int i = 0; i < regularPolygonBullets.Length; i++)
        {
            // Corner i sits at startingAngle plus i times 360 divided by the side count, around
            // the y axis; with 4 sides and a start of 0 this gives 0, 90, 180 and 270 degrees.
            Vector3 projectilePosition = Quaternion.AngleAxis(((360f / patternSidesCount) * i) + startingAngle, Vector3.up) * Vector3.forward;

            regularPolygonBullets[i] = ListConfig<PoolSpecs, PoolIds>.getFromPool(projectileId);
            Vector3 position2 = position + projectilePosition * patternRadius;
            position2.y = 0.5f;
            regularPolygonBullets[i].transform.position = position2;
        }
        List<GameObject> regularPolygonPattern = new List<GameObject>();
        for (int i = 0; i < regularPolygonBullets.Length; i++)
        {
            regularPolygonPattern.Add(regularPolygonBullets[i]);
            // The last corner links back to corner 0, which closes the shape. Each edge adds
            // patternBulletsCount minus 1 projectiles at fractions k over patternBulletsCount, so
            // 4 sides with 3 bullets give 12 projectiles, listed as each corner followed by its
            // edge projectiles.
            int tmpIndex = (i + 1) % patternSidesCount;
            for (int j = 0; j < patternBulletsCount - 1; j++)
            {
                Vector3 position2 = Vector3.Lerp(regularPolygonBullets[i].transform.position, regularPolygonBullets[tmpIndex].transform.position, ((float)(j + 1)) / patternBulletsCount);
                GameObject projectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(projectileId);
                projectile.transform.position = position2;
                regularPolygonPattern.Add(projectile);
            }
        }
        return regularPolygonPattern;
    }
}
