/*
 * Carries the branding and version details that the shared page layout renders.
 */
namespace Aras.OAuth.Server
{
    public class LayoutViewModel
    {
        public string ProductName { get; set; }
        public string LogoUrl { get; set; }
        public string BackgroundImageUrl { get; set; }
        public VersionInfo VersionInfo { get; set; }
    }
}
