// Stand-in of the Windows Phone player's WinRT support library: an empty assembly.
namespace WinRTLegacy
{
    internal static class StandIn { }
}
