// Names for the resource ids that the colour and settings screens use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int a_description = 2131230726;
			public const int a_slider = 2131230727;
			public const int a_value = 2131230728;
			public const int about_label = 2131230976;
			public const int account_email_label = 2131230721;
			public const int AddImageButton = 2131165237;
			public const int AlphaLabel = 2131165189;
			public const int AlphaSeekBar = 2131165190;
			public const int AlphaValue = 2131165191;
			public const int b_description = 2131230737;
			public const int b_slider = 2131230738;
			public const int b_value = 2131230739;
			public const int choose_tuner_button = 2131230783;
			public const int background_color_preview = 2131230788;
			public const int background_color_type = 2131230946;
			public const int BackgroundImageView = 2131165357;
			public const int BlueLabel = 2131165198;
			public const int BlueSeekBar = 2131165199;
			public const int BlueValue = 2131165200;
			public const int button_container = 2131230905;
			public const int choose_image_button = 2131230779;
			public const int clear_image_button = 2131230922;
			public const int color_grid = 2131230840;
			public const int color_panel = 2131230806;
			public const int color_picker_button = 2131230898;
			public const int ColourGrid = 2131165291;
			public const int ColourPreview = 2131165246;
			public const int comment_text = 2131230887;
			public const int custom_color_button = 2131230801;
			public const int custom_color_layout = 2131230899;
			public const int CustomButton = 2131165259;
			public const int CustomLayout = 2131165260;
			public const int EachPageButton = 2131165281;
			public const int g_description = 2131230837;
			public const int g_slider = 2131230838;
			public const int g_value = 2131230839;
			public const int GreenLabel = 2131165288;
			public const int GreenSeekBar = 2131165289;
			public const int GreenValue = 2131165290;
			public const int HexText = 2131165293;
			public const int InputAddButton = 2131165296;
			public const int InputButton = 2131165209;
			public const int InputDescription = 2131165327;
			public const int InputLabel = 2131165335;
			public const int InputSeekBar = 2131165397;
			public const int InputSubtractButton = 2131165262;
			public const int InputSwitch = 2131165402;
			public const int InputUnits = 2131165331;
			public const int InputValue = 2131165428;
			public const int item_list = 2131230852;
			public const int landscape_button = 2131230847;
			public const int list_progress_panel = 2131230909;
			public const int list_status_text = 2131230910;
			public const int ListItems = 2131165303;
			public const int log_out_button = 2131230857;
			public const int menu_delete = 2131230809;
			public const int menu_done = 2131230812;
			public const int menu_share = 2131230954;
			public const int no_image_text_view = 2131230890;
			public const int NoImageText = 2131165339;
			public const int OriginalColourLayout = 2131165263;
			public const int page_scroll_view = 2131230897;
			public const int PageButtonsScroll = 2131165347;
			public const int PaletteButton = 2131165348;
			public const int PaletteLayout = 2131165349;
			public const int per_page_mode_button = 2131230830;
			public const int portrait_button = 2131230904;
			public const int preview_image_view = 2131230906;
			public const int r_description = 2131230919;
			public const int r_slider = 2131230920;
			public const int r_value = 2131230921;
			public const int RedLabel = 2131165368;
			public const int RedSeekBar = 2131165369;
			public const int RedValue = 2131165370;
			public const int RemoveImageButton = 2131165371;
			public const int remove_tuner_button = 2131230850;
			public const int save_button = 2131230798;
			public const int single_mode_button = 2131230956;
			public const int SingleImageButton = 2131165395;
			public const int software_color = 2131230842;
			public const int software_color_layout = 2131230802;
			public const int support_link_button = 2131230816;
			public const int support_tuner_button = 2131230991;
			public const int switch_account_button = 2131230807;
		}
		public partial class Layout {
			public const int about_screen = 2131427526;
			public const int account_screen = 2131427404;
			public const int background_image_activity = 2131296276;
			public const int background_image_screen = 2131427373;
			public const int color_picker_screen = 2131427364;
			public const int colour_picker_activity = 2131296266;
			public const int input_button_row = 2131296269;
			public const int input_counter_row = 2131296271;
			public const int input_slider_row = 2131296272;
			public const int input_toggle_row = 2131296273;
			public const int list_activity = 2131296360;
			public const int list_screen = 2131427528;
			public const int settings_page = 2131427375;
			public const int support_screen = 2131427412;
			public const int text_entry_screen = 2131427376;
			public const int tuner_settings_screen = 2131427534;
		}
		public partial class Menu {
			public const int file_actions = 2131558401;
			public const int settings_page_options = 2131558413;
		}
	}
}
