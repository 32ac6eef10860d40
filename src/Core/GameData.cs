using UnityEngine;

namespace Martian
{
    /// <summary>
    /// The scene's game data: the settings assets assigned in the inspector.
    /// </summary>
    public class GameData : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so callers reach the most recently awakened instance.
        /// </summary>
        public static GameData s;

        public GameSettings settings;
        public LobbySettings lobbySettings;

        void Awake() { s = this; }
    }
}
