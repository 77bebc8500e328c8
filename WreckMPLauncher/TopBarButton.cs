/*
 * Declares TopBarButton as an empty class, with no fields or methods.
 */
namespace WreckMPLauncher
{
	public class TopBarButton
	{
	}
}
