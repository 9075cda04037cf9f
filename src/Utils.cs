/*
 * Helpers for sorting a 2D vector into four directions and rotating it.
 */
using UnityEngine;

public static class Utils
{
    public static Direction GetDigDirection(Vector2 dir)
    {
        // Rotating by 45 degrees turns the diagonal sector bounds into axes: (1,0) becomes (0.707,
        // 0.707), giving E, and (0,1) becomes (-0.707, 0.707), giving N.
        dir = Rotate(dir, 45f);
        if (dir.y > 0)
        {
            return dir.x > 0 ? Direction.E : Direction.N;
        }
        return dir.x > 0 ? Direction.S : Direction.W;
    }

    //rotates the vector: https://answers.unity.com/questions/661383/whats-the-most-efficient-way-to-rotate-a-vector2-o.html
    public static Vector2 Rotate(Vector2 v, float degrees)
    {
        // The standard 2D rotation matrix; positive degrees turn counterclockwise.
        var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
        
        var tx = v.x;
        var ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }
}
