// Namespaces that files of the boot path import (MasterGameStatus, EntityAnimated, PlayerStatus,
// PathManager, PathNode) but take nothing from; declaring them lets those using directives resolve.

namespace Brivatia.HerbUtils
{
}

namespace Brivatia.TransformUtils
{
}

namespace Brivatia.BrivatiaGraphUtils.FusionGraphSystem
{
}

namespace Brivatia.Common
{
}

namespace HinterlandMsg
{
}

namespace brivatia.ai
{
}

namespace brivatia.HinterlandMsg
{
}
