using UnityEngine;

namespace Martian.Net.Nakama
{
    /// <summary>
    /// Where the Nakama server is and which game channel to use; read from Resources/Net/NakamaConfig.
    /// </summary>
    public class NakamaConfig : ScriptableObject
    {
        public string Endpoint;
        public string GameChannel;

        /// <summary>A copy of the shipped settings; a non-empty <paramref name="game"/> becomes the channel.</summary>
        public static NakamaConfig Load(string game)
        {
            var asset = Resources.Load<NakamaConfig>("Net/NakamaConfig");
            var cfg = CreateInstance<NakamaConfig>();
            cfg.Endpoint = asset.Endpoint;
            cfg.GameChannel = string.IsNullOrEmpty(game) ? asset.GameChannel : game;
            return cfg;
        }
    }
}
