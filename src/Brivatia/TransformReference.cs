using System;
using UnityEngine;

namespace brivatia {
    /// <summary>
    /// A class that stores a reference to a runtime object and exposes
    /// useful properties like Position and Rotation to allow it to be usable
    /// in vectorVariables, rotationVariables, etc. This is a convenience class 
    /// that allows us to combine transform operations with flow graph vars e.g. differenceBetween for useful behaviour (e.g. used in look at target states)
    /// </summary>
    [Serializable]
    public class TransformReference
    {

        /// <summary>
        /// Holds either a GameObject or a NamedReference. Any other type converts to null.
        /// </summary>
        [SerializeField]
        UnityEngine.Object asset;

        /// <summary>
        /// These throw when the reference resolves to null.
        /// </summary>
        public UnityEngine.Vector3 position { get => ((UnityEngine.Transform)this).position; }
        public UnityEngine.Quaternion rotation { get => ((UnityEngine.Transform)this).rotation; }
        public UnityEngine.Vector3 localPosition { get => ((UnityEngine.Transform)this).localPosition; }
        public UnityEngine.Quaternion localRotation { get => ((UnityEngine.Transform)this).localRotation; }


        public void SetActive(bool value)
        {
            ((UnityEngine.GameObject)this).SetActive(value);
        }




        public TransformReference(UnityEngine.Object reference)
        {
            asset = reference;
        }

        /// <summary>
        /// Checked in order: first a direct GameObject, then the instance behind a NamedReference.
        /// </summary>
        public static implicit operator UnityEngine.GameObject(TransformReference transformRef)
        {
            if (transformRef == null)
                return null;

            var go = transformRef.asset as UnityEngine.GameObject;
            // `is null` skips Unity's overloaded null check, so a destroyed GameObject is still
            // returned here.
            if (!(go is null))
                return go;

            var namedRef = transformRef.asset as NamedReference;
            if (!(namedRef is null))
                return namedRef.GetComponentOnInstance<UnityEngine.Transform>(false).gameObject;

            return null;
        }

        public static implicit operator UnityEngine.Transform(TransformReference transformRef)
        {
            // The Unity bool check makes a destroyed asset convert to null, unlike the GameObject
            // conversion.
            if (transformRef == null || !transformRef.asset)
                return null;

            var go = transformRef.asset as UnityEngine.GameObject;

            if (!(go is null))
                return go?.transform;

            var namedRef = transformRef.asset as NamedReference;

            if (!(namedRef is null))
                return namedRef.GetComponentOnInstance<UnityEngine.Transform>(false);

            return null;
        }
    }
}
