// Names for the resource ids that generation A's vehicle interface screens use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int bridge_address = 2131230843;
			public const int bridge_port = 2131230903;
			public const int bridge_received = 2131230935;
			public const int bridge_sent = 2131230992;
			public const int cancel_button = 2131230762;
			public const int hint_text = 2131230814;
			public const int info_layout = 2131230973;
			public const int pin_back = 2131230832;
			public const int pin_clear = 2131230735;
			public const int pin_digit_1 = 2131230774;
			public const int pin_digit_2 = 2131230775;
			public const int pin_digit_3 = 2131230776;
			public const int pin_digit_4 = 2131230777;
			public const int pin_error = 2131230911;
			public const int pin_key_0 = 2131230751;
			public const int pin_key_1 = 2131230752;
			public const int pin_key_2 = 2131230753;
			public const int pin_key_3 = 2131230754;
			public const int pin_key_4 = 2131230755;
			public const int pin_key_5 = 2131230756;
			public const int pin_key_6 = 2131230757;
			public const int pin_key_7 = 2131230758;
			public const int pin_key_8 = 2131230759;
			public const int pin_key_9 = 2131230760;
			public const int pin_label = 2131230980;
			public const int primary_button = 2131230750;
			public const int remove_device_button = 2131230831;
			public const int result_image_view = 2131230927;
			public const int result_layout = 2131230929;
			public const int result_text_view = 2131230930;
			public const int retry_button = 2131230722;
			public const int status_progress = 2131230908;
			public const int status_text = 2131230963;
		}
		public partial class Layout {
			public const int device_detail_controller_screen = 2131427359;
			public const int device_scan_controller_screen = 2131427358;
			public const int device_scan_screen = 2131427499;
			public const int link_test_screen = 2131427365;
			public const int pin_entry_screen = 2131427498;
			public const int remote_bridge_screen = 2131427411;
			public const int usb_connect_screen = 2131427410;
		}
	}
}
