// Namespaces that scripts import with a using line but take nothing from; an empty declaration is
// enough for those using lines to compile.
namespace Brivatia.Audio.Audio { }
namespace Brivatia.BrivatiaGraphUtils.FusionGraphSystem { }
namespace Brivatia.Common { }
namespace Brivatia.Foundation { }
namespace Brivatia.GameLogic.AppManagerSomerville { }
namespace Brivatia.Helper { }
namespace Brivatia.HerbUtils { }
namespace Brivatia.MathUtils { }
namespace Brivatia.TransformUtils { }
namespace BrivatiaAnimation.Animation.Definitions { }
namespace BrivaTiaComponentExtensions { }
namespace CallbackContainers { }
namespace HinterlandMsg { }
namespace SomervilleTypes { }
namespace UXMLUtils { }
namespace brivatia.ai { }
namespace brivatia.HinterlandMsg { }
