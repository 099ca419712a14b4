#pragma warning disable 1591

namespace GpsFenriRia {
	
	
	/// <summary>
	///  Hilfsklasse zum Abrufen von Ressourcen
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f010000
			public const int bicycle64 = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int BlueBird32 = 2130771969;
			
			// aapt resource value: 0x7f010002
			public const int bmw64 = 2130771970;
			
			// aapt resource value: 0x7f010003
			public const int BMW_128 = 2130771971;
			
			// aapt resource value: 0x7f010004
			public const int BMW_GPS_128_2 = 2130771972;
			
			// aapt resource value: 0x7f010005
			public const int bmw_gps_32 = 2130771973;
			
			// aapt resource value: 0x7f010006
			public const int btn_blue = 2130771974;
			
			// aapt resource value: 0x7f010007
			public const int btn_green = 2130771975;
			
			// aapt resource value: 0x7f010008
			public const int btn_red = 2130771976;
			
			// aapt resource value: 0x7f010009
			public const int btn_yellow = 2130771977;
			
			// aapt resource value: 0x7f01000a
			public const int cm_logo_4c_256 = 2130771978;
			
			// aapt resource value: 0x7f01000b
			public const int Compasses32 = 2130771979;
			
			// aapt resource value: 0x7f01000c
			public const int Configuration2_48 = 2130771980;
			
			// aapt resource value: 0x7f01000d
			public const int description_64 = 2130771981;
			
			// aapt resource value: 0x7f01000e
			public const int dice48 = 2130771982;
			
			// aapt resource value: 0x7f01000f
			public const int edittextborder = 2130771983;
			
			// aapt resource value: 0x7f010010
			public const int euro32 = 2130771984;
			
			// aapt resource value: 0x7f010011
			public const int euro32w = 2130771985;
			
			// aapt resource value: 0x7f010012
			public const int gcc_logo_256_transp = 2130771986;
			
			// aapt resource value: 0x7f010013
			public const int gcm_logo_256 = 2130771987;
			
			// aapt resource value: 0x7f010014
			public const int GeoAreaColor_64 = 2130771988;
			
			// aapt resource value: 0x7f010015
			public const int geozone_create = 2130771989;
			
			// aapt resource value: 0x7f010016
			public const int GirlBlue_96 = 2130771990;
			
			// aapt resource value: 0x7f010017
			public const int GirlRed_96 = 2130771991;
			
			// aapt resource value: 0x7f010018
			public const int greenbackgroundselector = 2130771992;
			
			// aapt resource value: 0x7f010019
			public const int greenLock1_64 = 2130771993;
			
			// aapt resource value: 0x7f01001a
			public const int ic_arrowback = 2130771994;
			
			// aapt resource value: 0x7f01001b
			public const int ic_settings = 2130771995;
			
			// aapt resource value: 0x7f01001d
			public const int layout_bg = 2130771997;
			
			// aapt resource value: 0x7f01001e
			public const int layout_bg_blue_button = 2130771998;
			
			// aapt resource value: 0x7f01001f
			public const int layout_bg_red = 2130771999;
			
			// aapt resource value: 0x7f010022
			public const int LockColor_64 = 2130772002;
			
			// aapt resource value: 0x7f010020
			public const int lock_off_64 = 2130772000;
			
			// aapt resource value: 0x7f010021
			public const int lock_on_64 = 2130772001;
			
			// aapt resource value: 0x7f01001c
			public const int L_Registration_Selector = 2130771996;
			
			// aapt resource value: 0x7f010023
			public const int MainHeaderSelector = 2130772003;
			
			// aapt resource value: 0x7f010024
			public const int PauseBlue_64 = 2130772004;
			
			// aapt resource value: 0x7f010025
			public const int PlayBlue_64 = 2130772005;
			
			// aapt resource value: 0x7f010026
			public const int purplebackgroundselector = 2130772006;
			
			// aapt resource value: 0x7f010027
			public const int q32w = 2130772007;
			
			// aapt resource value: 0x7f010028
			public const int Question32 = 2130772008;
			
			// aapt resource value: 0x7f010029
			public const int RedBird32 = 2130772009;
			
			// aapt resource value: 0x7f01002a
			public const int redLock1_64 = 2130772010;
			
			// aapt resource value: 0x7f01002b
			public const int registrationselector = 2130772011;
			
			// aapt resource value: 0x7f01002d
			public const int RouteDescript1_64 = 2130772013;
			
			// aapt resource value: 0x7f01002c
			public const int route_64 = 2130772012;
			
			// aapt resource value: 0x7f01002e
			public const int Settings1_32 = 2130772014;
			
			// aapt resource value: 0x7f01002f
			public const int Settings_48 = 2130772015;
			
			// aapt resource value: 0x7f010030
			public const int StartScreenSelector = 2130772016;
			
			// aapt resource value: 0x7f010031
			public const int TechSupport32 = 2130772017;
			
			// aapt resource value: 0x7f010032
			public const int transparentbackgroundselector = 2130772018;
			
			// aapt resource value: 0x7f010033
			public const int sniper = 2130772019;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f020000
			public const int btConnect = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int btCreateGeoArea = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int btCreateUser = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int btExistingCustomer = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int btHelp = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int btLogMode = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int btNewCustomer = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int btPrivateRoute = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int get_set_llma_save = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int btSaveGeoArea = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int btSetRouteDescription = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int btSettings = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int btSubscribeLogBook = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int btSupportEmail = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int cbUseWTA = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int etCompanyBindingID = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int etEmail = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int etCarLicensePlate = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int etCarModel = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int etUserName = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int etCarInitialOdometrValue = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int etUserPassword1 = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int etUserPassword2 = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int etUserSurname = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int etGA_CreateGeoArea_Address = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int etGA_CreateGeoArea_Description = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int etGA_CreateGeoArea_Name = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int et_SetDescription_Description = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int ivBack = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int ivExistingCustomer = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int ivNewCustomer = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int ltLogModeData = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int ltLogModeText = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int ltSetRouteDescriptionText = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int ltWtaOn1 = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int ltWtaOn2 = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int lvBluetoothList = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int rbEachXminutes = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int rbHome = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int rbOffice = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int rbGA_CreateGeoArea_PrivatGa = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int rbUseAccelerometer = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int rbUseBluetoothPairing = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int rbUsePowerPlugEvent = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int rbGA_CreateGeoArea_GeschäftlichGa = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int scrollView = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int scrollView1 = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int togbWta = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int tvForgottenPassword = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int tvGPSalt = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int tvGPSfix = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int tvGPSfixTime = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int tvGPSinfoKey = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int tvGPSlat = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int tvGPSlon = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int tvGPSspeed = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int tvHEADERlabel = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int tvLogMode = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int tvNetworkInfoDateTime = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int tvNetworkInfoKey = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int tvNetworkInfoValue = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int tvNetworkSendStatistic = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int tvPrivateRouteIsOn = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int tvProfileCompanyId = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int tvProfileEmail = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int tvProfileGccIp = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int tvProfileLicensePla = 2130837570;
			
			// aapt resource value: 0x7f020043
			public const int textView_Version = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int btConnectMain = 2130837572;
			
			// aapt resource value: 0x7f020045
			public const int et_PasswordReset = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int rbGA_CreateGeoArea_Both = 2130837574;
			
			// aapt resource value: 0x7f02010b
			public const int btResetPassword = 2130837771;
			
			// aapt resource value: 0x7f02010c
			public const int btRemoveCurrentProfile = 2130837772;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f030000
			public const int ActivityLayout_CreateGeoArea = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ActivityLayout_CreateRouteDescription = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int activity_customer_existinguser = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int activity_customer_newuser = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int ActivityLayout_PasswordReset = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int Layout_Registration = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int ActivityLayout_Settings_WorkFlow = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int Layout_StartScreen = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int Layout_WorkFlow = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int SetRouteDescription = 2130903049;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Raw {
			
			// aapt resource value: 0x7f040000
			public const int gps_off = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int gps_off2 = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int gps_on = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int gps_on2 = 2130968579;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f05007f
			public const int action_settings = 2131034239;
			
			// aapt resource value: 0x7f050082
			public const int appgccl_global_off = 2131034242;
			
			// aapt resource value: 0x7f050083
			public const int appgccl_global_on = 2131034243;
			
			// aapt resource value: 0x7f050084
			public const int appgccl_idt_app_powered = 2131034244;
			
			// aapt resource value: 0x7f050085
			public const int appgccl_itd_APP_HEADER = 2131034245;
			
			// aapt resource value: 0x7f050086
			public const int appgccl_settings_UseWorktimeAcquisition = 2131034246;
			
			// aapt resource value: 0x7f050081
			public const int appgccl_SETTINGS_Use_EachXMinutes = 2131034241;
			
			// aapt resource value: 0x7f050087
			public const int appgccl_workflow_WTA = 2131034247;
			
			// aapt resource value: 0x7f050000
			public const int APP_CREATE_GA_Address = 2131034112;
			
			// aapt resource value: 0x7f050002
			public const int APP_CREATE_GA_Description = 2131034114;
			
			// aapt resource value: 0x7f050001
			public const int str_SaveCreateGeoArea_Success = 2131034113;
			
			// aapt resource value: 0x7f050003
			public const int str_Error_GeoAreaAddressEmpty = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int str_Error_GeoareaNameEmpty = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int str_SaveCreateGeoArea_Error = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int APP_CREATE_GA_Name = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int APP_CREATE_GA_Save = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int APP_CREATE_GA_Type = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int APP_CREATE_GA_Type_Business = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int APP_CREATE_GA_Type_Home = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int APP_CREATE_GA_Type_Office = 2131034123;
			
			// aapt resource value: 0x7f05000c
			public const int APP_CREATE_GA_Type_Private = 2131034124;
			
			// aapt resource value: 0x7f05000d
			public const int str_Error_RouteDescriptionIsEmpty = 2131034125;
			
			// aapt resource value: 0x7f05000e
			public const int APP_CREATE_ROUTE_DESCRIPTION_lbl = 2131034126;
			
			// aapt resource value: 0x7f05000f
			public const int APP_CREATE_ROUTE_DESCRIPTION_save = 2131034127;
			
			// aapt resource value: 0x7f050010
			public const int str_CreateRouteDescription_Success = 2131034128;
			
			// aapt resource value: 0x7f050011
			public const int str_CreateRouteDescription_Error = 2131034129;
			
			// aapt resource value: 0x7f050012
			public const int Exist_Customer_Error_Email = 2131034130;
			
			// aapt resource value: 0x7f050013
			public const int Exist_Customer_Error_Wrong_Password = 2131034131;
			
			// aapt resource value: 0x7f050014
			public const int APP_EXISTING_USER_FORGOTTEN_PASSWORD = 2131034132;
			
			// aapt resource value: 0x7f050015
			public const int ED_Start_ForgottenPassword_Request_Is_In_Process = 2131034133;
			
			// aapt resource value: 0x7f050016
			public const int APP_EXISTING_USER_FORGOTTEN_PASSWORD_WAIT = 2131034134;
			
			// aapt resource value: 0x7f050017
			public const int APP_EXISTING_USER_lblExistingUser = 2131034135;
			
			// aapt resource value: 0x7f050018
			public const int APP_EXISTING_USER_lblWelcome = 2131034136;
			
			// aapt resource value: 0x7f050019
			public const int New_Customer_Registration_Started = 2131034137;
			
			// aapt resource value: 0x7f05001a
			public const int Exist_Customer_Registration_Started = 2131034138;
			
			// aapt resource value: 0x7f05001b
			public const int APP_GLOBAL_DO_GPS_NOT_AVAILBALE = 2131034139;
			
			// aapt resource value: 0x7f05001c
			public const int New_Customer_Not_Exist_Online_Connection = 2131034140;
			
			// aapt resource value: 0x7f05001d
			public const int APP_GLOBAL_DO_NO = 2131034141;
			
			// aapt resource value: 0x7f05001e
			public const int OK = 2131034142;
			
			// aapt resource value: 0x7f05001f
			public const int APP_GLOBAL_DO_PLEASE_WAIT = 2131034143;
			
			// aapt resource value: 0x7f050020
			public const int APP_GLOBAL_DO_TRY_AGAIN_LATER = 2131034144;
			
			// aapt resource value: 0x7f050021
			public const int APP_GLOBAL_DO_UWANTEXIT = 2131034145;
			
			// aapt resource value: 0x7f050022
			public const int APP_GLOBAL_DO_WORKINBACKGROUND = 2131034146;
			
			// aapt resource value: 0x7f050023
			public const int APP_GLOBAL_DO_YES = 2131034147;
			
			// aapt resource value: 0x7f050024
			public const int APP_HEADER = 2131034148;
			
			// aapt resource value: 0x7f050025
			public const int APP_HEADER1 = 2131034149;
			
			// aapt resource value: 0x7f050026
			public const int freetrip = 2131034150;
			
			// aapt resource value: 0x7f050027
			public const int freizeit_pr_tr = 2131034151;
			
			// aapt resource value: 0x7f050028
			public const int APP_HEADER_IS_PAUSED = 2131034152;
			
			// aapt resource value: 0x7f050029
			public const int status = 2131034153;
			
			// aapt resource value: 0x7f05002a
			public const int APP_HEADER_VERSION = 2131034154;
			
			// aapt resource value: 0x7f05002b
			public const int APP_MAINSCREEN_ACTIVE_LOG_FAHRTENBUCH = 2131034155;
			
			// aapt resource value: 0x7f05002c
			public const int APP_MAINSCREEN_ACTIVE_LOG_FREE = 2131034156;
			
			// aapt resource value: 0x7f05002d
			public const int APP_MAINSCREEN_CREATE_GEOAREA = 2131034157;
			
			// aapt resource value: 0x7f05002e
			public const int APP_MAINSCREEN_GPS_fixed = 2131034158;
			
			// aapt resource value: 0x7f05002f
			public const int APP_MAINSCREEN_GPS_not_fixed = 2131034159;
			
			// aapt resource value: 0x7f050030
			public const int APP_MAINSCREEN_GPS_searching = 2131034160;
			
			// aapt resource value: 0x7f050037
			public const int gps = 2131034167;
			
			// aapt resource value: 0x7f050038
			public const int APP_MAINSCREEN_lbl_GPS_altitude = 2131034168;
			
			// aapt resource value: 0x7f050039
			public const int APP_MAINSCREEN_lbl_GPS_latitude = 2131034169;
			
			// aapt resource value: 0x7f05003a
			public const int APP_MAINSCREEN_lbl_GPS_longitude = 2131034170;
			
			// aapt resource value: 0x7f05003b
			public const int APP_MAINSCREEN_lbl_GPS_speed = 2131034171;
			
			// aapt resource value: 0x7f05003c
			public const int APP_MAINSCREEN_lbl_NETWORK = 2131034172;
			
			// aapt resource value: 0x7f050031
			public const int nonetwork = 2131034161;
			
			// aapt resource value: 0x7f050032
			public const int APP_MAINSCREEN_PAUSE_LOGGING_OFF = 2131034162;
			
			// aapt resource value: 0x7f050033
			public const int APP_MAINSCREEN_PAUSE_LOGGING_ON = 2131034163;
			
			// aapt resource value: 0x7f050034
			public const int APP_MAINSCREEN_ROUTE_DESCRIPTION = 2131034164;
			
			// aapt resource value: 0x7f050035
			public const int APP_MAINSCREEN_ROUTE_PRIVATE_OFF = 2131034165;
			
			// aapt resource value: 0x7f050036
			public const int APP_MAINSCREEN_ROUTE_PRIVATE_ON = 2131034166;
			
			// aapt resource value: 0x7f05003d
			public const int APP_MAINSCREEN_spinner_hours = 2131034173;
			
			// aapt resource value: 0x7f05003e
			public const int APP_MAINSCREEN_spinner_unlimited_pause = 2131034174;
			
			// aapt resource value: 0x7f050080
			public const int app_name = 2131034240;
			
			// aapt resource value: 0x7f05003f
			public const int New_Customer_Error_CompanyBindingID_Not_Active = 2131034175;
			
			// aapt resource value: 0x7f050040
			public const int New_Customer_Error_LicensePlate = 2131034176;
			
			// aapt resource value: 0x7f050041
			public const int New_Customer_Error_Email = 2131034177;
			
			// aapt resource value: 0x7f050042
			public const int New_Customer_Error_Write_Profile = 2131034178;
			
			// aapt resource value: 0x7f050043
			public const int APP_NEW_USER_Gender_Man = 2131034179;
			
			// aapt resource value: 0x7f050044
			public const int APP_NEW_USER_Gender_Woman = 2131034180;
			
			// aapt resource value: 0x7f05004d
			public const int APP_NEW_USER_lblCar = 2131034189;
			
			// aapt resource value: 0x7f05004e
			public const int APP_NEW_USER_lblCompanyInfo = 2131034190;
			
			// aapt resource value: 0x7f05004f
			public const int APP_NEW_USER_lblCompanyNumber = 2131034191;
			
			// aapt resource value: 0x7f050050
			public const int APP_NEW_USER_lblCreateUser = 2131034192;
			
			// aapt resource value: 0x7f050051
			public const int APP_NEW_USER_lblEmail = 2131034193;
			
			// aapt resource value: 0x7f050052
			public const int APP_NEW_USER_lblLicencePlate = 2131034194;
			
			// aapt resource value: 0x7f050053
			public const int APP_NEW_USER_lblModel = 2131034195;
			
			// aapt resource value: 0x7f050054
			public const int APP_NEW_USER_lblName = 2131034196;
			
			// aapt resource value: 0x7f050055
			public const int APP_NEW_USER_lblOdomter = 2131034197;
			
			// aapt resource value: 0x7f050056
			public const int APP_NEW_USER_lblPassword = 2131034198;
			
			// aapt resource value: 0x7f050057
			public const int APP_NEW_USER_lblPerson = 2131034199;
			
			// aapt resource value: 0x7f050058
			public const int APP_NEW_USER_lblRePassword = 2131034200;
			
			// aapt resource value: 0x7f050059
			public const int APP_NEW_USER_lblSurname = 2131034201;
			
			// aapt resource value: 0x7f05005a
			public const int APP_NEW_USER_lblWelcome = 2131034202;
			
			// aapt resource value: 0x7f050045
			public const int New_Customer_Wrong_Length_CompanyBindingID = 2131034181;
			
			// aapt resource value: 0x7f050046
			public const int New_Customer_Not_Valid_Email = 2131034182;
			
			// aapt resource value: 0x7f050047
			public const int New_Customer_Not_Valid_License_Plate = 2131034183;
			
			// aapt resource value: 0x7f050048
			public const int New_Customer_Is_Empty_Name = 2131034184;
			
			// aapt resource value: 0x7f050049
			public const int New_Customer_Not_Valid_Initial_Odometr = 2131034185;
			
			// aapt resource value: 0x7f05004a
			public const int New_Customer_Not_Valid_Password = 2131034186;
			
			// aapt resource value: 0x7f05004b
			public const int New_Customer_UnEqual_Passwords = 2131034187;
			
			// aapt resource value: 0x7f05004c
			public const int New_Customer_Is_Empty_Surname = 2131034188;
			
			// aapt resource value: 0x7f05005b
			public const int APP_PASS_RESET_btReset = 2131034203;
			
			// aapt resource value: 0x7f05005c
			public const int APP_PASS_RESET_lblWelcome = 2131034204;
			
			// aapt resource value: 0x7f05005d
			public const int APP_Powered = 2131034205;
			
			// aapt resource value: 0x7f05005e
			public const int APP_REGISTRATION_EXISTING_USER = 2131034206;
			
			// aapt resource value: 0x7f05005f
			public const int APP_REGISTRATION_NEW_USER = 2131034207;
			
			// aapt resource value: 0x7f050060
			public const int APP_SERVICE_SEND_ERROR_GET_HOST = 2131034208;
			
			// aapt resource value: 0x7f050061
			public const int wusernamepa = 2131034209;
			
			// aapt resource value: 0x7f050062
			public const int sending_error = 2131034210;
			
			// aapt resource value: 0x7f050063
			public const int nothingtosend = 2131034211;
			
			// aapt resource value: 0x7f050064
			public const int sendingevents = 2131034212;
			
			// aapt resource value: 0x7f050065
			public const int sentevents = 2131034213;
			
			// aapt resource value: 0x7f050066
			public const int APP_SERVICE_SEND_Sent_total_quantity_size = 2131034214;
			
			// aapt resource value: 0x7f050067
			public const int str_SeetingsWorkflow_NoBTfound = 2131034215;
			
			// aapt resource value: 0x7f050075
			public const int APP_SETTINGS_WORKFLOW_btGetLinkToLogBookOnEmail = 2131034229;
			
			// aapt resource value: 0x7f050076
			public const int APP_SETTINGS_WORKFLOW_btHelp = 2131034230;
			
			// aapt resource value: 0x7f050077
			public const int APP_SETTINGS_WORKFLOW_btResetPassword = 2131034231;
			
			// aapt resource value: 0x7f050078
			public const int APP_SETTINGS_WORKFLOW_btResetProfile = 2131034232;
			
			// aapt resource value: 0x7f050079
			public const int APP_SETTINGS_WORKFLOW_btSendEmailToSupport = 2131034233;
			
			// aapt resource value: 0x7f05007a
			public const int APP_SETTINGS_WORKFLOW_btSubsribeLogBook = 2131034234;
			
			// aapt resource value: 0x7f050068
			public const int APP_SETTINGS_WORKFLOW_Email = 2131034216;
			
			// aapt resource value: 0x7f050069
			public const int APP_SETTINGS_WORKFLOW_FreeLogIsEnabled = 2131034217;
			
			// aapt resource value: 0x7f05006a
			public const int APP_SETTINGS_WORKFLOW_Get_FB_LinkOnEmail_IsSent = 2131034218;
			
			// aapt resource value: 0x7f05006b
			public const int APP_SETTINGS_WORKFLOW_Get_FB_LinkOnEmail_Sending = 2131034219;
			
			// aapt resource value: 0x7f05006c
			public const int APP_SETTINGS_WORKFLOW_Movement_Recognition_type = 2131034220;
			
			// aapt resource value: 0x7f05006d
			public const int StrPaymentAccepted = 2131034221;
			
			// aapt resource value: 0x7f05006e
			public const int StrPaymentNotAccepted = 2131034222;
			
			// aapt resource value: 0x7f05006f
			public const int APP_SETTINGS_WORKFLOW_ResetProfile_WARNING = 2131034223;
			
			// aapt resource value: 0x7f050070
			public const int str_ContactForm_Subject = 2131034224;
			
			// aapt resource value: 0x7f05007b
			public const int APP_SETTINGS_WORKFLOW_tvProfile = 2131034235;
			
			// aapt resource value: 0x7f05007c
			public const int APP_SETTINGS_WORKFLOW_tvSupport = 2131034236;
			
			// aapt resource value: 0x7f05007d
			public const int APP_SETTINGS_WORKFLOW_tvUseBluetoothPairing = 2131034237;
			
			// aapt resource value: 0x7f050071
			public const int APP_SETTINGS_WORKFLOW_Use_Accelerometer = 2131034225;
			
			// aapt resource value: 0x7f050072
			public const int APP_SETTINGS_WORKFLOW_Use_Bluetooth = 2131034226;
			
			// aapt resource value: 0x7f050073
			public const int APP_SETTINGS_WORKFLOW_Use_PowerPlug = 2131034227;
			
			// aapt resource value: 0x7f050074
			public const int APP_SETTINGS_WORKFLOW_Use_SmartGpsOffLogic_OneMinute = 2131034228;
			
			// aapt resource value: 0x7f05007e
			public const int APP_STARTSCREEN_LOADING = 2131034238;
			
			// aapt resource value: 0x7f050088
			public const int hello_world = 2131034248;
			
			// aapt resource value: 0x7f050089
			public const int Error_ServerError = 2131034249;
			
			// aapt resource value: 0x7f05008a
			public const int str_EditProfile_ContactError1 = 2131034250;
			
			// aapt resource value: 0x7f05008b
			public const int str_Error_WrongPasswordLength = 2131034251;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			// aapt resource value: 0x7f060000
			public const int AppTheme = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int ButtonText = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int HeaderFont = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int HeaderFontInBlack = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int MainFont = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int MainScreen_VerticalButton = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int SubMainFont = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int SubMainFontValue = 2131099655;
			
			// aapt resource value: 0x7f060008
			public const int TopLinearLayout = 2131099656;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
