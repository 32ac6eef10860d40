namespace Martian
{
    /// <summary>The portal a build is published on.</summary>
    public enum Publisher
    {
        /// <summary>A build for any other publisher.</summary>
        Other,
        CrazyGames,
    }
}
