// Stand-in for the protector's hidden-string lookup (Resources2.ResourceStrings).
// By the owner's rule nothing is decoded: every id gives the placeholder "~" + id.
namespace Resources2
{
	internal static class ResourceStrings
	{
		public static string RYVJr5LpfR(int id)
		{
			return "~" + id;
		}

		public static string Get(int id)
		{
			return RYVJr5LpfR(id);
		}

		public static string GetString(int id)
		{
			return RYVJr5LpfR(id);
		}

		/// <summary>The protector's set-up call: nothing to set up here.</summary>
		public static void osKJNfbPRl()
		{
		}
	}
}
