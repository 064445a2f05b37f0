/*
 * Keeps positions, rotations and scales in three separate private lists, each starting empty,
 * rather than in one combined record.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Mathematics;

namespace brivatia
{
    public class TransformStore
    {
        private List<Vector3> positions = new List<Vector3>();
        private List<Quaternion> rotations = new List<Quaternion>();
        private List<Vector3> scales = new List<Vector3>();
    };
}
