/*
 * Names the screens the app can show, including error and empty results.
 */
namespace VimeoViewer
{
    public enum NewView
    {
        Intro,
        IntroTrial,
        Error,
        FoundVideos,
        NothingFound,
        NothingSupported
    }
}
