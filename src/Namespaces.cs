// Namespaces that scripts import with a using line but take nothing from; an empty declaration is
// enough for those using lines to compile (src/Brivatia/ImportedNamespaces.cs holds the boot-path ones).
namespace Brivatia.Audio.Audio { }
namespace Brivatia.Foundation { }
namespace Brivatia.GameLogic.AppManagerSomerville { }
namespace Brivatia.Helper { }
namespace Brivatia.MathUtils { }
namespace BrivatiaAnimation.Animation.Definitions { }
namespace BrivaTiaComponentExtensions { }
namespace SomervilleTypes { }
namespace UXMLUtils { }
