/*
 * Picks the social backend once, before the first scene loads: a bool asset decides whether Init
 * installs the PHP provider or a Nakama provider into the static SocialProvider.Current slot. The
 * Nakama path builds its config from the current game settings title.
 */
using Martian.Net.Nakama;
using UnityEngine;

namespace Martian.Net.NakamaPhpAdapter
{
    public static class SocialBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            // Resources/Net/UseNakamaSocial set to true switches the social provider to
            // NakamaSocialProvider; a missing or false toggle keeps the PHP provider.
            var toggle = Resources.Load<SOA.BoolVar>("Net/UseNakamaSocial");
            if (toggle == null || !toggle.Value)
            {
                SocialProvider.Current = new PhpSocialProvider();
                Debug.Log("[SocialBootstrap] UseNakamaSocial=false/missing -> PhpSocialProvider (legacy).");
                return;
            }
            // The key passed to NakamaConfig.Load is the lowercased settings title, for example
            // "Tank" becomes "tank"; it is null when GameData.s, its settings or the title is
            // null.
            var cfg = NakamaConfig.Load(Martian.GameData.s != null && Martian.GameData.s.settings != null
                ? Martian.GameData.s.settings.title?.ToLowerInvariant() : null);
            SocialProvider.Current = new NakamaSocialProvider(cfg);
            Debug.Log($"[SocialBootstrap] NakamaSocialProvider installed -> {cfg.Endpoint} (game={cfg.GameChannel}).");
        }
    }
}
