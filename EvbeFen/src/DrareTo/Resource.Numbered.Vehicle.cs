// Names for the resource ids that generation B's vehicle tool screens use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int ButtonDisableTraction = 2131165342;
			public const int ButtonEnableTraction = 2131165344;
			public const int CanSnifferBufferSize = 2131165197;
			public const int CanSnifferFile = 2131165279;
			public const int CanSnifferRequestId = 2131165326;
			public const int CanSnifferCount = 2131165341;
			public const int CanSnifferResponseId = 2131165353;
			public const int CanSnifferToggle = 2131165365;
			public const int CanSnifferShare = 2131165388;
			public const int DealerLogo = 2131165307;
			public const int FuelPumpContent = 2131165252;
			public const int ButtonSourceSimulated = 2131165310;
			public const int ButtonSourceLive = 2131165312;
			public const int ButtonSourceLogged = 2131165313;
			public const int ButtonSourceUnknown = 2131165314;
			public const int ButtonPollSingle = 2131165385;
			public const int ButtonPollContinuous = 2131165386;
			public const int InputLabel1 = 2131165201;
			public const int InputLabel2 = 2131165203;
			public const int InputLabel3 = 2131165205;
			public const int InputLabel4 = 2131165207;
			public const int InputSeekBar1 = 2131165202;
			public const int InputSeekBar2 = 2131165204;
			public const int InputSeekBar3 = 2131165206;
			public const int InputSeekBar4 = 2131165208;
			public const int LabelDtcStatus = 2131165410;
			public const int LayoutMultiInput = 2131165379;
			public const int TabConfirmedTests = 2131165412;
			public const int TabInitialPage = 2131165394;
			public const int TriggerLabel = 2131165380;
			public const int TriggerSeekBar = 2131165381;
		}
		public partial class Layout {
			public const int boost_controller = 2131296263;
			public const int can_sniffer = 2131296302;
			public const int custom_inputs = 2131296274;
			public const int custom_inputs_footer = 2131296270;
			public const int dtc_screen = 2131296292;
			public const int ecu_info = 2131296294;
			public const int ecm_tool = 2131296314;
			public const int fuel_pump_main = 2131296317;
			public const int fuel_pump_settings = 2131296313;
			public const int launch_control = 2131296305;
			public const int launch_control2 = 2131296306;
			public const int obd_readiness = 2131296333;
			public const int traction_control2 = 2131296361;
			public const int warning_history = 2131296323;
		}
		public partial class Menu {
			public const int dtc_menu = 2131361799;
		}
	}
}
