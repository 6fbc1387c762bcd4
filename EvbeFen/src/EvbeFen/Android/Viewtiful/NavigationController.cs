using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android.Viewtiful
{
	public class NavigationController : ViewController
	{
		/// <summary>
		/// Gets a copy of the view controller stack.
		/// </summary>
		public ViewController[] ViewControllers
		{
			// Callers get a snapshot array, so changing it does not alter the stack.
			get { return m_ViewControllers.ToArray(); }
		}

		/// <summary>
		/// Gets the view controller at the bottom of the stack.
		/// </summary>
		public ViewController RootViewController
		{
			get { return m_ViewControllers[0]; }
		}

		/// <summary>
		/// Gets the view controller at the top of the stack.
		/// </summary>
		public ViewController TopViewController
		{
			// The constructor adds the root and SetViewControllers rejects an empty array, so the
			// stack is never empty and this index is valid.
			get { var vcs = m_ViewControllers; return vcs[vcs.Count - 1]; }
		}
		
		/// <summary>
		/// Gets flag indicating whether the navigation controller is performing any transition operation.
		/// </summary>
		public override Boolean IsPerformingTransition
		{
			get { return m_CurrentTransition != null; }
		}
		
		// Our collection of view controllers.
		readonly List<ViewController> m_ViewControllers = new List<ViewController>();
		
		// Our currently running transition.
		ViewTransition m_CurrentTransition;
		
		// Flag indicating whether we are in the middle of appearance methods.
		Boolean m_InAppearanceMethods;
		
		// Flag indicating whether we have received a resume event.
		Boolean m_HasResumed;
		
		// Our default transition: pushes and pops play it, and sets that are given none.
		readonly ViewTransition m_DefaultTransition = new SlideFadeViewTransition();
		
		ViewGroup ContainerGroup
		{
			get { return (ViewGroup)View; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NavigationController" /> class.
		/// </summary>
		/// <param name="rootController">View controller at the bottom of the stack.</param>
		public NavigationController (ViewController rootController)
		{
			if (rootController == null) throw new ArgumentNullException (nameof (rootController));
			m_ViewControllers.Add (rootController);
		}
		
		/// <summary>
		/// Initializes this object.
		/// </summary>
		public override void Init ()
		{
			base.Init ();
			// Only the top controller receives the Activity here. Lower controllers get theirs
			// when a pop or set makes them the top.
			TopViewController.Activity = Activity;
			for (var i = 0; i < m_ViewControllers.Count; i++)
			{
				m_ViewControllers[i].Application = Application;
				m_ViewControllers[i].ApplicationContext = ApplicationContext;
				m_ViewControllers[i].NavigationController = this;
				m_ViewControllers[i].InvokeInit ();
			}
		}
		
		/// <summary>
		/// Deinitializes this object.
		/// </summary>
		public override void DeInit ()
		{
			// Controllers are deinitialised top-down, the reverse of the Init order.
			for (var i = m_ViewControllers.Count - 1; i >= 0; i--)
			{
				m_ViewControllers[i].InvokeDeInit ();
				m_ViewControllers[i].Activity = null;
				m_ViewControllers[i].NavigationController = null;
			}
			base.DeInit ();
		}
		
		/// <summary>
		/// Loads the <see cref="View" /> property.
		/// </summary>
		public override void LoadView ()
		{
			// Building the container view needs an Activity as its Context.
			if (Activity == null) throw new InvalidOperationException ();
			View = new ContainerLayout (Activity);
			TopViewController.Activity = Activity;
			TopViewController.DoLoadView ();
			ContainerGroup.AddView (TopViewController.ContainerView);
		}
		
		/// <summary>
		/// Saves the state of the top view controller's view.
		/// </summary>
		public override void SaveViewState ()
		{
			TopViewController.InvokeSaveViewState ();
		}
		
		/// <summary>
		/// Restores the state of the top view controller's view.
		/// </summary>
		public override void RestoreViewState ()
		{
			TopViewController.InvokeRestoreViewState ();
		}
		
		/// <summary>
		/// Called to notify the view controller that its view will appear.
		/// </summary>
		public override void ViewWillAppear (Boolean animated)
		{
			// The flag blocks stack changes from inside the forwarded callback. The finally clears
			// it even if the callee throws.
			m_InAppearanceMethods = true;
			try
			{
				TopViewController.InvokeViewWillAppear (animated);
			}
			finally
			{
				m_InAppearanceMethods = false;
			}
		}
		
		/// <summary>
		/// Called to notify the view controller that its view has appeared.
		/// </summary>
		public override void ViewDidAppear (Boolean animated)
		{
			m_InAppearanceMethods = true;
			try
			{
				TopViewController.InvokeViewDidAppear (animated);
			}
			finally
			{
				m_InAppearanceMethods = false;
			}
		}
		
		/// <summary>
		/// Called to notify the view controller that its view will disappear.
		/// </summary>
		public override void ViewWillDisappear (Boolean animated)
		{
			m_InAppearanceMethods = true;
			try
			{
				TopViewController.InvokeViewWillDisappear (animated);
			}
			finally
			{
				m_InAppearanceMethods = false;
			}
		}
		
		/// <summary>
		/// Called to notify the view controller that its view has disappeared.
		/// </summary>
		public override void ViewDidDisappear (Boolean animated)
		{
			m_InAppearanceMethods = true;
			try
			{
				TopViewController.InvokeViewDidDisappear (animated);
			}
			finally
			{
				m_InAppearanceMethods = false;
			}
		}
		
		/// <summary>
		/// Called to notify the view controller its view has been attached to its activity.
		/// </summary>
		public override void ViewDidAttachToActivity ()
		{
			TopViewController.InvokeViewDidAttachToActivity ();
		}
		
		/// <summary>
		/// Called to notify the view controller its view will be detached from its activity.
		/// </summary>
		public override void ViewWillDetachFromActivity ()
		{
			TopViewController.InvokeViewWillDetachFromActivity ();
		}

		/// <summary>
		/// Called when the compatibility action bar needs to be set up.
		/// </summary>
		internal override void SetupActionBar ()
		{
			if (Activity == null) throw new InvalidOperationException ();
			Activity.SetSupportActionBar (TopViewController.Toolbar);
			if (Activity.SupportActionBar != null)
			{
				// The up button is shown whenever the stack has more than the root.
				var enable = TopViewController != RootViewController;
				Activity.SupportActionBar.SetDisplayHomeAsUpEnabled (enable);
			}
		}
		
		/// <summary>
		/// Called to cancel any pending view transition.
		/// </summary>
		internal override void CancelPendingTransition ()
		{
			base.CancelPendingTransition ();
			// Destroying the activity cancels any transition still running, which presumably clears
			// m_CurrentTransition through the transition's callback.
			var ct = m_CurrentTransition;
			if (ct == null) return;
			ct.Cancel ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnCreate method is called.
		/// </summary>
		public override void CompatActivityOnCreate (Bundle savedInstanceState)
		{
			// While a transition runs, forwarding is skipped because the push, pop or set itself
			// sends each controller its own lifecycle calls.
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnCreate ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnDestroy method is called.
		/// </summary>
		public override void CompatActivityOnDestroy ()
		{
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnDestroy ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnSaveInstanceState method is called.
		/// </summary>
		public override void CompatActivityOnSaveInstanceState (Bundle outState)
		{
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnSaveInstanceState ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnStart method is called.
		/// </summary>
		public override void CompatActivityOnStart ()
		{
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnStart ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnStop method is called.
		/// </summary>
		public override void CompatActivityOnStop ()
		{
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnStop ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnRestart method is called.
		/// </summary>
		public override void CompatActivityOnRestart ()
		{
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnRestart ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnPause method is called.
		/// </summary>
		public override void CompatActivityOnPause ()
		{
			// m_HasResumed follows the activity's pause and resume state, so transitions can
			// decide whether to send pause and resume to controllers.
			m_HasResumed = false;
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnPause ();
		}
		
		/// <summary>
		/// Called when the compatibility activity's OnResume method is called.
		/// </summary>
		public override void CompatActivityOnResume ()
		{
			m_HasResumed = true;
			if (!IsPerformingTransition) TopViewController.InvokeCompatActivityOnResume ();
		}
		
		/// <summary>
		/// Called when the device's back button is pressed.
		/// </summary>
		public override Boolean BackPressed ()
		{
			// The top controller gets the first chance to handle back. If it does not, and the
			// root is on top, back is left to the activity.
			if (TopViewController.BackPressed ()) return true;
			if (m_ViewControllers.Count <= 1) return false;
			PopViewController (true);
			return true;
		}
		
		/// <summary>
		/// Called to create the options menu.
		/// </summary>
		public override Boolean CreateOptionsMenu (IMenu menu)
		{
			return TopViewController.CreateOptionsMenu (menu);
		}
		
		/// <summary>
		/// Called to prepare the options menu prior to showing it.
		/// </summary>
		public override Boolean PrepareOptionsMenu (IMenu menu)
		{
			return TopViewController.PrepareOptionsMenu (menu);
		}
		
		/// <summary>
		/// Called when an options item has been selected.
		/// </summary>
		public override Boolean OptionsItemSelected (IMenuItem item)
		{
			return TopViewController.OptionsItemSelected (item);
		}
		
		/// <summary>
		/// Called when the containing window has gained or lost focus.
		/// </summary>
		public override void WindowFocusChanged (Boolean hasFocus)
		{
			TopViewController.WindowFocusChanged (hasFocus);
		}
		
		/// <summary>
		/// Called when the memory warning notification is received.
		/// </summary>
		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
			// Every controller on the stack is notified, not only the top.
			foreach (var vc in m_ViewControllers)
				vc.InvokeDidReceiveMemoryWarning ();
		}
		
		/// <summary>
		/// Throws if a push, pop or set is attempted from inside a forwarded appearance callback,
		/// where TopViewController would change under the call in progress.
		/// </summary>
		void EnforceNonInAppearanceMethodsLock ()
		{
			if (m_InAppearanceMethods)
				throw new InvalidOperationException ();
		}
		
		void PerformTransition (View fromView, View toView, Boolean isPushOperation, Boolean isAnimated, ViewTransition transition, Action completion)
		{
			// When not animated, the completion runs synchronously, so all the teardown steps
			// finish before the calling push or pop returns. When animated, m_CurrentTransition
			// stays set until the transition calls back. While it is set, the CompatActivity*
			// forwarding is suppressed.
			if (isAnimated == false) { completion (); return; }
			m_CurrentTransition = transition;
			transition.Start (ContainerGroup, fromView, toView, isPushOperation, delegate
			{
				m_CurrentTransition = null;
				completion ();
			});
		}
		
		/// <summary>
		/// Pushes the specified view controller onto the stack.
		/// </summary>
		public void PushViewController (ViewController viewController, Boolean animated)
		{
			PushViewController (viewController, animated, null);
		}
		
		/// <summary>
		/// Pushes the specified view controller onto the stack.
		/// </summary>
		public void PushViewController (ViewController viewController, Boolean animated, Action completion)
		{
			DoPushViewController (viewController, animated, completion);
		}
		
		void DoPushViewController (ViewController viewController, Boolean animated, Action completion)
		{
			if (viewController == null) throw new ArgumentNullException (nameof (viewController));
			EnforceNonInAppearanceMethodsLock ();
			var topViewController = TopViewController;
			topViewController.View.ClearFocus ();
			topViewController.View.CancelPendingInputEvents ();
			// State is saved before teardown so that a later pop back to this controller can
			// restore it through InvokeRestoreViewState.
			topViewController.InvokeSaveViewState ();
			topViewController.InvokeViewWillDisappear (animated);
			topViewController.InvokeViewWillDetachFromActivity ();
			// Pause is forwarded only if a resume has been seen, so a controller never gets a
			// pause without a matching resume. Stop is always sent.
			if (m_HasResumed) { topViewController.InvokeCompatActivityOnPause (); }
			topViewController.InvokeCompatActivityOnStop ();
			viewController.Application = Application;
			viewController.ApplicationContext = ApplicationContext;
			viewController.Activity = Activity;
			viewController.NavigationController = this;
			viewController.InvokeInit ();
			viewController.DoLoadView ();
			// IsMovingToParentViewController is true only between the add and the end of the
			// transition, so it can be read during WillAppear and DidAppear.
			viewController.IsMovingToParentViewController = true;
			// The controller is added to the stack before SetupActionBar runs, so the new top's
			// toolbar is used and the up button is enabled.
			m_ViewControllers.Add (viewController);
			ContainerGroup.AddView (viewController.ContainerView);
			// Insets must be applied again after adding a child, because ContainerLayout only
			// passes insets to the children it holds at dispatch time.
			ContainerGroup.RequestApplyInsets ();
			SetupActionBar ();
			viewController.InvokeCompatActivityOnCreate ();
			viewController.InvokeViewDidAttachToActivity ();
			viewController.InvokeViewWillAppear (animated);
			// Pushes always use the default slide transition. Only SetViewControllers accepts a
			// caller-supplied one.
			var transition = m_DefaultTransition;
			PerformTransition (topViewController.ContainerView, viewController.ContainerView, true, animated, transition, delegate
			{
				ContainerGroup.RemoveView (topViewController.ContainerView);
				viewController.InvokeViewDidAppear (animated);
				viewController.InvokeCompatActivityOnStart ();
				// Resume is sent only while the activity is resumed. Otherwise the controller gets
				// it later through CompatActivityOnResume.
				if (m_HasResumed) { viewController.InvokeCompatActivityOnResume (); }
				viewController.IsMovingToParentViewController = false;
				topViewController.InvokeViewDidDisappear (animated);
				topViewController.InvokeCompatActivityOnSaveInstanceState ();
				topViewController.InvokeCompatActivityOnDestroy ();
				// The covered controller keeps its NavigationController and init state while it is
				// still on the stack. Only its Activity is released.
				topViewController.Activity = null;
				if (completion != null) completion ();
			});
		}
		
		void PopToIndex (Int32 index, Boolean animated, Action completion)
		{
			EnforceNonInAppearanceMethodsLock ();
			var newLast = index + 1;
			// If index is already the top, nothing happens and the completion is never invoked.
			if (newLast == m_ViewControllers.Count) return;
			var newViewController = m_ViewControllers[index];
			var topViewController = TopViewController;
			topViewController.View.ClearFocus ();
			topViewController.View.CancelPendingInputEvents ();
			topViewController.IsMovingFromParentViewController = true;
			topViewController.InvokeViewWillDisappear (animated);
			topViewController.InvokeViewWillDetachFromActivity ();
			if (m_HasResumed) { topViewController.InvokeCompatActivityOnPause (); }
			topViewController.InvokeCompatActivityOnStop ();
			// Worked example: with a count of 5 and an index of 1, newLast is 2, so 3 controllers
			// (indices 2 to 4) are copied out and removed.
			var removeCount = m_ViewControllers.Count - newLast;
			var removedViewControllers = new ViewController[removeCount];
			m_ViewControllers.CopyTo (newLast, removedViewControllers, 0, removeCount);
			// The stack is trimmed before the new top loads its view, so SetupActionBar sees the
			// new top.
			m_ViewControllers.RemoveRange (newLast, m_ViewControllers.Count - newLast);
			newViewController.Activity = Activity;
			newViewController.DoLoadView ();
			newViewController.InvokeRestoreViewState ();
			// The view is inserted at index 0 so it sits beneath the outgoing view while the pop
			// transition plays.
			ContainerGroup.AddView (newViewController.ContainerView, 0);
			// Insets must be applied again after adding a child, because ContainerLayout only
			// passes insets to the children it holds at dispatch time.
			ContainerGroup.RequestApplyInsets ();
			SetupActionBar ();
			newViewController.InvokeCompatActivityOnCreate ();
			newViewController.InvokeViewDidAttachToActivity ();
			newViewController.InvokeViewWillAppear (animated);
			var transition = m_DefaultTransition;
			PerformTransition (topViewController.ContainerView, newViewController.ContainerView, false, animated, transition, delegate
			{
				ContainerGroup.RemoveView (topViewController.ContainerView);
				newViewController.InvokeViewDidAppear (animated);
				newViewController.InvokeCompatActivityOnStart ();
				if (m_HasResumed) { newViewController.InvokeCompatActivityOnResume (); }
				topViewController.InvokeViewDidDisappear (animated);
				topViewController.IsMovingFromParentViewController = false;
				topViewController.InvokeCompatActivityOnSaveInstanceState ();
				topViewController.InvokeCompatActivityOnDestroy ();
				// The popped controllers are deinitialised from top to bottom, the reverse of the
				// order they were pushed, to match DeInit.
				for (var i = removedViewControllers.Length - 1; i >= 0; i--)
				{
					removedViewControllers[i].InvokeDeInit ();
					removedViewControllers[i].Activity = null;
					removedViewControllers[i].NavigationController = null;
				}
				if (completion != null) completion ();
			});
		}
		
		/// <summary>
		/// Called to set the current view controller stack.
		/// </summary>
		public void SetViewControllers (ViewController[] newViewControllers, Boolean animated)
		{
			SetViewControllers (newViewControllers, animated, null, null);
		}
		
		/// <summary>
		/// Called to set the current view controller stack.
		/// </summary>
		public void SetViewControllers (ViewController[] newViewControllers, ViewTransition transition)
		{
			SetViewControllers (newViewControllers, true, transition, null);
		}
		
		/// <summary>
		/// Called to set the current view controller stack.
		/// </summary>
		public void SetViewControllers (ViewController[] newViewControllers, Boolean animated, Action completion)
		{
			SetViewControllers (newViewControllers, animated, null, completion);
		}
		
		void SetViewControllers (ViewController[] newViewControllers, Boolean animated, ViewTransition transition, Action completion)
		{
			if (newViewControllers == null) throw new ArgumentNullException (nameof (newViewControllers));
			if (newViewControllers.Length == 0) throw new ArgumentException (null, nameof (newViewControllers));
			EnforceNonInAppearanceMethodsLock ();
			var vcCurrent = ViewControllers;
			// Reference membership splits the controllers: vcPopped holds current controllers
			// missing from the new array, and vcPushed holds new controllers missing from the
			// current stack. A controller kept in both is neither initialised again nor
			// deinitialised.
			var vcPopped = vcCurrent.Where (vc => newViewControllers.Contains (vc) == false).ToArray ();
			var vcPushed = newViewControllers.Where (vc => vcCurrent.Contains (vc) == false).ToArray ();
			var oldTopViewController = TopViewController;
			var newTopViewController = newViewControllers[newViewControllers.Length - 1];
			// If the top is unchanged, only the controllers below it are swapped. There is no
			// view, lifecycle or action-bar work, and the completion runs immediately.
			if (newTopViewController == oldTopViewController)
			{
				for (var i = 0; i < vcPushed.Length; i++)
				{
					var pushed = vcPushed[i];
					pushed.Application = Application;
					pushed.ApplicationContext = ApplicationContext;
					pushed.NavigationController = this;
					pushed.InvokeInit ();
				}
				m_ViewControllers.Clear ();
				m_ViewControllers.AddRange (newViewControllers);
				for (var i = vcPopped.Length - 1; i >= 0; i--)
				{
					vcPopped[i].InvokeDeInit ();
					vcPopped[i].NavigationController = null;
				}
				if (completion != null) completion ();
				return;
			}
			// The transition direction is decided by whether the new top was already on the stack.
			// A new top plays as a push, and an existing lower one plays as a pop.
			var isPushOperation = vcCurrent.Contains (newTopViewController) == false;
			oldTopViewController.View.ClearFocus ();
			oldTopViewController.View.CancelPendingInputEvents ();
			oldTopViewController.InvokeSaveViewState ();
			oldTopViewController.InvokeViewWillDisappear (animated);
			oldTopViewController.InvokeViewWillDetachFromActivity ();
			if (m_HasResumed) { oldTopViewController.InvokeCompatActivityOnPause (); }
			oldTopViewController.InvokeCompatActivityOnStop ();
			newTopViewController.Activity = Activity;
			// Newly added controllers, including the new top, are initialised before the new top
			// loads its view. Controllers that were already on the stack are not initialised
			// again.
			for (var i = 0; i < vcPushed.Length; i++)
			{
				var pushed = vcPushed[i];
				pushed.Application = Application;
				pushed.ApplicationContext = ApplicationContext;
				pushed.NavigationController = this;
				pushed.InvokeInit ();
			}
			newTopViewController.DoLoadView ();
			if (isPushOperation == false) newTopViewController.InvokeRestoreViewState ();
			newTopViewController.IsMovingToParentViewController = true;
			m_ViewControllers.Clear ();
			m_ViewControllers.AddRange (newViewControllers);
			ContainerGroup.AddView (newTopViewController.ContainerView);
			ContainerGroup.RequestApplyInsets ();
			SetupActionBar ();
			newTopViewController.InvokeCompatActivityOnCreate ();
			newTopViewController.InvokeViewDidAttachToActivity ();
			newTopViewController.InvokeViewWillAppear (animated);
			if (transition == null) transition = m_DefaultTransition;
			PerformTransition (oldTopViewController.ContainerView, newTopViewController.ContainerView, isPushOperation, animated, transition, delegate
			{
				ContainerGroup.RemoveView (oldTopViewController.ContainerView);
				newTopViewController.InvokeViewDidAppear (animated);
				newTopViewController.InvokeCompatActivityOnStart ();
				if (m_HasResumed) { newTopViewController.InvokeCompatActivityOnResume (); }
				newTopViewController.IsMovingToParentViewController = false;
				oldTopViewController.InvokeViewDidDisappear (animated);
				oldTopViewController.InvokeCompatActivityOnSaveInstanceState ();
				oldTopViewController.InvokeCompatActivityOnDestroy ();
				for (var i = vcPopped.Length - 1; i >= 0; i--)
				{
					vcPopped[i].InvokeDeInit ();
					vcPopped[i].Activity = null;
					vcPopped[i].NavigationController = null;
				}
				if (completion != null) completion ();
			});
		}
		
		/// <summary>
		/// Called to pop the current view controller.
		/// </summary>
		public ViewController PopViewController (Boolean animated)
		{
			return PopViewController (animated, null);
		}
		
		/// <summary>
		/// Called to pop the current view controller.
		/// </summary>
		public ViewController PopViewController (Boolean animated, Action completion)
		{
			EnforceNonInAppearanceMethodsLock ();
			// The root controller can never be popped. BackPressed checks the count first, so it
			// returns false instead of reaching this throw.
			if (m_ViewControllers.Count == 1) throw new InvalidOperationException ();
			var result = TopViewController;
			PopToIndex (m_ViewControllers.Count - 2, animated, completion);
			return result;
		}
		
		/// <summary>
		/// Called to pop all view controllers until the root view controller is at the top of the stack.
		/// </summary>
		public void PopToRootViewController (Boolean animated)
		{
			PopToRootViewController (animated, null);
		}
		
		/// <summary>
		/// Called to pop all view controllers until the root view controller is at the top of the stack.
		/// </summary>
		public void PopToRootViewController (Boolean animated, Action completion)
		{
			EnforceNonInAppearanceMethodsLock ();
			PopToIndex (0, animated, completion);
		}
		
		/// <summary>
		/// Called to pop all view controllers until the specifed view controller is at the top of the stack.
		/// </summary>
		public void PopToViewController (ViewController viewController, Boolean animated)
		{
			PopToViewController (viewController, animated, null);
		}
		
		/// <summary>
		/// Called to pop all view controllers until the specifed view controller is at the top of the stack.
		/// </summary>
		public void PopToViewController (ViewController viewController, Boolean animated, Action completion)
		{
			EnforceNonInAppearanceMethodsLock ();
			var index = m_ViewControllers.IndexOf (viewController);
			if (index == -1) throw new ArgumentException (null, nameof (viewController));
			var newLast = index + 1;
			// If the target is already the top, this returns early and the completion is not
			// invoked.
			if (newLast == m_ViewControllers.Count) return;
			PopToIndex (index, animated, completion);
		}
		
		/// <summary>
		/// Called to replace the top view controller with the specified one.
		/// </summary>
		public void ReplaceTopViewController (ViewController viewController, Boolean animated)
		{
			ReplaceTopViewController (viewController, animated, null);
		}
		
		/// <summary>
		/// Called to replace the top view controller with the specified one.
		/// </summary>
		public void ReplaceTopViewController (ViewController viewController, Boolean animated, Action completion)
		{
			// Replacing the top goes through SetViewControllers, so if viewController is already
			// the top nothing visible changes. If it is lower in the stack, the replace is
			// animated as a pop.
			var vcs = m_ViewControllers.ToArray ();
			vcs[vcs.Length - 1] = viewController;
			SetViewControllers (vcs, animated, m_DefaultTransition, completion);
		}
		
		/// <summary>
		/// Called to get the view controller prior to the specified one.
		/// </summary>
		public ViewController GetPreviousViewController (ViewController viewController)
		{
			var index = m_ViewControllers.IndexOf (viewController);
			if (index == -1) throw new ArgumentException (null, nameof (viewController));
			// The root has no previous controller, so asking for one throws.
			if (index == 0) throw new ArgumentException ();
			return m_ViewControllers[index - 1];
		}

		
		class ContainerLayout : FrameLayout
		{
			public ContainerLayout (Context context)
				: base (context)
			{}
			
			public override WindowInsets OnApplyWindowInsets (WindowInsets insets)
			{
				var c = ChildCount;
				for (var i = 0; i < c; i++)
					GetChildAt (i)?.DispatchApplyWindowInsets (insets);
				// Every child receives the same insets, and the container then reports them
				// consumed, so the children see the insets but views after this container do not.
				// During a transition both the outgoing and incoming views are children, so both
				// get them.
				return WindowInsets.Consumed;
			}
		}

	}
}
