using UnityEngine;

/// <summary>
///  This represents a range of floats and has functions to return random values within that range.
/// </summary>
[System.Serializable]
public class Range
{
    public float Min = 0.0f;
    public float Max = 0.0f;
    /// <summary>
    /// Float Random.Range includes both ends; if Min equals Max this always returns that value.
    /// </summary>
    public float RandomValue { get { return Random.Range(Min, Max); } }
}
