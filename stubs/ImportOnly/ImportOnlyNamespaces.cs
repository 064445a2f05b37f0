// Stands in for packages that src/ imports with a using line but uses nothing from: Noble, TriInspector,
// EditorAttributes, IngameDebugConsole and Godeos_FX. A namespace is only visible from another assembly when it
// holds a public type, so each gets one empty public static class and nothing more.

namespace Noble { public static class ImportOnly { } }
namespace TriInspector { public static class ImportOnly { } }
namespace EditorAttributes { public static class ImportOnly { } }
namespace IngameDebugConsole { public static class ImportOnly { } }
namespace Godeos_FX { public static class ImportOnly { } }
