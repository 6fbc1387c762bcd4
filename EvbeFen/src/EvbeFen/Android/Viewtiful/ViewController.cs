/*
 * Base class for screen controllers hosted in an AppCompat activity. A subclass names a layout, an
 * optional toolbar and an options menu by resource id. DoLoadView then inflates the layout, wraps
 * it in a FrameLayout colored from the theme, copies the stored titles to the toolbar, fills
 * [Bind] properties by reflection and calls ViewDidLoad. The internal Invoke methods wrap each
 * overridable lifecycle hook so that an exception is logged with the controller's type name before
 * it propagates, or in two cases is swallowed. Permission and activity results return through
 * static request-code tables shared by all controllers, and a result reaches the controller that
 * made the request only while that controller is alive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using EvbeFen.Android.Viewtiful.Properties;
using Object = Java.Lang.Object;
using Activity = Android.App.Activity;

namespace EvbeFen.Android.Viewtiful
{
    public abstract class ViewController
    {
        static ViewController()
        {
            // Both tables are static, so a request code is global across all controllers. If a
            // code is reused before its result arrives, the new owner overwrites the earlier one,
            // and the earlier owner never gets that result.
            s_permissionRequests = new Dictionary<int, ViewController>();
            s_activityRequests = new Dictionary<int, ViewController>();
        }
            public ViewController() { }
            /// <summary>
            /// Bundle keys that SaveViewState writes and RestoreViewState reads. The two methods
            /// must use the same keys.
            /// </summary>
            private const string ViewstateKeyFocusedViewId = "viewtiful:focusedViewId"; private const string ViewstateKeyViews = "viewtiful:views";
            /// <summary>
            /// Shared by every controller and holds the last code handed out. AllocateRequestCode
            /// pre-increments it, so the first call returns 1, the next 2, and so on.
            /// </summary>
            private static int s_requestCode = 0;
    private static Dictionary<int, ViewController> s_permissionRequests;
    private static Dictionary<int, ViewController> s_activityRequests;
            /// <summary>
            /// Set only by SaveViewState and read by RestoreViewState. It stays null until the
            /// first save, and until then a restore does nothing.
            /// </summary>
            private Bundle m_viewState;
            /// <summary>
            /// InvokeCompatActivityOnSaveInstanceState fills this with a fresh Bundle, and
            /// InvokeCompatActivityOnCreate passes it on. If no save came first,
            /// CompatActivityOnCreate receives null.
            /// </summary>
            private Bundle m_onCreateBundle;
            public bool IsViewLoaded { get { return m_view != null; } }
            /// <summary>
            /// Assigning a view builds its container at once, which needs an attached Activity and
            /// its theme. The getter throws instead of returning null before a view exists, so test
            /// IsViewLoaded first when unsure.
            /// </summary>
            public View View { get { if ((!IsViewLoaded )) { throw new InvalidOperationException(Resources.ViewNotLoaded); } return m_view; } protected set { if (value == null) { throw new ArgumentNullException(Resources.ViewCannotBeNull); } m_view = value; m_containerView = WrapInContainer(m_view); } }
            /// <summary>
            /// The FrameLayout built around View by its setter. It is replaced each time View is
            /// assigned.
            /// </summary>
            private View m_view; internal View ContainerView { get { if ((!IsViewLoaded)) { throw new InvalidOperationException(Resources.ViewNotLoaded); } return m_containerView; } }
            private View m_containerView;
            /// <summary>
            /// A value of -1 means "none" for each of these ids. The base LoadView throws when
            /// LayoutId is -1, so a subclass must override LayoutId or LoadView. With ToolbarId at
            /// -1, Toolbar stays null; with OptionsMenuId at -1, CreateOptionsMenu adds nothing.
            /// </summary>
            public Toolbar Toolbar { get; protected set; } protected virtual int LayoutId { get { return -1; } } protected virtual int ToolbarId { get { return -1; } } protected virtual int OptionsMenuId { get { return -1; } }
            public Application Application { get; internal set; }
            public Context ApplicationContext { get; internal set; }
            /// <summary>
            /// Throws when no activity is attached. Code that may run while detached should check
            /// IsAttachedToActivity first.
            /// </summary>
            public AppCompatActivity Activity { get { AppCompatActivity activity = m_activity; if ((activity == null)) { throw new InvalidOperationException(Resources.ViewNotAttachedToActivity); } return activity; } internal set { m_activity = value; } } private AppCompatActivity m_activity;
            /// <summary>
            /// Unlike Activity, Window and Theme return null instead of throwing when no activity
            /// is attached.
            /// </summary>
            public bool IsAttachedToActivity { get { return m_activity != null; } } public Window Window { get { Activity activity = m_activity; if ((activity == null)) { return null; } return activity.Window; } } public global::Android.Content.Res.Resources.Theme Theme { get { AppCompatActivity activity = m_activity; if ((activity == null)) { return null; } return activity.Theme; } }
            /// <summary>
            /// A title set before the view loads is only stored. DoLoadView copies it onto the
            /// toolbar once LoadView has found one.
            /// </summary>
            public NavigationController NavigationController { get; internal set; } private string m_title = ""; public string Title { get { return m_title; } set { m_title = value; if (Toolbar != null) { Toolbar.Title = value; } } }
            private Java.Lang.ICharSequence m_subtitleFormatted; public Java.Lang.ICharSequence SubtitleFormatted { get { return m_subtitleFormatted; } set { m_subtitleFormatted = value; if (Toolbar != null) { Toolbar.SubtitleFormatted = m_subtitleFormatted; } } }
            /// <summary>
            /// The text is stored as a Java string wrapper, so Subtitle and SubtitleFormatted share
            /// one field. Setting null clears both, and reading Subtitle returns plain text with
            /// any spans dropped.
            /// </summary>
            public string Subtitle { get { Java.Lang.ICharSequence subtitle = m_subtitleFormatted; if ((subtitle == null)) { return null; } return subtitle.ToString(); } set { m_subtitleFormatted = value == null ? null : new Java.Lang.String(value); if (Toolbar != null) { Toolbar.SubtitleFormatted = m_subtitleFormatted; } } }
            public virtual bool IsPerformingTransition { get { return false; } }
            public bool IsMovingToParentViewController { get; internal set; }
            public bool IsMovingFromParentViewController { get; internal set; }
            /// <summary>
            /// Init sets this to true and DeInit sets it to false. DeliverPermissionResult and
            /// DeliverActivityResult check it so that a torn-down controller gets no callback.
            /// </summary>
            public bool IsAlive { get; private set; }
            /// <summary>
            /// The order matters. The title copy and the bindings need the view and toolbar that
            /// LoadView sets, and ViewDidLoad runs last so overrides can use bound properties. A
            /// LoadView override that never assigns View makes this method throw.
            /// </summary>
            public void DoLoadView() { LoadView(); if ((!IsViewLoaded)) { throw new Exception(Resources.ViewFailedToLoad); } ApplyToolbarTitles(); BindViews(); InvokeViewDidLoad(); }
            /// <summary>
            /// BindViews fills every [Bind] property, including non-public ones of base classes. An id not found in
            /// the view sets the property to null. A found view of the wrong type throws with the
            /// names filled into the message.
            /// </summary>
            public virtual void LoadView() { if (Activity == null) { throw new InvalidOperationException(Resources.ViewNotAttachedToActivity); } if (LayoutId == -1) { throw new InvalidOperationException(Resources.CouldNotLoadViewHasNoLayoutIdDefined); } LayoutInflater inflater = LayoutInflater.From(Activity); if (inflater == null) { throw new Exception(Resources.ViewControllerCouldNotCreateLayoutInflator); } View view = inflater.Inflate(LayoutId, null); if (view == null) { throw new Exception(Resources.ViewControllerCouldNotLoadLayout); } View = view; if (ToolbarId != -1) { var toolbar = view.FindViewById<Toolbar>(ToolbarId); if (toolbar == null) { throw new Exception(Resources.ViewControllerCouldNotFindToolbar); } Toolbar = toolbar; } else { Toolbar = null; } } private void ApplyToolbarTitles() { if (Toolbar == null) { return; } Toolbar.Title = Title; Toolbar.SubtitleFormatted = SubtitleFormatted; } internal virtual void SetupActionBar() { if (Activity == null) { throw new InvalidOperationException(Resources.ViewNotAttachedToActivity); } Activity.SetSupportActionBar(Toolbar); } private void BindViews() { const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance; var properties = new System.Collections.Generic.List<System.Reflection.PropertyInfo>(); for (Type type = GetType(); type != null; type = type.BaseType) { properties.AddRange(type.GetProperties(flags | BindingFlags.DeclaredOnly)); } for (int index = 0; index < properties.Count; index++) { System.Reflection.PropertyInfo property = properties[index]; BindAttribute attribute = property.GetCustomAttribute<BindAttribute>(); if (attribute == null) { continue; } View view = View.FindViewById(attribute.ResourceId); if (view != null) { Type propertyType = property.PropertyType; Type viewType = view.GetType(); if (!propertyType.IsInstanceOfType(view)) { throw new Exception(Resources.ViewControllerCannotBindPropertyOfTypeXToViewYOfTypeZ.Replace("{PropertyName}", property.Name).Replace("{PropertyType}", propertyType.Name).Replace("{ViewType}", viewType.Name)); } } property.SetValue(this, view); } } private static Color GetThemeColor(global::Android.Content.Res.Resources.Theme theme, int attribute, Color defaultValue) { if (theme == null) { throw new ArgumentNullException(nameof(theme)); } var typedValue = new TypedValue(); if (!theme.ResolveAttribute(attribute, typedValue, true)) { return defaultValue; } if (typedValue.Type >= DataType.FirstColorInt && typedValue.Type <= DataType.LastColorInt) { return new Color(typedValue.Data); } if (Build.VERSION.SdkInt >= BuildVersionCodes.M) { return theme.Resources.GetColor(typedValue.ResourceId, theme); } return theme.Resources.GetColor(typedValue.ResourceId); } public virtual void Init() { IsAlive = true; } public virtual void DeInit() { IsAlive = false; } public virtual void ViewDidLoad() { } public virtual void ViewWillAppear(bool animated) { } public virtual void ViewDidAppear(bool animated) { } public virtual void ViewWillDisappear(bool animated) { } public virtual void ViewDidDisappear(bool animated) { } 
    /// <summary>
    /// Needs a loaded view, since the View getter throws otherwise. SaveHierarchyState captures
    /// only views that have an id, and for the same reason a focused view with Id -1 is not
    /// recorded.
    /// </summary>
    public virtual void SaveViewState()
    {
        Bundle stateBundle = new Bundle();
        SparseArray<IParcelable> viewState = new SparseArray<IParcelable>();
        View focusedView = View.FindFocus();
        View.SaveHierarchyState(viewState);
        stateBundle.PutSparseParcelableArray(ViewstateKeyViews, viewState);
        if (focusedView != null && focusedView.Id != -1)
        {
            stateBundle.PutInt(ViewstateKeyFocusedViewId, focusedView.Id);
        }
        // Replaces any earlier snapshot, so only the latest save is kept.
        m_viewState = stateBundle;
    }

    /// <summary>
    /// Restores into the current View by matching view ids. The hierarchy should therefore carry
    /// the same ids it had when saved.
    /// </summary>
    public virtual void RestoreViewState()
    {
        if (m_viewState == null)
        {
            return;
        }
        SparseArray<IParcelable> viewState = m_viewState.GetSparseParcelableArray(ViewstateKeyViews) as SparseArray<IParcelable>;
        if (viewState != null)
        {
            View.RestoreHierarchyState(viewState);
        }
        // The default of -1 applies when no focused id was stored, and it matches the Id -1 case
        // that SaveViewState skips.
        int focusedViewId = m_viewState.GetInt(ViewstateKeyFocusedViewId, -1);
        if (focusedViewId != -1)
        {
            View focusedView = View.FindViewById(focusedViewId);
            // A saved id that is no longer in the layout is skipped silently.
            if (focusedView != null)
            {
                focusedView.RequestFocus();
            }
        }
    }
        public virtual void ViewDidAttachToActivity() { }
        public virtual void ViewWillDetachFromActivity() { }
        public virtual void CompatActivityOnCreate(Bundle savedInstanceState) { }
        public virtual void CompatActivityOnDestroy() { }
        public virtual void CompatActivityOnSaveInstanceState(Bundle outState) { }
        public virtual void CompatActivityOnStart() { }
        public virtual void CompatActivityOnStop() { }
        public virtual void CompatActivityOnRestart() { }
        public virtual void CompatActivityOnPause() { }
        public virtual void CompatActivityOnResume() { }
        internal virtual void CancelPendingTransition() { }
        public virtual void WindowFocusChanged(bool hasFocus) { }
        public virtual void DidReceiveMemoryWarning() { }
        public virtual bool BackPressed() { return false; }
        /// <summary>
        /// Returns false without inflating anything when no menu id is set or no activity is
        /// attached. Otherwise it inflates the OptionsMenuId menu into the given menu and returns
        /// true.
        /// </summary>
        public virtual bool CreateOptionsMenu(IMenu menu) { int optionsMenuId = OptionsMenuId; if (optionsMenuId == -1) { return false; } if ((!IsAttachedToActivity)) { return false; } Activity.MenuInflater.Inflate(OptionsMenuId, menu); return true; }
        public virtual bool PrepareOptionsMenu(IMenu menu) { return true; }
        public virtual bool OptionsItemSelected(IMenuItem item) { return false; }
        /// <summary>
        /// Does nothing when detached, whereas the Activity-based helpers below throw through the
        /// Activity getter.
        /// </summary>
        public void InvalidateOptionsMenu() { if (IsAttachedToActivity) { Activity.InvalidateOptionsMenu(); } }
        /// <summary>
        /// With int arithmetic this yields 1, 2, 3 and so on in turn across every controller.
        /// </summary>
        protected static int AllocateRequestCode() { s_requestCode++; return s_requestCode; }
        public Permission CheckSelfPermission(string permission) { return Activity.CheckSelfPermission(permission); }
        protected bool ShouldShowRequestPermissionRationale(string permission) { return Activity.ShouldShowRequestPermissionRationale(permission); }
        /// <summary>
        /// The owner is recorded before the request is made, so DeliverPermissionResult can find it
        /// when the result comes back.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { if (Activity == null) { throw new InvalidOperationException(Resources.ViewNotAttachedToActivity); } s_permissionRequests[requestCode] = this; Activity.RequestPermissions(permissions, requestCode); }
        protected virtual void PermissionsResultReceived(int requestCode, string[] permissions, Permission[] grantResults) { }
        /// <summary>
        /// Unknown codes are ignored, and the entry is removed before dispatch, so each code is
        /// delivered at most once. For example, if a result for code 3 arrives twice, only the
        /// first reaches PermissionsResultReceived. A controller that is no longer alive produces
        /// only a trace warning.
        /// </summary>
        internal static void DeliverPermissionResult(int requestCode, string[] permissions, Permission[] grantResults) { ViewController viewController; if (!s_permissionRequests.TryGetValue(requestCode, out viewController)) { return; } s_permissionRequests.Remove(requestCode); if (viewController.IsAlive) { viewController.PermissionsResultReceived(requestCode, permissions, grantResults); } else { Trace.TraceWarning(Resources.RequestCodeResultReturnedForInactiveViewController); } }
        public void StartActivity(Intent intent) { Activity.StartActivity(intent); }
        /// <summary>
        /// The owner is registered before the activity starts so the result can find it. If the
        /// start throws, the entry is removed again so no stale owner stays under that code.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) { s_activityRequests[requestCode] = this; try { Activity.StartActivityForResult(intent, requestCode); } catch { s_activityRequests.Remove(requestCode); throw; } }
        protected virtual void ActivityResultReceived(int requestCode, Result resultCode, Intent data) { }
        /// <summary>
        /// Follows the same rules as permission delivery: unknown codes are ignored, the entry is
        /// removed first so there is at most one delivery, and a controller that is no longer alive
        /// gets a warning trace instead of the callback.
        /// </summary>
        internal static void DeliverActivityResult(int requestCode, Result resultCode, Intent data) { ViewController viewController; if (!s_activityRequests.TryGetValue(requestCode, out viewController)) { return; } s_activityRequests.Remove(requestCode); if (viewController.IsAlive) { viewController.ActivityResultReceived(requestCode, resultCode, data); } else { Trace.TraceWarning(Resources.ActivityResultReturnedForInactiveViewController); } }
        public ComponentName StartService(Intent service) { return Activity.StartService(service); }
        public bool StopService(Intent service) { return Activity.StopService(service); }
        /// <summary>
        /// Each Invoke wrapper logs through LogException and then rethrows.
        /// InvokeViewDidAttachToActivity and InvokeCompatActivityOnCreate instead log and swallow
        /// the exception, so a failure there does not reach their caller.
        /// </summary>
        internal void InvokeInit() { try { Init(); } catch (Exception exception) { LogException("Init", exception); throw; } }
        internal void InvokeDeInit() { try { DeInit(); } catch (Exception exception) { LogException("DeInit", exception); throw; } }
        internal void InvokeViewDidLoad() { try { ViewDidLoad(); } catch (Exception exception) { LogException("ViewDidLoad", exception); throw; } }
        internal void InvokeSaveViewState() { try { SaveViewState(); } catch (Exception exception) { LogException("SaveViewState", exception); throw; } }
        internal void InvokeRestoreViewState() { try { RestoreViewState(); } catch (Exception exception) { LogException("RestoreViewState", exception); throw; } }
        internal void InvokeViewWillAppear(bool animated) { try { ViewWillAppear(animated); } catch (Exception exception) { LogException("ViewWillAppear", exception); throw; } }
        internal void InvokeViewDidAppear(bool animated) { try { ViewDidAppear(animated); } catch (Exception exception) { LogException("ViewDidAppear", exception); throw; } }
        internal void InvokeViewWillDisappear(bool animated) { try { ViewWillDisappear(animated); } catch (Exception exception) { LogException("ViewWillDisappear", exception); throw; } }
        internal void InvokeViewDidDisappear(bool animated) { try { ViewDidDisappear(animated); } catch (Exception exception) { LogException("ViewDidDisappear", exception); throw; } }
        internal void InvokeViewDidAttachToActivity() { try { ViewDidAttachToActivity(); } catch (Exception exception) { LogException("ViewDidAttachToActivity", exception); } }
        internal void InvokeViewWillDetachFromActivity() { try { ViewWillDetachFromActivity(); } catch (Exception exception) { LogException("ViewWillDetachFromActivity", exception); throw; } }
        internal void InvokeDidReceiveMemoryWarning() { try { DidReceiveMemoryWarning(); } catch (Exception exception) { LogException("DidReceiveMemoryWarning", exception); throw; } }
        /// <summary>
        /// Passes the bundle stored by InvokeCompatActivityOnSaveInstanceState, or null if none has
        /// been stored.
        /// </summary>
        internal void InvokeCompatActivityOnCreate() { try { CompatActivityOnCreate(m_onCreateBundle); } catch (Exception exception) { LogException("CompatActivityOnCreate", exception); } }
        internal void InvokeCompatActivityOnDestroy() { try { CompatActivityOnDestroy(); } catch (Exception exception) { LogException("CompatActivityOnDestroy", exception); throw; } }
        /// <summary>
        /// A new Bundle is made on each save, so overrides always write into an empty bundle. The
        /// previous saved state is discarded even if the override throws.
        /// </summary>
        internal void InvokeCompatActivityOnSaveInstanceState() { try { m_onCreateBundle = new Bundle(); CompatActivityOnSaveInstanceState(m_onCreateBundle); } catch (Exception exception) { LogException("CompatActivityOnSaveInstanceState", exception); throw; } }
        internal void InvokeCompatActivityOnStart() { try { CompatActivityOnStart(); } catch (Exception exception) { LogException("CompatActivityOnStart", exception); throw; } }
        internal void InvokeCompatActivityOnStop() { try { CompatActivityOnStop(); } catch (Exception exception) { LogException("CompatActivityOnStop", exception); throw; } }
        internal void InvokeCompatActivityOnRestart() { try { CompatActivityOnRestart(); } catch (Exception exception) { LogException("CompatActivityOnRestart", exception); throw; } }
        internal void InvokeCompatActivityOnPause() { try { CompatActivityOnPause(); } catch (Exception exception) { LogException("CompatActivityOnPause", exception); throw; } }
        internal void InvokeCompatActivityOnResume() { try { CompatActivityOnResume(); } catch (Exception exception) { LogException("CompatActivityOnResume", exception); throw; } }
        /// <summary>
        /// base.GetType() still returns the runtime subclass type, so a controller MyController
        /// failing in Init logs "MyController Init: Exception: " followed by the message. The stack
        /// trace is not logged.
        /// </summary>
        private void LogException(string methodName, Exception e) { string message = base.GetType().Name + " " + methodName + ": Exception: " + e.Message; Trace.TraceError(message); }
        /// <summary>
        /// The background comes from the theme's colorBackground attribute, with white as the
        /// fallback when that attribute does not resolve. GetThemeColor uses an inline color int
        /// directly and otherwise looks up the color resource, choosing the theme-aware overload on
        /// API 23 and above. Both Activity and Theme must be available, so this needs an attached
        /// activity.
        /// </summary>
        private View WrapInContainer(View root) { var container = new global::Android.Widget.FrameLayout(Activity); container.AddView(root); var color = GetThemeColor(Theme, global::Android.Resource.Attribute.ColorBackground, Color.White); container.SetBackgroundColor(color); return container; }
        /// <summary>
        /// Because of the Conditional attribute, calls to TraceEvent are kept only when
        /// DEBUG_EVENTS is defined at build time.
        /// </summary>
        [Conditional("DEBUG_EVENTS")] 
        private void TraceEvent(string eventName) { }
    }
}
