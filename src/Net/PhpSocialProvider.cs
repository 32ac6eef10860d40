namespace Martian.Net
{
    /// <summary>The legacy PHP social backend, kept while the Nakama toggle is off.</summary>
    public class PhpSocialProvider : SocialProvider
    {
    }
}
