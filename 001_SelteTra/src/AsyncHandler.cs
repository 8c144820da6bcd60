/*
 * Delegate type for a callback that takes one untyped argument.
 */
namespace SelteTra
{
	public delegate void AsyncHandler(object param);
}
