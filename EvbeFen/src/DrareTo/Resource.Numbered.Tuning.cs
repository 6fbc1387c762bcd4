// Names for the resource ids that the performance analyser and the module values screen use by number (the numbers stay as the code has them),
// the My files screens', the ids of the cloud change password screen's layout, and those of the live tuning, boost level, flash
// and ECU package update screens (TuningPage, TuneScreen, FlashPage, ResourceUpdateViewController).
namespace DrareTo {
	public partial class Resource {
		public partial class Attribute {
			public const int progressTrackColor = 2130903328;
		}
		public partial class Id {
			public const int ChangePasswordNew = 2131755002;
			public const int ChangePasswordOld = 2131755001;
			public const int ChangePasswordRepeat = 2131755003;
			public const int ChangePasswordSave = 2131755004;
			public const int ecu_last_update_text = 2131230848;
			public const int flash_button = 2131230907;
			public const int flash_description_text = 2131230836;
			public const int flash_warning_text = 2131230813;
			public const int level_1_button = 2131230867;
			public const int level_1_label = 2131230868;
			public const int level_1_row = 2131230966;
			public const int level_2_button = 2131230869;
			public const int level_2_label = 2131230870;
			public const int level_2_row = 2131230967;
			public const int level_3_button = 2131230871;
			public const int level_3_label = 2131230872;
			public const int level_3_row = 2131230968;
			public const int level_4_button = 2131230873;
			public const int level_4_label = 2131230874;
			public const int level_4_row = 2131230969;
			public const int level_labels = 2131230851;
			public const int LoadingLayout = 2131165360;
			public const int main_slider = 2131230933;
			public const int main_value_label = 2131230932;
			public const int MenuDeleteFiles = 2131165266;
			public const int MenuFlashFiles = 2131165393;
			public const int ModuleValuesStatus = 2131165276;
			public const int PerfMeasNames = 2131165413;
			public const int PerfProgress = 2131165407;
			public const int PerfResults = 2131165414;
			public const int PerfSave = 2131165392;
			public const int PerfSend = 2131165383;
			public const int PerfStartStop = 2131165185;
			public const int ProgressStatus = 2131165401;
		}
		public partial class Layout {
			public const int cloud_change_password = 2131755005;
			public const int flash_file_list = 2131296261;
			public const int flash_file_list_loading = 2131296344;
			public const int flash_page = 2131427504;
			public const int module_values = 2131296367;
			public const int my_files = 2131296257;
			public const int performance_analyser = 2131296342;
			public const int tune_screen = 2131427425;
			public const int tuning_page = 2131427414;
		}
		public partial class Menu {
			public const int files = 2131361793;
			public const int flash_files = 2131361792;
			public const int performance_analyser = 2131361807;
		}
	}
}
