using UnityEngine;

namespace Martian
{
    /// <summary>The build's settings: which publisher it targets and the game's title.</summary>
    public class GameSettings : ScriptableObject
    {
        public Publisher targetPublisher;
        public string title;
    }
}
