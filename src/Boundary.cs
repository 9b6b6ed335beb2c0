/*
 * Serializable x limits that Paddle_script clamps its position between.
 */
using UnityEngine;

[System.Serializable]

public class Boundary
{
    public float xMin;
    public float xMax;
}
