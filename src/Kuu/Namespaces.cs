// Namespaces of the maker's library that the game's files import but take no type from here;
// each holds only this marker, so that the using directives resolve.
namespace CharaEventDic { static class NamespaceMarker { } }
namespace CountDown { static class NamespaceMarker { } }
namespace General { static class NamespaceMarker { } }
namespace Kuu { static class NamespaceMarker { } }
namespace KuU.Scripts.Level { static class NamespaceMarker { } }
namespace KuU.Scripts.UserInterface { static class NamespaceMarker { } }
namespace KuuGame.Audio { static class NamespaceMarker { } }
namespace KuuGame.GamePlayer { static class NamespaceMarker { } }
namespace KuuLibrary { static class NamespaceMarker { } }
namespace KuuLibrary.Constant { static class NamespaceMarker { } }
namespace KuuLibrary.GameScene { static class NamespaceMarker { } }
namespace KuuLibrary.Kui { static class NamespaceMarker { } }
namespace KuuStandard { static class NamespaceMarker { } }
namespace ObjectActionSystem { static class NamespaceMarker { } }
namespace constant { static class NamespaceMarker { } }
