/*
 * A settings asset whose only field is the fallback clip for button presses.
 */
using UnityEngine;

namespace Martian
{
    /// <summary>The lobby's settings.</summary>
    public class LobbySettings : ScriptableObject
    {
        [Tooltip("Played by a button that has no sound of its own.")]
        public AudioClip sndPressBtnDefault;
    }
}
