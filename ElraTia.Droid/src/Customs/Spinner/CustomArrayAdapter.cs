/*
 * Backs a spinner whose item list carries a hint string: a row whose item equals the hint shows
 * empty text with the hint set on its tvSpinnerItem TextView, and Count drops the final item, so
 * the hint is expected last, e.g. items A, B and the hint give a Count of 2.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace ElraTia.Droid.Customs.Spinner
{
    public class CustomArrayAdapter : ArrayAdapter
    {
        private string _hint;
        public CustomArrayAdapter(Context context, int resource, string hint) : base(context, resource)
        {
            _hint = hint;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);
            // The cast assumes string items, and matching is by value.
            if ((string)GetItem(position) == _hint)
            {
                ((TextView)view.FindViewById(Resource.Id.tvSpinnerItem)).SetText("", TextView.BufferType.Normal);
                ((TextView)view.FindViewById(Resource.Id.tvSpinnerItem)).Hint = _hint;
            }
            return view;
        }

        /// <summary>
        /// With one item Count stays 1, so a hint-only list still shows that item; an empty list
        /// gives 0.
        /// </summary>
        public override int Count => base.Count <= 1 ? base.Count : base.Count - 1;
    }
}
