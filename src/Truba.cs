using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One trumpet: its three valve buttons and its note sounds, indexed by the note number (7 or more).
/// </summary>
public class Truba : MonoBehaviour
{
    public List<Button> btnList;
    public List<AudioSource> sndList;
}
