/*
 * A delegate for handlers that take no arguments and return nothing.
 */
namespace Dalrania
{
	public delegate void EmptyDelegate();
}
