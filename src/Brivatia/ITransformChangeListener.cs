namespace brivatia
{
	/// <summary>
	/// Implemented by components that must react when their transform moves; a
	/// TransformChangeDetector on the same GameObject calls TransformChanged.
	/// </summary>
	public interface ITransformChangeListener
	{
		void TransformChanged();
	}
}
