// Stand-in for UnityEngine.Playables; the game imports it but calls nothing from it.
namespace UnityEngine.Playables { internal static class Namespace { } }
