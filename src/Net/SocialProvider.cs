namespace Martian.Net
{
    /// <summary>
    /// Base of the social backends; SocialBootstrap installs the one in use as <see cref="Current"/>.
    /// </summary>
    public abstract class SocialProvider
    {
        public static SocialProvider Current { get; set; }
    }
}
