/*
 * Starts the Android app and sets up the game. A landscape splash activity shows a layout, waits
 * one second on a background task, then starts GinRummyExtraActivity and finishes itself.
 * GinGame.Init registers services, fonts, formatters, models and the controller. Begin then adds
 * the stage-level background, shadow and 3D table before loading the login scene, and Update
 * drives timers, stage, network and FPS counter each frame. Paused schedules a turn reminder when
 * the app pauses during a game.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using calrario;
using calrario.model;
using velleza;
using Velleza;
using velleza.binding;
using velleza.behaviour;
using velleza.tween;
using velleza.geom;
using velleza.util;
using gin.table;
using gin.dialogs;
using Calrario.Module;
using calrario.net;
using gin.ui;
using Plugin.Facebook;
using System.Threading.Tasks;
using Velleza.Net;
using Com.OneSignal;
using Android.Views;
using Com.OneSignal.Abstractions;
using Java.Lang;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android.Support.V4.App;

namespace gin
{
	[Activity(
		ScreenOrientation = ScreenOrientation.SensorLandscape,
		LaunchMode = LaunchMode.SingleTask, 
		MainLauncher = true,
		NoHistory = true)]
	public class LaunchScreenActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.splash);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// The startup wait runs on a separate task so OnResume returns straight away.
			var startupWork = new System.Threading.Tasks.Task(() => { SimulateStartup(); });
			startupWork.Start();
		}

		/// <summary>
		/// Empty override, so the back button does nothing during the splash.
		/// </summary>
		public override void OnBackPressed() { }

		async void SimulateStartup()
		{
			await System.Threading.Tasks.Task.Delay(1000);
			StartActivity(new Intent(Android.App.Application.Context, typeof(GinRummyExtraActivity)));
			Finish();
		}
	}

	public class GinGame : Game
	{
		public override void Init()
		{
			OneSignal.Current.IdsAvailable((userID, pushToken) =>
			{
				UserPreferences.OneSignalUserId = userID;
			});

			PrivacyModule.CompanyId = Company.Bro3;

			Device.KeepScreenOn = true;

			XmlLoader.setSearchPath(
				"gin",
				"gin.behaviour",
				"gin.table",
				"gin.ui",
				"gin.dialogs",
				"Calrario.Module",
				"velleza.behaviour"
			);

			velleza.binding.CmdScript.register();
			Script.registerStandartFormatters();

			// Custom formatters registered after the standard set, under the names minutes,
			// daysago and hourmin.
			Script.registerFormatter("minutes", (v) => Format.ToMins(v.ToInt()));
			Script.registerFormatter("daysago", (v) => Format.DaysAgo(v.ToString()));
			Script.registerFormatter("hourmin", (v) => Format.HourMin(v.ToString()));

			TruetypeFont.registerTTF("font/NotoSans-Regular.ttf", "regular");
			TruetypeFont.registerTTF("font/NotoSans-Black.ttf", "bold");
			TruetypeFont.registerTTF("font/Atrament-Bold.ttf", "primary");

			BitmapFont.register("goldfont", null);
			

			Font.setAlias("default", "regular");

			Locale.Init("en", "en", null);

			// Installs GinController together with the gin table model and a social model; the
			// overrides in GinController are reached through this setup.
			CalrarioController.Setup(new GinController(), new gin.model.GinTableModel(), new SocialModel());
			calrario.Analytics.Setup(new GinAnalytics());

			calrario.Notification.Setup(new GinNotification());

			// Stage design size; Begin divides the real screen size by the stage's scaleFactor to
			// size the background in these units.
			Stage2D.Setup(new Point2D(1440, 960));

			Ease.Register("Magic", Ease.Get("Cubic:0.34f, 0.53f, 0.25f, 0.75f"));

			// JSON data for ProfileModel is mapped to GinProfileModel.
			JsonModel.MapType(typeof(ProfileModel), typeof(gin.model.GinProfileModel));

			FPSCounter.Init(
				"LoginScene",
				"LobbyScene",
				"TableScene"
			);
			
			PromotionManager.Setup("pagePost");

			NotificationReceiver.Paused += Paused;
			
			Api.DefaultApiUrl = "//gin.example/ginrummyextra";
		}

		public static void Paused()
		{
			// Acts only while a game is in progress.
			if (GlobalModel.tableModel != null &&
			    GlobalModel.tableModel.isPlaying())
			{
				//local notif
				if (UserPreferences.LocalNotification)
				{
					
					// Factor 1 on the player's own turn, otherwise TimerRemaining / 2000 with
					// integer division: 30000 gives 15, while 1500 gives 0.
					int delayFactor = GlobalModel.tableModel.isMyTurn ? 1 : GlobalModel.tableModel.TimerRemaining / 2000;
					NotificationReceiver.Schedule(
						Locale.get("yourTurnNotifTitle"),
						Locale.get("yourTurnNotifMessage"),
						delayFactor);
				}
								
				TableScene tableScene = Scene2D.currentScene as TableScene;
				if (tableScene != null)
				{
					// Ends any card drag in progress before the app goes to the background.
					tableScene.CardLayer?.StopDragging();
				}
			}
		}
		
		public override void Begin()
		{
			//Add Background
			Stage2D.I.AddChild(new Image()
			{
				Name = "Background",
				Src = "bg0",
				Snap = UISprite.SnapEnum.Center,
				Depth = -1010,
				Visible = false,
				Width = Device.screenWidth / Stage2D.I.scaleFactor,
				Height = Device.screenHeight / Stage2D.I.scaleFactor
			});

			// Both images start hidden at depth -1010. Table3D.To fades them by the names
			// "Background" and "TableShadow", so they must exist under those names before the
			// table changes state.
			Stage2D.I.AddChild(new Image()
			{
				Name = "TableShadow",
				Src = "shadow-table",
				Snap = UISprite.SnapEnum.BottomCenter,
				Depth = -1010,
				Visible = false,
				Scale = 8,
				Margin = "0 -6"
			});

			//add to stage
			Stage2D.I.AddChild(new Table3D()
			{
				Name = "Table3D"
			});

			// The Table3D added above is the first one constructed, so it becomes
			// Table3D.Singleton, which scenes such as LobbyScene use.
			Scene2D.GotoByLayout("layout/login.scene.xml");
		}

		public override void Update()
		{
			// Order per frame: timers, then stage update, then one network step, then the FPS
			// counter.
			Timer.ProcessTimers();
			Stage2D.I?.OnUpdate();
			GameNetwork.I?.step();
			FPSCounter.Update();
		}

		public override void Render()
		{
			Stage2D.I.Render();
		}

		public override void Resize()
		{
			base.Resize();

			Stage2D.I?.OnResize();
		}

		/// <summary>
		/// Whatever ButtonBehaviour.HandleBackPressed returns is passed back as the result for the
		/// back press.
		/// </summary>
		public override bool BackPressed()
		{
			return ButtonBehaviour.HandleBackPressed();
		}
	}
}
