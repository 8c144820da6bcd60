/*
 * Control interaction states, filter visibility states and merge modes.
 */
namespace SelteTra
{
	public enum ControlState
	{
		isUp,
		isFocused,
		isPressed
	}

	public enum FilterState
	{
		Hidden,
		Available,
		Filtered
	}

	enum MergeMode
	{
		unknown,
		sum,
		copy,
		criteria
	}
}
