/*
 * Hosts a ViewController inside an AppCompat activity and maps the Android lifecycle onto the
 * controller's own callbacks. A static table keyed by ActivityId records whether the controller is
 * initialized. A re-created activity therefore skips Init and the appear events and restores saved
 * view state instead. OnDestroy runs the teardown in roughly reverse order, and it runs DeInit and
 * the disappear events only when the activity is finishing. While the controller reports a running
 * transition, input events, back, up and menu selections are swallowed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace EvbeFen.Android.Viewtiful
{	
	public abstract class ViewControllerActivity: AppCompatActivity
	{
		public abstract ViewController ViewController { get; }
		/// <summary>
		/// Key into the shared load table; by default every instance of the same activity type
		/// shares one entry.
		/// </summary>
		public virtual string ActivityId
		{
			get { return GetType().Name; }
		}
			
		protected override void OnCreate(Bundle savedInstanceState)
		{
			bool isFirstLoad;
			base.OnCreate(savedInstanceState);
			
			// Once AbortActivityLaunch has been called, creation stops after base.OnCreate, and
			// OnDestroy skips all controller teardown.
			if (_abortActivityLaunch) {
				return;
			}
			
			bool wasLoaded;
			// An unseen id leaves wasLoaded false, so the first creation counts as a first load. A
			// re-creation after a non-finishing destroy finds true.
			_loaded.TryGetValue (ActivityId, out wasLoaded);
			isFirstLoad = !wasLoaded;
			_loaded [ActivityId] = true;

			// The controller gets its references before any of its callbacks run, since they may
			// use Activity or the contexts.
			ViewController.Application = Application;
			ViewController.ApplicationContext = ApplicationContext;
			ViewController.Activity = this;
			
			if (isFirstLoad) {
				ViewController.InvokeInit();
			}			
			
			// The view must be loaded before ContainerView is set as content, and the action bar
			// set up before the forwarded OnCreate and the attach notice.
			ViewController.DoLoadView ();
			
			SetContentView (ViewController.ContainerView);
			ViewController.SetupActionBar ();
			ViewController.InvokeCompatActivityOnCreate ();
			ViewController.InvokeViewDidAttachToActivity ();
			
			// IsMovingToParentViewController is true only during the first appear events, so the
			// controller can tell first presentation from a later one.
			if (isFirstLoad)
			{
				ViewController.IsMovingToParentViewController = true;
				ViewController.InvokeViewWillAppear (false);
				ViewController.InvokeViewDidAppear (false);
				ViewController.IsMovingToParentViewController = false;
				return;
			}
			
			ViewController.InvokeRestoreViewState ();
		}
			
		protected override void OnDestroy()
		{
			if (!_abortActivityLaunch)
			{
				if (IsFinishing)
				{
					// Clearing the entry on finish makes the next launch of this ActivityId a
					// first load again, with Init.
					_loaded[ActivityId] = false;
				}
				
				ViewController.CancelPendingTransition ();
				
				// When finishing, the controller gets the disappear events. Otherwise its view
				// state is saved for InvokeRestoreViewState in the next OnCreate.
				if (IsFinishing)
				{
					ViewController.IsMovingFromParentViewController = true;
					ViewController.InvokeViewWillDisappear(false);
					ViewController.InvokeViewDidDisappear(false);
					ViewController.IsMovingFromParentViewController = false;
				}
				else
				{
					ViewController.InvokeSaveViewState ();
				}
				
				ViewController.InvokeCompatActivityOnSaveInstanceState();
				ViewController.InvokeCompatActivityOnDestroy();
				ViewController.InvokeViewWillDetachFromActivity();
				
				// Replacing the content and clearing the action bar detach the controller's
				// ContainerView from this window, so a re-created activity can set it as content
				// again.
				SetContentView(new View(this));
				SetSupportActionBar(null);
				
				if (IsFinishing)
				{
					ViewController.InvokeDeInit();
				}

				ViewController.Activity = null;				
			}
			
			base.OnDestroy();
		}
		
		protected override void OnStop()
		{
			base.OnStop();
			ViewController.InvokeCompatActivityOnStop();
		}
		
		protected override void OnStart()
		{
			base.OnStart();
			ViewController.InvokeCompatActivityOnStart();
		}
		
		protected override void OnRestart()
		{
			base.OnRestart();
			ViewController.InvokeCompatActivityOnRestart();
		}

		protected override void OnPause()
		{
			base.OnPause();
			ViewController.InvokeCompatActivityOnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			ViewController.InvokeCompatActivityOnResume();
		}

		/// <summary>
		/// Only forwards to the controller; base is not called, so nothing is written into outState
		/// here.
		/// </summary>
		protected override void OnSaveInstanceState(Bundle outState)
		{
			ViewController.InvokeCompatActivityOnSaveInstanceState();
		}

		/// <summary>
		/// Left empty; view state comes back through InvokeRestoreViewState in OnCreate.
		/// </summary>
		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			ViewController.InvokeDidReceiveMemoryWarning();
		}

		public override void OnBackPressed()
		{
			Trace.TraceInformation("OnBackPressed");

			// Back is ignored mid-transition. Otherwise the controller may consume it, and only
			// unhandled presses reach the default behavior.
			if(ViewController.IsPerformingTransition)
			{
				return;
			}
			
			var handled = ViewController.BackPressed();
			if (handled)
			{
				return;
			}

			base.OnBackPressed();
		}
		
		public override bool OnSupportNavigateUp()
		{
			Trace.TraceInformation("onSupportNavigateUp");

			// Up is not handled during a transition. Otherwise an unhandled up finishes the
			// activity, and the event is reported handled either way.
			if (ViewController.IsPerformingTransition)
			{
				return false;
			}

			var handled = ViewController.BackPressed();
			if (!handled)
			{
				Finish();
			}

			return true;
		}
		
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			return ViewController.CreateOptionsMenu(menu);
		}
		
		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			return ViewController.PrepareOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Reporting the item as handled during a transition drops the selection without
			// passing it on.
			if (ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return ViewController.OptionsItemSelected(item);
		}
		
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
		{
			ViewController.DeliverPermissionResult (requestCode, permissions, grantResults);
		}
		
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			ViewController.DeliverActivityResult (requestCode, resultCode, data);
		}
		
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			ViewController.WindowFocusChanged(hasFocus);
		}	
		
		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			// Returning true consumes the event before it reaches any view, so touches cannot hit
			// views that are mid-animation. The dispatch overrides below do the same for other
			// input.
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchTouchEvent (ev);
		}

		public override bool DispatchGenericMotionEvent(MotionEvent ev)
		{
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchGenericMotionEvent (ev);
		}
		
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchKeyEvent (e);
		}

		public override bool DispatchKeyShortcutEvent(KeyEvent e)
		{
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchKeyShortcutEvent (e);
		}

		public override bool DispatchTrackballEvent(MotionEvent ev)
		{
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchTrackballEvent (ev);
		}

		public override bool DispatchPopulateAccessibilityEvent(global::Android.Views.Accessibility.AccessibilityEvent e)
		{
			if(ViewController.IsPerformingTransition)
			{
				return true;
			}
			
			return base.DispatchPopulateAccessibilityEvent (e);
		}
			
		protected void AbortActivityLaunch()
		{
			_abortActivityLaunch = true;
		}
			
		/// <summary>
		/// Static, so it is shared by all instances and outlives a single activity. It maps each
		/// ActivityId to whether its controller has been initialized.
		/// </summary>
		static Dictionary<string, bool> _loaded = new Dictionary<string, bool>();
		bool _abortActivityLaunch;
	}
}
