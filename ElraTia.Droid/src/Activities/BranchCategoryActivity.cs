/*
 * Lets the user choose a business line, a branch and a category, then saves the chosen branch and
 * category onto the current upload record and opens the next screen. Business lines come from a
 * fixed list. Branches are fetched from the web service for the chosen business line, and
 * categories for the user type, each on a background task whose result is applied on the UI
 * thread. Each spinner is rebuilt with a hint entry, and every rebuild resets its selection object
 * to Id -1, meaning nothing chosen. The Continue handler checks all three Ids before it writes
 * anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Unity;
using ElraTia.Clients;
using ElraTia.Clients.Interfaces;
using ElraTia.Gateways;
using ElraTia.Gateways.Interfaces;
using ElraTia.Droid.Customs.Spinner;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Helpers;
using ElraTia.Includes.Classes;
using ElraTia.Models;
using ElraTia.Services.Interfaces;
using Microsoft.AppCenter.Analytics;
using ElraTia.Droid.Services;
using ElraTia.Dtos;
using ElraTia.Droid.Listeners;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/AppTheme")]
    public class BranchCategoryActivity : Activity, View.IOnTouchListener
    {
        #region Private variables

        /// <summary>
        /// Resolved from App.Container in OnCreate; ContinueButtonClicked uses it to read and
        /// update the upload record.
        /// </summary>
        private IUploadGateway _uploadGateway;
        /// <summary>
        /// Resolved in OnCreate before either fetch runs; both fetch methods check HasConnection
        /// first.
        /// </summary>
        private IDeviceService _deviceService;
        private IRallaTixWebClient _rallaTixWebClient;
        private Spinner _spinnerBusinessLine;
        private CustomSpinner _spinnerBranch;
        private CustomSpinner _spinnerCategory;
        private Button _btnContinue;
        private TextView _tvBranchCategoryErrorMessage;
        private ScrollView _svBranchCategory;

        /// <summary>
        /// The current choices. An Id of -1 means nothing is chosen, and CheckForErrors tests for
        /// that value.
        /// </summary>
        private BusinessLineDto _businessLineDto;
        /// <summary>
        /// Replaced by a new BranchDto with Id -1 on every ReloadBranchSpinnerData call, so any
        /// reload clears an earlier branch choice.
        /// </summary>
        private BranchDto _branchDto;
        private CategoryDto _categoryDto;

        /// <summary>
        /// Lookup sources for the selection handlers, which match the spinner text against Name
        /// with Single. _branchDtos and _categoryDtos stay null until a fetch succeeds.
        /// </summary>
        private List<BusinessLineDto> _businessLineDtos;
        private List<BranchDto> _branchDtos;
        private List<CategoryDto> _categoryDtos;

        /// <summary>
        /// Guards Continue against repeated taps. It is cleared when Continue starts, and set again
        /// on a validation error, in OnResume and by the OK button of either alert.
        /// </summary>
        private bool _canClick;
        private LinearLayout _branchCatLayout;

        #endregion

        #region Constructors

        public BranchCategoryActivity()
        {
            // Two entries share Id 2. Lookups go by Name, so both names resolve to the same Id.
            _businessLineDtos = new List<BusinessLineDto>
            {
                new BusinessLineDto(1, "Northwind Partners"),
                new BusinessLineDto(2, "Fabrikam"),
                new BusinessLineDto(2, "Fabrikam Digital"),
                new BusinessLineDto(3, "Tailspin Recruiting")
            };
        }

        #endregion

        #region Activity functions

        /// <summary>
        /// OnCreate
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Records an App Center analytics event each time the activity is created.
            Analytics.TrackEvent("BranchCategoryActivity");

            SetContentView(Resource.Layout.activity_branch_category);

            // Show the back button
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();

            _canClick = true;

            // Get objects from the container
            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
            // Must be resolved before GetCategories runs further down, because GetCategories calls
            // HasConnection on it.
            _deviceService = App.Container.Resolve(typeof(DeviceService)) as DeviceService;

            _rallaTixWebClient = new RallaTixWebClient();

            // Set which spinner items are shown
            _spinnerBusinessLine = FindViewById<Spinner>(Resource.Id.spinnerBusinessLine);
            // The hint text is added as the last entry, after the four names. The adapter then
            // holds 5 entries, and SetSelection receives 5, its Count.
            var spinnerAdapterBusinessLine = new CustomArrayAdapter(this, Resource.Layout.activity_add_client_spinner_item, GetString(Resource.String.default_business_line_data));
            spinnerAdapterBusinessLine.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinnerAdapterBusinessLine.AddAll(_businessLineDtos.Select(x => x.Name).ToList());

            spinnerAdapterBusinessLine.Add(GetString(Resource.String.default_business_line_data));
            _spinnerBusinessLine.Adapter = spinnerAdapterBusinessLine;
            _spinnerBusinessLine.SetSelection(spinnerAdapterBusinessLine.Count);

            // The handler is attached before _businessLineDto is created. Its early return on the
            // hint keeps it from reading that field while nothing is chosen.
            _spinnerBusinessLine.ItemSelected += BusinessLineSelected;
            _businessLineDto = new BusinessLineDto(-1, null);

            _spinnerBranch = FindViewById<CustomSpinner>(Resource.Id.spinnerBranch);
            _spinnerBranch.ItemSelected += BranchSelected;
            _spinnerBranch.SetOnTouchListener(this);
            // Branch choice stays locked until BusinessLineSelected sets CanClick to true.
            _spinnerBranch.CanClick = false;

            // Fills the branch spinner with only its hint, and also creates _branchDto with Id -1.
            ReloadBranchSpinnerData(Resource.String.default_branch_data, null);

            _spinnerCategory = FindViewById<CustomSpinner>(Resource.Id.spinnerCategory);
            _spinnerCategory.ItemSelected += CategorySelected;
            _spinnerCategory.SetOnTouchListener(this);

            // Creates _categoryDto with Id -1 before categories are requested.
            ReloadCategorySpinnerData(Resource.String.default_category_data, null);

            // Categories do not depend on the business line, so they are requested once when the
            // screen opens.
            GetCategories(App.UserTypeId);

            _btnContinue = FindViewById<Button>(Resource.Id.btnContinue);
            _btnContinue.Click += ContinueButtonClicked;

            // Other
            _tvBranchCategoryErrorMessage = FindViewById<TextView>(Resource.Id.tvAddClientErrorMessage);
            _svBranchCategory = FindViewById<ScrollView>(Resource.Id.svBranchCategory);
            _branchCatLayout = FindViewById<LinearLayout>(Resource.Id.LayoutBranchCategory);

            // A right swipe on the layout closes the screen. The other swipe directions are
            // assigned handlers that do nothing.
            var swipeListener = new SwipeListener(this);
            swipeListener.SwipeRight += () => Finish();
            swipeListener.SwipeLeft += () => { return; };
            swipeListener.SwipeUp += () => { return; };
            swipeListener.SwipeDown += () => { return; };

            _branchCatLayout.SetOnTouchListener(swipeListener);
        }

        /// <summary>
        /// OnCreateOptionsMenu
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.settings_menu, menu);

            var logoutItem = menu.FindItem(Resource.Id.settings_logout);
            // Menu entries use action views, so their buttons need their own Click handlers.
            var btnLogout = logoutItem.ActionView.FindViewById<Button>(Resource.Id.btnLogout);
            btnLogout.Click += delegate {
                // Sends the logout button through the menu, so it reaches the settings_logout case
                // in OnOptionsItemSelected.
                menu.PerformIdentifierAction(logoutItem.ItemId, 0);
            };

            var tosItem = menu.FindItem(Resource.Id.settings_terms_of_service);
            var btnTos = tosItem.ActionView.FindViewById<Button>(Resource.Id.btnTos);

            btnTos.Click += delegate { MenuHelper.TermsOfService(this); };

            // The privacy policy button is looked up in the terms-of-service item's action view.
            var moreItem = tosItem.ActionView.FindViewById<Button>(Resource.Id.btnPrivacyPolicy);

            moreItem.Click += delegate { MenuHelper.PrivacyPolicy(this); };

            return true;
        }

        /// <summary>
        /// OnOptionsItemSelected
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home (the action-bar back arrow) closes the screen, and logout goes to LogoutHelper.
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.settings_logout:
                    LogoutHelper.LogOutUser(this);
                    break;
                default:
                    break;
            }

            // Returns true for every item, including ids that no case handles.
            return true;
        }

        /// <summary>
        /// Loads the branches data into the dropdown list
        /// </summary>
        /// <param name="getBranchesResultDto"></param>
        private void LoadBranchDropDownData(GetBranchesResultDto getBranchesResultDto)
        {
            // On a connection failure or exception, the spinner shows only the failure hint.
            // OnTouch recognizes that hint and fetches again.
            if (getBranchesResultDto.WSConnectionFailed || getBranchesResultDto.WSThrewException)
            {
                ReloadBranchSpinnerData(Resource.String.no_branch_data_for_business_line, null);
                return;
            }

            // The spinner is left as it was, still showing the loading hint set by the caller.
            if (getBranchesResultDto.AppVersionNotSupported)
            {
                AlertService.ShowAppVersionAlert(this);
                return;
            }

            // A result with no failure flags and null Branches changes nothing, and the spinner
            // keeps its current hint.
            if (getBranchesResultDto.Branches != null)
            {
                _branchDtos = getBranchesResultDto.Branches;

                ReloadBranchSpinnerData(Resource.String.default_branch_data,
                    _branchDtos.Select(x => x.Name).ToList());
            }
        }

        /// <summary>
        /// Loads the category dropdown data
        /// </summary>
        /// <param name="getCategoriesResultDto"></param>
        private void LoadCategoryDropDownData(GetCategoriesResultDto getCategoriesResultDto)
        {
            // The failure hint is the text that OnTouch's category case compares against to retry.
            if (getCategoriesResultDto.WSConnectionFailed || getCategoriesResultDto.WSThrewException)
            {
                ReloadCategorySpinnerData(Resource.String.rl_activity_category_no_categories, null);
                return;
            }

            if (getCategoriesResultDto.AppVersionNotSupported)
            {
                AlertService.ShowAppVersionAlert(this);
                return;
            }

            if (getCategoriesResultDto.Categories != null)
            {
                _categoryDtos = getCategoriesResultDto.Categories;

                // rl_activity_add_category is the hint after a successful load. CategorySelected
                // ignores it along with the other two hints.
                ReloadCategorySpinnerData(Resource.String.rl_activity_add_category,
                    _categoryDtos.Select(x => x.Name).ToList());
            }
        }

        /// <summary>
        /// This function checks for errors
        /// Also added error messages when values haven't been set/changed
        /// </summary>
        /// <returns></returns>
        private bool CheckForErrors()
        {
            // Checks run in order: business line, then branch, then category. Only the first
            // missing choice gets a message. For example, with no branch and no category chosen,
            // only the branch message appears.
            if (_businessLineDto.Id == -1)
            {
                _tvBranchCategoryErrorMessage.SetText(Resource.String.businessLine_not_selected);
                // Scrolls to the view's Bottom coordinate.
                _svBranchCategory.ScrollTo(0, _svBranchCategory.Bottom);
                return true;
            }
            if (_branchDto.Id == -1)
            {
                _tvBranchCategoryErrorMessage.SetText(Resource.String.ra_branch_not_selected);
                _svBranchCategory.ScrollTo(0, _svBranchCategory.Bottom);
                return true;
            }
            if (_categoryDto.Id == -1)
            {
                _tvBranchCategoryErrorMessage.SetText(Resource.String.rl_activity_category_not_selected);
                _svBranchCategory.ScrollTo(0, _svBranchCategory.Bottom);
                return true;
            }

            // Clears any earlier message once all three Ids are set.
            _tvBranchCategoryErrorMessage.Text = "";
            return false;
        }
        #endregion

        #region Events

        /// <summary>
        /// The event that gets triggered when the business line is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BusinessLineSelected(object sender, EventArgs e)
        {
            // Selecting the hint entry, as at start-up, leaves _businessLineDto at Id -1.
            if (_spinnerBusinessLine.SelectedItem.ToString() == GetString(Resource.String.default_business_line_data))
                return;

            // Single throws unless exactly one name matches. The names in the fixed list are
            // distinct.
            var item = _businessLineDtos.Single(x => x.Name == _spinnerBusinessLine.SelectedItem.ToString());
            // The existing object is updated in place rather than replaced. The stale-result check
            // in GetBranchesForBusinessLine reads this Id.
            _businessLineDto.Id = item.Id;
            _businessLineDto.Name = item.Name;
            _tvBranchCategoryErrorMessage.Text = "";

            _spinnerBranch.CanClick = true;

            // Clears the old list and sets the loading hint, which resets _branchDto to -1 before
            // the new branches are requested.
            _branchDtos = null;
            ReloadBranchSpinnerData(Resource.String.default_branch_data_select, null);
            GetBranchesForBusinessLine(_businessLineDto.Id);
        }

        /// <summary>
        /// OnTouch event for spinner clicks
        /// </summary>
        /// <param name="v"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool OnTouch(View v, MotionEvent e)
        {
            // Runs only when the finger is lifted. Returning false at the end lets the spinner
            // still handle the touch normally.
            if (e.Action == MotionEventActions.Up)
            {
                switch (v.Id)
                {
                    case Resource.Id.spinnerBranch:
                        // Touching the branch spinner before any business line is chosen shows a
                        // non-cancelable prompt, whose OK button sets _canClick again.
                        if (_businessLineDto.Id == -1)
                        {
                            var alertBuilder = new AlertDialog.Builder(this);
                            alertBuilder.SetTitle(Resource.String.empty);
                            alertBuilder.SetMessage(Resource.String.ra_example_select_bl);
                            alertBuilder.SetCancelable(false);

                            alertBuilder.SetPositiveButton(Resource.String.ok, delegate(object senderAlert, DialogClickEventArgs args)
                            {
                                _canClick = true;
                            });

                            alertBuilder.Create().Show();
                        }
                        // If the previous fetch failed, touching the spinner reloads it with the
                        // loading hint and asks for the branches again.
                        if (_spinnerBranch.SelectedItem.ToString() == GetString(Resource.String.no_branch_data_for_business_line))
                        {
                            ReloadBranchSpinnerData(Resource.String.default_branch_data_select, null);
                            GetBranchesForBusinessLine(_businessLineDto.Id);
                        }

                        break;
                    case Resource.Id.spinnerCategory:
                        // Retries the category fetch when the spinner is showing the failure hint.
                        if (_spinnerCategory.SelectedItem.ToString() == GetString(Resource.String.rl_activity_category_no_categories))
                        {
                            ReloadCategorySpinnerData(Resource.String.default_category_data, null);
                            GetCategories(App.UserTypeId);
                        }
                        break;
                    default:
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// BranchSelected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BranchSelected(object sender, EventArgs e)
        {
            // The three hint texts (initial, loading and failure) never map to a branch, so they
            // leave _branchDto unchanged.
            if (_spinnerBranch.SelectedItem.ToString() == GetString(Resource.String.default_branch_data)
                || _spinnerBranch.SelectedItem.ToString() == GetString(Resource.String.default_branch_data_select)
                || _spinnerBranch.SelectedItem.ToString() == GetString(Resource.String.no_branch_data_for_business_line))
            {
                return;
            }

            // Looks up the chosen text in _branchDtos, the list loaded by LoadBranchDropDownData.
            // Single throws unless exactly one branch has that name.
            var item = _branchDtos.Single(x => x.Name == _spinnerBranch.SelectedItem.ToString());
            _branchDto.Id = item.Id;
            _branchDto.Name = item.Name;
            _tvBranchCategoryErrorMessage.Text = "";
        }

        /// <summary>
        ///  CategorySelected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategorySelected(object sender, EventArgs e)
        {
            // Ignores the three hint texts (loaded, initial and failure) in the same way as
            // BranchSelected.
            if (_spinnerCategory.SelectedItem.ToString() == GetString(Resource.String.rl_activity_add_category) ||
                _spinnerCategory.SelectedItem.ToString() == GetString(Resource.String.default_category_data) ||
                _spinnerCategory.SelectedItem.ToString() == GetString(Resource.String.rl_activity_category_no_categories))
            {
                return;
            }

            // Single throws unless exactly one category in _categoryDtos has the selected name.
            var item = _categoryDtos.Single(x => x.Name == _spinnerCategory.SelectedItem.ToString());
            _categoryDto.Id = item.Id;
            _categoryDto.Name = item.Name;
            _tvBranchCategoryErrorMessage.Text = "";
        }
        #endregion

        #region ServiceCalls

        /// <summary>
        /// Gets branches for the spinner. The task that calls the API
        /// </summary>
        private void GetBranchesForBusinessLine(int businessLineId)
        {
            // With no connection, no request is made. The spinner shows the failure hint, so a
            // touch retries.
            if (!_deviceService.HasConnection(true))
            {
                // The failure hint is set before the alert, so the spinner is already in its retry
                // state when the dialog appears.
                ReloadBranchSpinnerData(Resource.String.no_branch_data_for_business_line, null);
                ShowNoConnectionAlert();
                return;
            }

            // The request runs off the UI thread. The callback goes back through RunOnUiThread
            // because it changes views and fields used by the UI handlers.
            Task.Run(async () =>
            {
                await _rallaTixWebClient.GetBranchesForBusinessLine(Config.RALLATIX_WS_URL, businessLineId, getBranchesResultDto => RunOnUiThread(() =>
                {
                    // A late answer for a business line no longer selected is dropped.
                    if (businessLineId == _businessLineDto.Id)
                        LoadBranchDropDownData(getBranchesResultDto);
                }));
            });
        }

        /// <summary>
        /// Get categories for a user
        /// </summary>
        /// <param name="userTypeId"></param>
        private void GetCategories(int userTypeId)
        {
            // Same offline handling as for branches, with the category failure hint.
            if (!_deviceService.HasConnection(true))
            {
                ReloadCategorySpinnerData(Resource.String.rl_activity_category_no_categories, null);
                ShowNoConnectionAlert();
                return;
            }

            // Unlike the branch fetch, this result is always applied; no check compares it against
            // a later request.
            Task.Run(async () =>
            {
                await _rallaTixWebClient.GetVideoCategories(Config.RALLATIX_WS_URL, userTypeId, getCategoriesResultDto => RunOnUiThread(() =>
                {
                    // Runs on the UI thread, because LoadCategoryDropDownData rebuilds the spinner
                    // adapter.
                    LoadCategoryDropDownData(getCategoriesResultDto);
                }));
            });
        }

        
        /// <summary>
        /// Rebuilds the branch spinner from the given names plus the hint, and resets _branchDto to
        /// Id -1. It is used for the initial, loading, failure and loaded states.
        /// </summary>
        private void ReloadBranchSpinnerData(int hint, ICollection data)
        {
            var spinnerAdapter = new CustomArrayAdapter(this, Resource.Layout.activity_add_client_spinner_item, GetString(hint));
            spinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            if (data != null)
                spinnerAdapter.AddAll(data);

            // The hint always comes last. With 3 branches the adapter holds 4 entries.
            spinnerAdapter.Add(GetString(hint));
            _spinnerBranch.Adapter = spinnerAdapter;
            // With data, the selection index is Count, one past the last index: 4 in the example
            // with 3 branches. With no data, it is Count - 1, which is 0, the hint itself.
            _spinnerBranch.SetSelection(data == null ? spinnerAdapter.Count - 1 : spinnerAdapter.Count);

            // Gives the custom spinner the entry count, with the hint included.
            _spinnerBranch.ListCount = spinnerAdapter.Count;

            // A new object is created on each call, so a branch chosen earlier is dropped whenever
            // the list is rebuilt.
            _branchDto = new BranchDto();
            _branchDto.Id = -1;
        }

        /// <summary>
        /// Mirrors ReloadBranchSpinnerData for categories: the hint goes last, the selection index
        /// follows the same rule, and _categoryDto resets to Id -1.
        /// </summary>
        private void ReloadCategorySpinnerData(int hint, ICollection data)
        {
            var spinnerAdapter = new CustomArrayAdapter(this, Resource.Layout.activity_add_client_spinner_item, GetString(hint));
            spinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            if (data != null)
                spinnerAdapter.AddAll(data);

            spinnerAdapter.Add(GetString(hint));
            _spinnerCategory.Adapter = spinnerAdapter;
            // With 2 categories, Count is 3 and the selection index is 3. With null data, Count is
            // 1 and the index is 0.
            _spinnerCategory.SetSelection(data == null ? spinnerAdapter.Count - 1 : spinnerAdapter.Count);

            _spinnerCategory.ListCount = spinnerAdapter.Count;

            _categoryDto = new CategoryDto();
            _categoryDto.Id = -1;
        }
        #endregion

        /// <summary>
        /// OnResume
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Coming back from the next screen enables Continue again, since it stays disabled
            // after a successful tap.
            _canClick = true;
        }

        #region Buttonfunctions

        /// <summary>
        /// ContinueButtonClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContinueButtonClicked(object sender, EventArgs e)
        {
            if (_canClick)
            {
                // Cleared first, so a second tap that arrives while this one is running does
                // nothing.
                _canClick = false;

                if (CheckForErrors())
                {
                    // A validation error enables the button again. The message is already set by
                    // CheckForErrors.
                    _canClick = true;
                    return;
                }

                // The Ids are stored in App before the upload record is updated.
                App.BranchId = _branchDto.Id;
                App.CategoryId = _categoryDto.Id;

                // Loads the upload stored under App.FileName, sets its branch and video type to
                // the chosen Ids, and writes it back before moving on.
                var uploadModel = _uploadGateway.GetUpload(App.FileName, Database.Connection);
                uploadModel.BranchId = App.BranchId;
                uploadModel.VideoTypeId = App.CategoryId;
                _uploadGateway.Update(uploadModel, Database.Connection);

                // _canClick stays false here until OnResume runs.
                StartActivity(typeof(VideoExplainActivity));
            }
        }
        #endregion

        #region Alerts

        /// <summary>
        /// Show an alert if the device has no connection
        /// </summary>
        private void ShowNoConnectionAlert()
        {
            var alertBuilder = new AlertDialog.Builder(this);
            alertBuilder.SetTitle(Resource.String.ra_device_has_no_internet);
            alertBuilder.SetMessage(Resource.String.rl_activity_login_user_rate_limited_dialog);
            // The alert cannot be dismissed without pressing OK, and OK sets _canClick back to
            // true.
            alertBuilder.SetCancelable(false);

            alertBuilder.SetPositiveButton(Resource.String.ok, delegate (object senderAlert, DialogClickEventArgs args)
            {
                _canClick = true;
            });

            alertBuilder.Create().Show();
        }
        #endregion
    }
}
