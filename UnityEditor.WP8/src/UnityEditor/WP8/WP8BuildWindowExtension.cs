using UnityEditor.Modules;

namespace UnityEditor.WP8
{
    internal sealed class WP8BuildWindowExtension : IBuildWindowExtension
    {
        // Windows Phone 8 has no build options of its own
        public void ShowPlatformBuildOptions()
        {
        }
    }
}
