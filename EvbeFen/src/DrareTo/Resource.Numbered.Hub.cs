// Names for the resource ids that generation A's feature hub and the screens its rows and menus open use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int action_button = 2131230740;
			public const int auto_view = 2131230891;
			public const int btn_toggle = 2131230859;
			public const int button_clear = 2131230731;
			public const int button_read = 2131230923;
			public const int check_card_entry_consent = 2131230793;
			public const int check_card_entry_marketing = 2131230792;
			public const int check_card_entry_privacy = 2131230791;
			public const int check_card_entry_t_o_s = 2131230790;
			public const int code_text = 2131230924;
			public const int continue_button = 2131230795;
			public const int continue_button_2 = 2131230829;
			public const int debug_button = 2131230864;
			public const int disabled_button = 2131230893;
			public const int disabled_button_2 = 2131230944;
			public const int disclaimer_ok_button = 2131230811;
			public const int edit_card_entry_card_number = 2131230888;
			public const int edit_card_entry_email = 2131230818;
			public const int edit_card_entry_password = 2131230901;
			public const int edit_card_entry_password_retype = 2131230789;
			public const int empty_label = 2131230821;
			public const int empty_text_view_2 = 2131230880;
			public const int enabled_button = 2131230895;
			public const int enabled_button_2 = 2131230945;
			public const int error_button = 2131230860;
			public const int error_detail_text = 2131230820;
			public const int error_panel = 2131230822;
			public const int error_text = 2131230823;
			public const int export_button = 2131230949;
			public const int info_button = 2131230862;
			public const int load_button = 2131230934;
			public const int login_button = 2131230855;
			public const int login_button_2 = 2131230950;
			public const int login_container = 2131230951;
			public const int manual_view = 2131230989;
			public const int message_view = 2131230928;
			public const int password_text = 2131230889;
			public const int primary_mode_button = 2131230825;
			public const int progress = 2131230861;
			public const int progress_indicator = 2131230959;
			public const int progress_panel = 2131230853;
			public const int progress_text_2 = 2131230960;
			public const int register_button = 2131230771;
			public const int register_container = 2131230772;
			public const int retry_button_2 = 2131230990;
			public const int search_view = 2131230943;
			public const int secondary_mode_button = 2131230824;
			public const int select_vehicle_button = 2131230866;
			public const int sign_up_button = 2131230797;
			public const int value_label = 2131230994;
			public const int value_slider = 2131230958;
			public const int warning_button = 2131230863;
			public const int web_view = 2131230996;
		}
		public partial class Layout {
			public const int account_activity_screen = 2131427406;
			public const int action_screen = 2131427530;
			public const int bluetooth_start_controller_screen = 2131427493;
			public const int diagnostics_controller_screen = 2131427477;
			public const int help_screen = 2131427356;
			public const int home_screen = 2131427492;
			public const int html_detail_controller_screen = 2131427539;
			public const int item_list_fragment_screen = 2131427536;
			public const int landing_view_controller_screen = 2131427480;
			public const int load_page_view = 2131427538;
			public const int main_view_controller2_screen = 2131427501;
			public const int main_view_controller3_screen = 2131427490;
			public const int main_view_controller_screen = 2131427363;
			public const int mode_select_fragment_screen = 2131427472;
			public const int mode_switch_page = 2131427533;
			public const int options_controller_screen = 2131427521;
			public const int options_fragment_screen = 2131427476;
			public const int quick_menu_controller_screen = 2131427479;
			public const int sign_up_screen = 2131427402;
			public const int slider_screen = 2131427413;
			public const int switch_screen = 2131427537;
			public const int toggle_screen = 2131427529;
			public const int tuner_list_controller_screen = 2131427535;
			public const int web_page_controller_screen = 2131427540;
		}
	}
}
