using UnityEngine;

/// <summary>
/// Marks a piece quad; Model.Create adds it to every piece.
/// </summary>
public class SortingLayer : MonoBehaviour
{
}
