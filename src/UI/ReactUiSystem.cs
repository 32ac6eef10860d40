namespace Martian.UI
{
    /// <summary>
    /// Whether player builds use the page UI: the build switch REACT_UI_IN_BUILDS turns it on.
    /// </summary>
    public static class ReactUiSystem
    {
        public static readonly bool EnabledInBuilds =
#if REACT_UI_IN_BUILDS
            true;
#else
            false;
#endif
    }
}
