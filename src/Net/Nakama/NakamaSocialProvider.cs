namespace Martian.Net.Nakama
{
    /// <summary>The Nakama social backend, for the server and channel that its config names.</summary>
    public class NakamaSocialProvider : SocialProvider
    {
        public NakamaSocialProvider(NakamaConfig config) { Config = config; }

        public NakamaConfig Config { get; }
    }
}
