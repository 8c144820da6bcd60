/*
 * Lets a caller pass a new DPI value to an object.
 */
namespace SelteTra
{
	public interface ISupportDPI
	{
		void SetDPI(int dpi);
	}
}
