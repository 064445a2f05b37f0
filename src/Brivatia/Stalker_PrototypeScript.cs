/*
 * Declares an entity type that adds nothing beyond EntityBase.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class Stalker_PrototypeScript : EntityBase
    {
    }
}
