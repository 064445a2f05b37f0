using UnityEngine;

namespace brivatia
{
}
