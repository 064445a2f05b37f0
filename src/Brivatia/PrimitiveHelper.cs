/*
 * Makes primitive objects either through Unity's own builder, which adds a collider, or as a bare
 * mesh filter and renderer that share one cached mesh per PrimitiveType.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public static class PrimitiveHelper
    {
        private static Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();

        public static GameObject CreatePrimitive( PrimitiveType type, bool withCollider )
        {
            if ( withCollider )
            {
                return GameObject.CreatePrimitive( type );
            }

            var gameObject = new GameObject( type.ToString() );
            gameObject.AddComponent<MeshFilter>().sharedMesh = GetPrimitiveMesh( type );
            gameObject.AddComponent<MeshRenderer>();

            return gameObject;
        }

        public static Mesh GetPrimitiveMesh( PrimitiveType type )
        {
            // The first request for a type builds a temporary collider primitive to take its mesh
            // from; later requests reuse the cached mesh.
            if ( !primitiveMeshes.ContainsKey( type ) )
            {
                CreatePrimitiveMesh( type );
            }

            return primitiveMeshes[type];
        }

        private static Mesh CreatePrimitiveMesh( PrimitiveType type )
        {
            // Passing true routes the call to GameObject.CreatePrimitive, so it does not recurse
            // back into GetPrimitiveMesh; the temporary object is destroyed but its shared mesh
            // stays in the cache.
            var gameObject = CreatePrimitive( type, true );
            var mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            SomervilleUtils.EnsureLegalDestroy( gameObject, false );
            primitiveMeshes[type] = mesh;
            return mesh;
        }
    }
}
