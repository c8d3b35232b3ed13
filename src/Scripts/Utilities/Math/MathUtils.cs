/*
 * Helpers for grid directions held as Vector2Int.
 */
using UnityEngine;

public class MathUtils
{
    public static Vector2Int RotateVector2Int(Vector2Int vector, int angle)
    {
        switch (angle)
        {
            // The quarter turns are exact and counterclockwise, for example (1,0) at 90 gives
            // (0,1). Other angles rotate about z and round, so (1,0) at 45 gives (1,1).
            case 0:
                return vector;
            case 90:
                return new Vector2Int(-vector.y, vector.x);
            case 180:
                return new Vector2Int(-vector.x, -vector.y);
            case 270:
                return new Vector2Int(vector.y, -vector.x);
            default:
                Vector3 vector3 = new Vector3(vector.x, vector.y, 0f);
                vector3 = Quaternion.Euler(0f, 0f, angle) * vector3;
                return new Vector2Int(Mathf.RoundToInt(vector3.x), Mathf.RoundToInt(vector3.y));
        }
    }

    public static int Vector2IntToRotation(Vector2Int vector)
    {
        // Maps up (0,1) to 0 and right (1,0) to 90. Any other vector, including zero or a
        // diagonal, also returns 0.
        if (vector.x == 0 && vector.y == 1)
            return 0;
        if (vector.x == 1 && vector.y == 0)
            return 90;
        if (vector.x == 0 && vector.y == -1)
            return 180;
        if (vector.x == -1 && vector.y == 0)
            return 270;

        return 0;
    }

    public static bool IsOutOfBounds(Vector2Int point, int[,] array)
    {
        // Valid indices run from 0 to length - 1 in each dimension.
        return point.x < 0 || point.y < 0 ||
               point.x > (array.GetLength(0) - 1) || point.y > (array.GetLength(1) - 1);
    }

    public static Vector2Int NormalizeDirection(Vector2Int vector)
    {
        // x is checked first, so (3,5) gives (1,0) even though y is larger.
        if(vector.x > 0)
            return new Vector2Int(1, 0);
        if(vector.x < 0)
            return new Vector2Int(-1, 0);
        if(vector.y > 0)
            return new Vector2Int(0, 1);
        if(vector.y < 0)
            return new Vector2Int(0, -1);

        return Vector2Int.zero;
    }
}
