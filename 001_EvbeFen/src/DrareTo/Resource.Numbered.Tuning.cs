// Names for the resource ids that the performance analyser and the module values screen use by number (the numbers stay as the code has them),
// the My files screens', and the ids of the cloud change password screen's layout.
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int ChangePasswordNew = 2131755002;
			public const int ChangePasswordOld = 2131755001;
			public const int ChangePasswordRepeat = 2131755003;
			public const int ChangePasswordSave = 2131755004;
			public const int LoadingLayout = 2131165360;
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
			public const int module_values = 2131296367;
			public const int my_files = 2131296257;
			public const int performance_analyser = 2131296342;
		}
		public partial class Menu {
			public const int files = 2131361793;
			public const int flash_files = 2131361792;
			public const int performance_analyser = 2131361807;
		}
	}
}
