/*
 * An asset holding a list of InstancedObject entries, created from the editor's asset menu. It
 * contains no logic of its own.
 */
using UnityEngine;
using Unity.Mathematics;
using System.Collections.Generic;

namespace brivatia
{
    [CreateAssetMenu(fileName = "Instanced Object Palette", menuName = "_Somerville/Instance Painter/Instanced Object Palette", order = 1)]
    public class InstancedObjectPalette : ScriptableObject
    {
        public List<InstancedObject> instancedObjects;   
    }
}
