/*
 * Builds list rows for ParameterItem entries, using a two-line layout that shows name and unit
 * when the unit is non-empty, and a one-line layout with only the name otherwise.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

class ParameterDetailAdapter : ItemListAdapter<ParameterItem>
{
   public ParameterDetailAdapter(Context context) : base(context)
   {
   }

   public ParameterDetailAdapter(Context context, IEnumerable<ParameterItem> objects) : base(context, objects)
   {
   }

   public override View GetView(int position, View convertView, ViewGroup parent)
   {
      var option = this[position];
      var nameText = option.Name;
      var unitText = option.Unit;

      // Unit comes from the lookup or a string-table fallback, so only an empty string selects the
      // one-line layout.
      if(unitText != "")
      {
         View view = convertView;
         // A recycled view may be a one-line row without txt_by, so that case inflates a fresh
         // two-line row.
         if(view == null || view.FindViewById<TextView>(Resource.Id.txt_by) == null)
         {
            view = LayoutInflater.FromContext(HostContext).Inflate(Resource.Layout.racerom_select_list_item2, null);
         }

         view.FindViewById<TextView>(Resource.Id.txt_title).Text = nameText;
         view.FindViewById<TextView>(Resource.Id.txt_by).Text = unitText;
         return view;
      }
      else
      {
         View view = convertView;
         if(view == null)
         {
            view = LayoutInflater.FromContext(HostContext).Inflate(Resource.Layout.racerom_select_list_item1, null);
         }

         view.FindViewById<TextView>(Resource.Id.txt_title).Text = nameText;
         return view;
      }
   }
}
