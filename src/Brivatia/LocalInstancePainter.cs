/*
 * A subclass of InstancePainter that adds no members, so all of its behaviour comes from the base
 * class.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Unity.Mathematics;
using Brivatia;
using Random = UnityEngine.Random;

namespace brivatia
{
    public class LocalInstancePainter : InstancePainter
    {
    }
}
