using UnityEngine;

/// <summary>
/// The game's root object, holding the UI controller that the modes read the player's choice from.
/// </summary>
public class Game : MonoBehaviour
{
    public UIController ui;
}
