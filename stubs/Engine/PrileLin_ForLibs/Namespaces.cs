// Stand-in for the namespaces of the developer's shared library; the game imports them but calls nothing from them.
namespace PrileLin_ForLibs { internal static class Namespace { } }
namespace PrileLin_ForLibs.MainLib { internal static class Namespace { } }
