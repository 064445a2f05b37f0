namespace brivatia
{
    /// <summary>
    /// The kind of surface an IK limb rests on. Only its default is named: surfaces are told apart
    /// by SurfaceMaterialAsset.
    /// </summary>
    public enum SurfaceMaterial
    {
        None,
    }
}
