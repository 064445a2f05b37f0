namespace Brivatia
{
    /// <summary>
    /// Helpers for Animation Rigging constraints.
    /// </summary>
    public static class BrivatiaUtils
    {
        /// <summary>
        /// The animatable property path of a field of a constraint's data: the rigging package
        /// keeps a constraint's data in its m_Data field, so stiffness becomes "m_Data.stiffness".
        /// </summary>
        public static string ConstructConstraintDataPropertyName(string fieldName)
        {
            return "m_Data." + fieldName;
        }
    }
}
