// A plain stand-in for an input-helper library that the tutorial scripts import but whose members
// they never use: the namespace only.

namespace InputHelper
{
	/// Holds no members; a namespace with no type does not reach the assemblies that import it.
	internal static class NamespaceMarker
	{
	}
}
