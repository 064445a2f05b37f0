// Stands in for DOTween's namespaces DG.Tweening.Core, DG.Tweening.Core.Easing and DG.Tweening.Plugins, which src/
// imports with using lines but uses nothing from. A namespace is only visible from another assembly when it holds a
// public type, so each gets one empty public static class and nothing more.

namespace DG.Tweening.Core { public static class ImportOnly { } }
namespace DG.Tweening.Core.Easing { public static class ImportOnly { } }
namespace DG.Tweening.Plugins { public static class ImportOnly { } }
