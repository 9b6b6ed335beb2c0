/*
 * Holds one integer score value per brick, set on the component.
 */
using UnityEngine;

public class Brick_script : MonoBehaviour
{
    public int score;
}
