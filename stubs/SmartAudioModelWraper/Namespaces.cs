// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// namespaces the app imports without using any of their types.
namespace SmartAudioModelWraper.ObjectWrapper
{
    internal class NamespaceAnchor
    {
    }
}

namespace SmartAudioModelWraper.PayMentManagerWarpper
{
    internal class NamespaceAnchor
    {
    }
}
