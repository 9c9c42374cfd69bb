#pragma warning disable 1591

namespace IxsaZa.Droid
{
	// Disabling warning due to generated code.
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}

		public partial class Xml
		{
			// aapt resource value: 0x7F080000
			public const int network_security_config = 2131230720;

			// aapt resource value: 0x7F080001
			public const int xamarin_essentials_fileprovider_file_paths = 2131230721;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}

#pragma warning restore 1591
