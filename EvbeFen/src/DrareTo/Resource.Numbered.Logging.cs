// Names for the resource ids that generation B's dashboard creation, dashboard manager, widget editor and parameter pick screens and
// generation A's live log, dashboard, parameter choice, raw CAN capture, performance results and measurements screens,
// its dashboard list, file and log profile menus and its shared port setup use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int AccelSave = 2131230941;
			public const int AccelSelected = 2131230978;
			public const int AccelShare = 2131230953;
			public const int AccelStatusDetails = 2131230972;
			public const int AccelValues = 2131230979;
			public const int DashboardEdit = 2131230817;
			public const int DashboardNew = 2131230799;
			public const int DashboardProfile = 2131230896;
			public const int DashboardSettings = 2131230865;
			public const int CanBufferSize = 2131230736;
			public const int CanFile = 2131230827;
			public const int CanFrameCount = 2131230892;
			public const int CanRxId = 2131230902;
			public const int CanShare = 2131230948;
			public const int CanStartStop = 2131230915;
			public const int CanTxId = 2131230876;
			public const int CreateDashboardLandscape = 2131165298;
			public const int CreateDashboardName = 2131165336;
			public const int CreateDashboardOk = 2131165256;
			public const int CreateDashboardPortrait = 2131165355;
			public const int MenuCreateDashboard = 2131165257;
			public const int LogAddMark = 2131230725;
			public const int LogCount = 2131230854;
			public const int LogFlush = 2131230786;
			public const int LogFlushLayout = 2131230803;
			public const int LogLoading = 2131230723;
			public const int LogProfiles = 2131230782;
			public const int LogRowMax = 2131230878;
			public const int LogRowMin = 2131230882;
			public const int LogRowName = 2131230886;
			public const int LogRowUnit = 2131230993;
			public const int LogRowValue = 2131230800;
			public const int LogStartStop = 2131230962;
			public const int ParamChoiceClear = 2131230925;
			public const int ParamChoiceEcus = 2131230780;
			public const int WidgetEditorClose = 2131165269;
		}
		public partial class Layout {
			public const int can_capture = 2131427408;
			public const int create_dashboard = 2131296279;
			public const int live_log = 2131427381;
			public const int live_log_footer = 2131427382;
			public const int live_log_header = 2131427383;
			public const int live_log_row = 2131427384;
			public const int param_choice = 2131427380;
			public const int param_choice_row = 2131427379;
			public const int parameter_select = 2131296282;
			public const int parameter_select_row = 2131296283;
			public const int perf_measurements = 2131427503;
			public const int perf_results = 2131427502;
			public const int shared_port_setup = 2131427531;
		}
		public partial class Menu {
			public const int dashboard_list_menu = 2131558403;
			public const int dashboard_manager_menu = 2131361795;
			public const int delete_action = 2131558400;
			public const int live_dashboard_menu = 2131558404;
			public const int live_log_menu = 2131558405;
			public const int param_choice_menu = 2131558406;
			public const int perf_results_menu = 2131558415;
			public const int widget_editor_menu = 2131361805;
		}
	}
}
