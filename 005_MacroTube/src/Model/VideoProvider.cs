/*
 * Declares the two operations every video provider implements: URL matching and download
 * resolution.
 */
namespace MacroTube.Model
{
    public abstract class VideoProvider
    {
        public abstract string GetDownloadUrl(string url);
        public abstract bool IsProvider(string url);
    }
}
