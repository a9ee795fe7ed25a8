using UnityEngine;

/// <summary>
/// The game's UI state: chooseItem is the index of the trumpet the player picked.
/// </summary>
public class UIController : MonoBehaviour
{
    public int chooseItem;
}
