/*
 * Lists the signed-in user's incomplete uploads from the local upload database in a RecyclerView.
 * The list is loaded in OnCreate and then reloaded every three seconds by a thread-pool timer. The
 * timer's callback moves to the UI thread before querying and handing the new list to the adapter.
 * An ItemTouchHelper with a callback that shares the adapter and gateway handles touch gestures on
 * rows. The options menu offers logout, terms and privacy, and the Up arrow finishes the activity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Unity;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Helpers;
using ElraTia.Gateways;
using ElraTia.Includes.Classes;
using ElraTia.Models;
using Microsoft.AppCenter.Analytics;

namespace ElraTia.Droid.Activities
{
    // This activity is a list of the videos that are in pending in the upload database
    [Activity(Label = "Pending Upload Videos", Theme = "@style/AppTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Landscape)]
    public class PendingVideosActivity : Activity
    {
        #region Private Variables
        /// <summary>
        /// Resolved by its concrete type in OnCreate and passed to both the adapter and the touch
        /// callback.
        /// </summary>
        private UploadGateway _uploadGateway;
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _recyclerLayoutManager;
        private PendingVideosTableAdapter _tableAdapter;
        /// <summary>
        /// Reassigned on each UpdateList; an absent database file gives an empty list instead of a
        /// query.
        /// </summary>
        private IList<Upload> _pendingUploads;
        private System.Threading.Timer _timer;
        #endregion

        #region Public Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Analytics.TrackEvent("PendingVideosActivity");
            base.OnCreate(savedInstanceState);
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();

            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;

            // A null or missing App.DatabasePath gives an empty list without touching the gateway,
            // since File.Exists returns false in both cases.
            _pendingUploads = !System.IO.File.Exists(App.DatabasePath) ? new List<Upload>() : _uploadGateway.GetIncompleteUploadsForUser(App.UserName, Database.Connection);

            SetContentView(Resource.Layout.recyclerView);

            _recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _recyclerLayoutManager = new LinearLayoutManager(this);
            _recyclerView.SetLayoutManager(_recyclerLayoutManager);
           
            // The adapter and the swipe callback both receive the initial list instance, and later
            // refreshes are copied into it.
            _tableAdapter = new PendingVideosTableAdapter(_pendingUploads, _uploadGateway);
            _recyclerView.SetAdapter(_tableAdapter);

            // The first tick comes after 3 s and then one every 3 s, so opening at t=0 refreshes
            // at 3, 6 and 9 s. Ticks run on a thread-pool thread, which is why UpdateList posts
            // its work to the UI thread.
            _timer = new Timer(x =>
                UpdateList(), null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));

             var callback = new Helpers.SimpleItemTouchHelperCallback(_tableAdapter, _uploadGateway, _pendingUploads);

             var touchHelper = new ItemTouchHelper(callback);

             touchHelper.AttachToRecyclerView(_recyclerView);
            
             // Shows the Up arrow, whose Android.Resource.Id.Home selection is handled in
             // OnOptionsItemSelected.
             ActionBar.SetDisplayHomeAsUpEnabled(true);
        }
        
        #region Options Menu

        // The menu with the logout button
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.option_menu, menu);
            var logoutItem = menu.FindItem(Resource.Id.logoutItem);

            var logoutItemLayout = logoutItem.ActionView.FindViewById<Button>(Resource.Id.logoutButton);

            logoutItemLayout.Click += (v, e) =>
            {
                // Forwards the action-view button click to OnOptionsItemSelected as the logoutItem
                // id.
                menu.PerformIdentifierAction(logoutItem.ItemId, 0);
            };

            var menuTerms = menu.FindItem(Resource.Id.menuTermsOfService);

            var menuTermsLayout = menuTerms.ActionView.FindViewById<Button>(Resource.Id.btnTermsOfService);
            var menuPrivacyLayout = menuTerms.ActionView.FindViewById<Button>(Resource.Id.btnPrivacy);

            menuTermsLayout.Click += (v, e) =>
            {
                MenuHelper.TermsOfService(this);
            };
            menuPrivacyLayout.Click += (v, e) =>
            {
                MenuHelper.PrivacyPolicy(this);
            };

            return true;
        }

        // Defines what the buttons are on the menu must do 
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Up only finishes this activity, returning to the activity that started it.
                    Finish();
                    break;
                case Resource.Id.logoutItem:
                    LogoutHelper.LogOutUser(this);
                    break;
            }
            return true;
        }

        #endregion

        #endregion
        #region Private Methods
        private void UpdateList()
        {
            // Both the query and the adapter update run on the UI thread, so the adapter never
            // receives a list from the timer thread.
            RunOnUiThread(() =>
            {
                _pendingUploads = !System.IO.File.Exists(App.DatabasePath) ? new List<Upload>() : _uploadGateway.GetIncompleteUploadsForUser(App.UserName, Database.Connection);

                _tableAdapter.NotifyMyDataSetChanged(_pendingUploads);
            });
        }
        #endregion
    }
}
