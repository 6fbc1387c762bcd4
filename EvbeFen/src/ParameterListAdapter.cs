/*
 * Shows a fixed ParamChoice array as rows, each with a coloured badge labelled with the target ECU
 * type and the parameter name beside it. The badge colour follows the ECU type. The name is dark
 * red for RaceRom-origin parameters and otherwise uses the theme's primary text colour.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen;
using EvbeFen.Logging;

class ParameterListAdapter : BaseAdapter<ParamChoice>
{
   static readonly Color ecuSpecific = new Color(0x99, 0, 0);
   static readonly Color rrSpecific = Color.LightSalmon;
   static readonly Color defaultParamColour = Color.Blue;
   readonly Color defaultTextColour;

   Context context;
   ParamChoice[] items;
   int viewId;

   public ParameterListAdapter(Context context, ParamChoice[] items, int viewId)
   {
      this.context = context;
      this.items = items;
      this.viewId = viewId;

      // Resolved once here, so each GetView call reuses it rather than querying the theme again.
      defaultTextColour = ThemeResolver.ResolveColor(context.Theme, Android.Resource.Attribute.TextColorPrimary);
   }

   public override int Count
   {
      get { return items.Length; }
   }

   public override ParamChoice this[int position]
   {
      get { return items[position]; }
   }

   public override long GetItemId(int position)
   {
      // Every row reports id 0, so ids cannot tell items apart.
      return 0;
   }

   public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
   {
      View view = convertView;
      // Every row inflates the same viewId layout, so a recycled view always has both text fields.
      if(view == null)
      {
         view = LayoutInflater.FromContext(context).Inflate(viewId, null);
      }

      var option = items[position];
      var colourView = view.FindViewById<TextView>(Resource.Id.param_colour);
      var descriptionView = view.FindViewById<TextView>(Resource.Id.param_description);

      colourView.SetBackgroundColor(Colour(option.Ecu.TargetEcuType));
      colourView.Text = option.Ecu.TargetEcuType.ToString().ToUpper();
      descriptionView.Text = option.Param.Name;
      descriptionView.SetTextColor(option.Param.Origin == ParamOrigin.RaceRom ? ecuSpecific : defaultTextColour);
      return view;
   }

   /// <summary>
   /// Ecu rows are blue, Tcm rows light salmon, and any other type gray.
   /// </summary>
   static Color Colour(EcuType ecu)
   {
      switch(ecu)
      {
      case EcuType.Ecu:
         return defaultParamColour;
      case EcuType.Tcm:
         return rrSpecific;
      }
      return Color.Gray;
   }
}
