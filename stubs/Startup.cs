// Stand-in for the protector's start-up hook (Bootstrapper.Startup): it does nothing.
namespace Bootstrapper
{
	internal static class Startup
	{
		public static void ElxsP1lzuQRFj()
		{
		}
	}
}
