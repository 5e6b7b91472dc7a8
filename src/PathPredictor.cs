using UnityEngine;

// A stand-in for the game's own PathPredictor: its path prediction lies outside these scripts, so it
// holds only the member that Tutorial reads, which the rest of the game or the scene sets.

/// <summary>
/// Tells whether this shot's predicted path ends on its own target.
/// </summary>
public class PathPredictor : MonoBehaviour
{
    public bool pointingAtMyShotTarget;
}
