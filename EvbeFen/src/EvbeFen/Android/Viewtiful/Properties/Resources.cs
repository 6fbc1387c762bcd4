namespace EvbeFen.Android.Viewtiful.Properties
{
    /// <summary>
    /// Messages of the view controller framework.
    /// </summary>
    internal static class Resources
    {
        internal const string ViewNotLoaded = "The view is not loaded.";
        internal const string ViewCannotBeNull = "The view cannot be null.";
        internal const string ViewNotAttachedToActivity = "The view controller is not attached to an activity.";
        internal const string ViewFailedToLoad = "The view failed to load.";
        internal const string CouldNotLoadViewHasNoLayoutIdDefined = "Could not load the view: no LayoutId is defined.";
        internal const string ViewControllerCouldNotCreateLayoutInflator = "The view controller could not create a layout inflater.";
        internal const string ViewControllerCouldNotLoadLayout = "The view controller could not load its layout.";
        internal const string ViewControllerCouldNotFindToolbar = "The view controller could not find its toolbar.";
        internal const string ViewControllerCannotBindPropertyOfTypeXToViewYOfTypeZ = "The view controller cannot bind property {PropertyName} of type {PropertyType} to a view of type {ViewType}.";
        internal const string RequestCodeResultReturnedForInactiveViewController = "A permission request result was returned for an inactive view controller.";
        internal const string ActivityResultReturnedForInactiveViewController = "An activity result was returned for an inactive view controller.";
    }
}
