/*
 * Declares an empty internal class named Base64 with no members.
 */
namespace velleza.util
{
	class Base64
	{
	}
}
