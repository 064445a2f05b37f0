/*
 * Contract to enable or disable edit-mode audio, raising events on data change or deletion.
 */
using System;

namespace brivatia
{
	public interface IPlayAudioInEditMode
	{
		void Enable();

		void Disable();

		event Action<IPlayAudioInEditMode> dataChanged;

		event Action<IPlayAudioInEditMode> deleted;
	}
}
