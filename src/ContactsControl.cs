/*
 * Hosts the contact list's filter tabs and a search box that can be shown and hidden. Initialize
 * inflates the layout and builds two tabs tagged 0 and 1. SearchControlVisible toggles the search
 * box, activating it when it appears and clearing it when it goes away.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;

namespace MyStuff
{
    internal class ContactsControl : RelativeLayout
    {
        private TabLayout _tabCtrl;
        private ClearableEditControl _searchCtrl;

        #region Construction

        /// <summary>
        /// Chains to the two-argument constructor with null attributes, so Initialize runs exactly
        /// once whichever constructor is used.
        /// </summary>
        public ContactsControl(Context context) : this(context, null) { }

        public ContactsControl(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

        public ContactsControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Initialize(); }

        #endregion

        public bool SearchControlVisible
        {
            // Only Visible counts as shown; Invisible and Gone both read as false.
            get => _searchCtrl.Visibility == ViewStates.Visible;
            set
            {
                if (value)
                {
                    // Activate runs only on a change from hidden to visible, so setting true again
                    // does not re-activate the box.
                    if (_searchCtrl.Visibility != ViewStates.Visible)
                    {
                        _searchCtrl.Visibility = ViewStates.Visible;
                        _searchCtrl.Activate();
                    }
                }
                else
                {
                    // Cleared before hiding on every false assignment, so a reopened box starts
                    // empty.
                    _searchCtrl.Clear();
                    _searchCtrl.Visibility = ViewStates.Gone;
                }
            }
        }

        private void Initialize()
        {
            Inflate(Context, Resource.Layout.ContactsControl, this);

            _tabCtrl = FindViewById<TabLayout>(Resource.Id.tabCtrl);
            _searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.searchCtrl);

            TabLayout.Tab tab = _tabCtrl.NewTab();
            tab.SetTag(0);
            tab.SetText("All");
            _tabCtrl.AddTab(tab);

            tab = _tabCtrl.NewTab();
            tab.SetTag(1);
            tab.SetText("Favorites");
            _tabCtrl.AddTab(tab);

            _tabCtrl.SetSelectedTabIndicatorColor((int)Color.Maroon);
            _tabCtrl.SetTabTextColors((int)Color.ParseColor("#808080"), (int)Color.Maroon);
        }
    }
}
