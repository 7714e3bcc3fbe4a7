/*
 * Shows tasks in a ContentView built in code as two RefreshView-wrapped CollectionViews, both
 * bound to one TaskInfoViewModel: a grouped pending list and a flat list that appears only for
 * status ids G and H. GetData pushes filter values into the view model and runs LoadItemsCommand,
 * and tapping a row navigates to TaskInfoEntryPage. When a voucher reference is present, rows gain
 * a swipe-to-delete item that unlinks the task through SaveInvoiceRemoveTask.
 * OpenExistingTasksPopup shows other tasks, and picking one links it through
 * SaveInvoiceExistingTask. Both save methods wait on the shared Variables.semaphore and either
 * call the server or, when no server date comes back, write the local TaskInfo store.
 */
namespace RalriVio.Views;

using APIAccess;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using task = APIAccess.task;
using TaskInfo = RalriVio.Models.TaskInfo;
using Variables = RalriVio.Globals.Variables;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TaskInfoListView : ContentView
{
    /// <summary>
    /// Public so the owner can read or change the filters. It is also the BindingContext that this
    /// view's own bindings and both lists resolve against.
    /// </summary>
    public TaskInfoViewModel viewModel;
    /// <summary>
    /// Set while a navigation started by a row tap is in progress, so repeated taps do not push
    /// TaskInfoEntryPage twice.
    /// </summary>
    private bool IsTappedListView = false;
    /// <summary>
    /// True only from the start of OpenExistingTasksPopup until its PushAsync finishes. A second
    /// call in that window returns false at once.
    /// </summary>
    private bool IsOpenedTaskPopup = false;
    /// <summary>
    /// Set while a swipe-delete is being saved, so a second delete command returns until the first
    /// one finishes.
    /// </summary>
    private bool IsTappedDelete = false;
    /// <summary>
    /// Raised from PpTaskStatus_SelectionChanged with the id of the newly selected status.
    /// </summary>
    public Action<string> StatusChanged;
    /// <summary>
    /// The row picked in the existing-tasks popup. SaveInvoiceExistingTask reads it, and the
    /// popup's close icon resets it to null.
    /// </summary>
    public TaskInfo SelectedTaskInfo;
    private CollectionView cvPendingTaskList;
    private CollectionView cvTaskList;
    private RefreshView rvPendingTask;
    private RefreshView rvTask;
    /// <summary>
    /// Completes the task that OpenExistingTasksPopup returns: true after a popup selection is
    /// saved, false when the close icon is tapped. A new instance is created on every call.
    /// </summary>
    private TaskCompletionSource<bool> tcs;
    /// <summary>
    /// Shared layout definitions that OnSizeAllocated switches between phone and tablet values.
    /// rowd starts at a height of 35 until the first size allocation.
    /// </summary>
    ColumnDefinition cold = new ColumnDefinition();
    ColumnDefinition multi_cold = new ColumnDefinition();
    RowDefinition rowd = new RowDefinition() { Height = 35 };
    public TaskInfoListView()
    {
        InitializeComponent();

        // The view model must exist before the lists are built, because the item template lambdas
        // read viewModel.RefType and VoucherId each time a row is created.
        BindingContext = viewModel = new TaskInfoViewModel();
        // Both RefreshViews are appended to slList in this order. The pending list starts visible
        // and the closed list starts hidden.
        InitializePendingTask();
        InitializeClosedCancleTask();
    }

    /// <summary>
    /// Takes filters from the hosting page. A blank reftype, voucherid or customerid leaves the
    /// view model's previous value in place, while both dates are always overwritten before
    /// LoadItemsCommand runs. For example, GetData(null, null, d1, d2) keeps any earlier voucher
    /// but reloads for the new date range.
    /// </summary>
    public void GetData(string reftype, string voucherid, DateTime sdate, DateTime edate, string customerid = null)
    {
        if (!string.IsNullOrWhiteSpace(reftype))
        {
            viewModel.RefType = reftype;
        }

        if (!string.IsNullOrWhiteSpace(voucherid))
        {
            viewModel.VoucherId = voucherid;
        }

        if (!string.IsNullOrWhiteSpace(customerid))
        {
            viewModel.VoucherCustomerId = customerid;
        }

        viewModel.SelectedsDate = sdate;
        viewModel.SelectedeDate = edate;
        viewModel.LoadItemsCommand.Execute(null);

        // With a voucher reference, both lists get a 50-unit empty footer that leaves space below
        // the last card. Later calls never remove it.
        if (!string.IsNullOrWhiteSpace(reftype) && !string.IsNullOrWhiteSpace(voucherid))
        {
            cvTaskList.FooterTemplate = new DataTemplate(() =>
            {
                return new StackLayout() { HeightRequest = 50, VerticalOptions = LayoutOptions.FillAndExpand };
            });
            // A CollectionView renders FooterTemplate only when Footer has a value, so Footer is
            // bound to the current binding context to make it non-null.
            cvTaskList.SetBinding(CollectionView.FooterProperty, ".");

            cvPendingTaskList.FooterTemplate = new DataTemplate(() =>
            {
                return new StackLayout() { HeightRequest = 50, VerticalOptions = LayoutOptions.FillAndExpand };
            });
            cvPendingTaskList.SetBinding(CollectionView.FooterProperty, ".");
        }
    }

    /// <summary>
    /// Builds the grouped list used for any status other than G and H. Each group shows its
    /// date_type as a header, and its tasks use the shared card template.
    /// </summary>
    private void InitializePendingTask()
    {
        cvPendingTaskList = new CollectionView
        {
            IsGrouped = true,
            SelectionMode = SelectionMode.Single,
            GroupHeaderTemplate = new DataTemplate(() =>
            {
                var label = new Label
                {
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 10, 0, -10)
                };
                // The negative bottom margin on the header label pulls the group's first card up
                // toward the header text.
                label.SetBinding(Label.TextProperty, "date_type");

                return new StackLayout() { Padding = 0, Spacing = 0, Children = { label } };
            }),
            ItemTemplate = InitializeListTemplate(),
        };

        cvPendingTaskList.SetBinding(CollectionView.ItemsSourceProperty, "DataPendingList");
        cvPendingTaskList.SelectionChanged += CollectionView_SelectionChanged;
        rvPendingTask = new RefreshView { Content = cvPendingTaskList };
        // Pull-to-refresh reruns LoadItemsCommand with no parameter. The TwoWay IsBusy binding
        // lets a pull mark the view model busy and lets the view model stop the spinner.
        rvPendingTask.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
        rvPendingTask.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
        slList.Children.Add(rvPendingTask);
    }

    /// <summary>
    /// Builds the flat, ungrouped list bound to DataList. It starts hidden, and
    /// PpTaskStatus_SelectionChanged shows it for status G or H.
    /// </summary>
    private void InitializeClosedCancleTask()
    {
        cvTaskList = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = InitializeListTemplate(),
        };

        cvTaskList.SetBinding(CollectionView.ItemsSourceProperty, "DataList");
        cvTaskList.SelectionChanged += CollectionView_SelectionChanged;
        rvTask = new RefreshView { Content = cvTaskList, IsVisible = false };
        rvTask.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
        rvTask.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
        slList.Children.Add(rvTask);
    }

    /// <summary>
    /// Returns a template whose lambda runs once for each realized row. Each row becomes a card
    /// with a colored side bar, a status image, the description, the assignee, the creator and the
    /// schedule date in red.
    /// </summary>
    private DataTemplate InitializeListTemplate()
    {
        return new DataTemplate(() =>
        {
            var sideColor = new BoxView() { BackgroundColor = (Color)Application.Current.Resources["Primary"], WidthRequest = 3 };
            var etkImage = new Image
            {
                Margin = new Thickness(-5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 45,
                HeightRequest = 45
            };
            etkImage.SetBinding(Image.SourceProperty, "status_image");
            var etkLabel = new Label
            {
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };
            etkLabel.SetBinding(Label.TextProperty, "description");

            var tfNameLabel = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            tfNameLabel.SetBinding(Label.TextProperty, "assign_to");

            var emptyLabel = new HideEmptyLabel
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                TextColor = Color.Gray,
                FontSize = 12
            };
            emptyLabel.SetBinding(Label.TextProperty, "create_by");

            var TfDateLabel = new DateTimeView() { IsDateTime = true, IsJustLabel = true, TextColor = Color.FromHex("#dd5555"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            TfDateLabel.SetBinding(DateTimeView.DateProperty, "schedule_date");

            var middleGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height= GridLength.Auto },
                    new RowDefinition { Height= GridLength.Auto },
                    new RowDefinition { Height= GridLength.Auto },
                    new RowDefinition { Height= GridLength.Auto },
                },
            };
            middleGrid.Children.Add(etkLabel, 0, 0);
            middleGrid.Children.Add(tfNameLabel, 0, 1);
            middleGrid.Children.Add(emptyLabel, 0, 2);
            middleGrid.Children.Add(TfDateLabel, 0, 3);

            var innerStackLayout = new StackLayout
            {
                Padding = 5,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    etkImage,
                    middleGrid,
                },
            };

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                   sideColor,
                   innerStackLayout,
                },
            };

            var deleteLayout = new StackLayout
            {
                Children =
                {
                    new Image { Source = ImageSource.FromFile("delete.png"),WidthRequest = 50,HeightRequest = 50,HorizontalOptions = LayoutOptions.CenterAndExpand,VerticalOptions = LayoutOptions.CenterAndExpand, }

                },
                BackgroundColor = Color.Red,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // The swipe command receives the row's TaskInfo through the CommandParameter binding
            // to the item itself.
            var swipeItem = new SwipeItemView
            {
                Content = new StackLayout() { Padding = 0, VerticalOptions = LayoutOptions.FillAndExpand, Children = { deleteLayout } },
                Command = new Command(async param => await OnDelButtonCommand(param)),
            };

            swipeItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");

            var rightItems = new List<SwipeItemView> { swipeItem };

            var swipeView = new SwipeView { Content = stackLayout };
            // Checked each time a row is created, so swipe-to-delete exists only on rows built
            // after GetData supplied both a reference type and a voucher id.
            if (!string.IsNullOrWhiteSpace(viewModel.RefType) && !string.IsNullOrWhiteSpace(viewModel.VoucherId))
            {
                swipeView.RightItems = new SwipeItems(rightItems);
            }

            var frame = new Frame
            {
                Padding = 0,
                Margin = new Thickness(5, 10, 5, 5),
                Content = new StackLayout { Children = { swipeView } }
            };

            return new StackLayout { Spacing = 0, Children = { frame } };
        });
    }

    /// <summary>
    /// Builds the popup's header row. Its 1*, 1*, 0.8* columns match the body rows, so the titles
    /// line up over description/date, assignee and status.
    /// </summary>
    private StackLayout InitializeHeader()
    {
        var dateLabel = new Label { Text = $"{AppResources.Description}/{AppResources.AppointmentDate}", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
        dateLabel.HorizontalTextAlignment = TextAlignment.Start;
        var assignLabel = new Label { Text = AppResources.AssignTo, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
        assignLabel.HorizontalTextAlignment = TextAlignment.Start;
        var statusLabel = new Label { Text = AppResources.Status, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"] };
        statusLabel.HorizontalTextAlignment = TextAlignment.Start;

        var grid = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 0,
            Padding = new Thickness(10, 10, 10, 5),
            BackgroundColor = Color.Transparent,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width= new GridLength(0.8,GridUnitType.Star) },
            }
        };
        grid.Children.Add(dateLabel, 0, 0);
        grid.Children.Add(assignLabel, 1, 0);
        grid.Children.Add(statusLabel, 2, 0);

        var frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { grid } } };

        return new StackLayout
        {
            Children =
            {
                frame
            }
        };
    }

    /// <summary>
    /// Builds the popup body. Its bindings name viewModel as their source explicitly, because the
    /// popup page's BindingContext is this view, not the view model.
    /// </summary>
    private StackLayout InitializeBody()
    {
        var collectionView = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(() =>
            {
                var desLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.Start };
                desLabel.SetBinding(Label.TextProperty, "description");

                var dateLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.Start };
                // schedule_date is formatted with the app-wide Variables.DateTimeFormat pattern.
                dateLabel.SetBinding(Label.TextProperty, "schedule_date", stringFormat: Variables.DateTimeFormat);

                var assignLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.Start };
                assignLabel.SetBinding(Label.TextProperty, "assign_to");

                var statusLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.Start };
                statusLabel.SetBinding(Label.TextProperty, "status_name");

                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                        new ColumnDefinition { Width= new GridLength(0.8,GridUnitType.Star) },
                    }
                };
                grid.Children.Add(desLabel, 0, 0);
                // The date sits under the description in column 0, so each row is two lines high,
                // while assignee and status use only the first line.
                grid.Children.Add(dateLabel, 0, 1);
                grid.Children.Add(assignLabel, 1, 0);
                grid.Children.Add(statusLabel, 2, 0);

                var seperator = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, seperator } };
            }),
        };
        collectionView.SetBinding(CollectionView.ItemsSourceProperty, new Binding("ExistingDataList", source: viewModel));

        // Selecting a row makes it SelectedTaskInfo and tries to link it. Only a successful save
        // closes the popup and resolves the caller with true; otherwise the popup stays open for
        // another choice.
        collectionView.SelectionChanged += async (sd, er) =>
        {
            if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
            {
                return;
            }

            if (er.CurrentSelection.First() is not TaskInfo taskInfo)
            {
                return;
            }

            SelectedTaskInfo = taskInfo;

            if (await SaveInvoiceExistingTask())
            {
                await PopupNavigation.Instance.PopAsync();

                tcs.TrySetResult(true);
            }
        };

        var refresh = new RefreshView { Content = collectionView };
        refresh.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand", source: viewModel));
        // Pull-to-refresh here passes the view model's existing_param to LoadItemsCommand, while
        // the main lists pass no parameter.
        refresh.SetBinding(RefreshView.CommandParameterProperty, new Binding("existing_param", source: viewModel));
        refresh.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay, source: viewModel));

        return new StackLayout { Children = { refresh } };
    }

    /// <summary>
    /// Shows a popup for choosing an existing task. It returns once the user either picks a task
    /// whose save succeeds (true) or taps the close icon (false). The result comes from tcs, not
    /// from PushAsync, so the await lasts as long as the popup is open.
    /// </summary>
    public async Task<bool> OpenExistingTasksPopup()
    {
        tcs = new TaskCompletionSource<bool>();

        if (IsOpenedTaskPopup)
        {
            return false;
        }

        IsOpenedTaskPopup = true;

        var topLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
        var bottomLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
        var icon = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
        var tapIcon = new TapGestureRecognizer();
        tapIcon.Tapped += async (sd, er) =>
        {
            // Clearing SelectedTaskInfo means a later SaveInvoiceExistingTask call returns false
            // unless a new row is picked.
            SelectedTaskInfo = null;

            await PopupNavigation.Instance.PopAsync();

            tcs.TrySetResult(false);
        };
        icon.GestureRecognizers.Add(tapIcon);

        var titleStackLayout = new StackLayout
        {
            Padding = 10,
            Orientation = StackOrientation.Horizontal,
            Children =
            {
                new Label { Text = "Choose Task", FontSize = 18, Style =  (Style)Application.Current.Resources["BoldTextStyle"] },
                icon,
            }
        };

        var headerStackLayout = InitializeHeader();
        var bodyStackLayout = InitializeBody();

        var mainStackLayout = new StackLayout
        {
            Padding = 10,
            Children =
            {
                headerStackLayout,
                bodyStackLayout,
            }
        };

        var frame = new Frame
        {
            Content = new StackLayout
            {
                Children =
                    {
                        titleStackLayout,
                        topLine,
                        mainStackLayout,
                    }
            },
            BackgroundColor = Color.White,
            Padding = 0,
            CornerRadius = 5,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        var popup = new PopupPage
        {
            Content = frame,
            Padding = new Thickness(20),
            BindingContext = this,
            CloseWhenBackgroundIsClicked = false,
        };

        // Each time the popup appears, LoadItemsCommand runs with the parameter "ex", where the
        // main lists pass null.
        popup.Appearing += (sd, er) => viewModel.LoadItemsCommand.Execute("ex");

        await PopupNavigation.Instance.PushAsync(popup, false);

        // Cleared as soon as the push finishes, so the flag blocks re-entry only while PushAsync
        // is running.
        IsOpenedTaskPopup = false;

        return await tcs.Task;
    }

    /// <summary>
    /// Unlinks a task from its voucher: clears ref_id and ref_type, marks the task dirty and saves
    /// it. When a server date is available, it sends UpdateReference and removes any local copy on
    /// success; otherwise it inserts or updates the local row. Returns false on null input, a
    /// missing connection for server-held data, a failed clock check, a non-positive server result
    /// or any exception.
    /// </summary>
    public async Task<bool> SaveInvoiceRemoveTask(TaskInfo taskInfo)
    {
        if (taskInfo == null)
        {
            return false;
        }

        // Tasks that came from the server need a live connection, while local-only tasks can go on
        // without one.
        if (taskInfo.is_serverdata && !await Functions.IsConnectedWithServerAndShowAlert())
        {
            return false;
        }

        try
        {
            // The fields are changed on the passed object before saving, so they stay changed even
            // when the method later returns false.
            taskInfo.ref_id = null;
            taskInfo.ref_type = string.Empty;

            if (taskInfo.dirty == false)
            {
                taskInfo.dirty = true;
            }

            // Variables.semaphore is process-wide, so this save waits for every other holder of
            // it. The finally block releases it on every exit, including the early returns below.
            await Variables.semaphore.WaitAsync();

            // The local copy decides insert versus update on the offline branch, and whether a
            // delete is needed after a server save.
            var resultTask = await RalriVio.DataAccess.TaskInfo.GetAsync(taskInfo.taskid);

            // A non-null server date serves as the online test. Null sends the save to the local
            // store instead.
            var serverDate = await Functions.CheckNetworkAvailableByServerDateTime();
            if (serverDate != null)
            {
                var diff = await Functions.CheckDiffOfServerAndDeviceDateTime(serverDate.Value);

                if (diff == false)
                {
                    return false;
                }

                var saveResult = await task.UpdateReference(taskInfo);

                // A positive count means the server accepted the change, so any local copy is
                // deleted. For example, a task stored locally and then unlinked online is removed
                // locally once the server returns 1.
                if (saveResult > 0)
                {
                    if (resultTask != null)
                    {
                        await RalriVio.DataAccess.TaskInfo.DeleteAsync(taskInfo.taskid);
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);

                    return false;
                }
            }
            else
            {
                if (resultTask == null)
                {
                    await RalriVio.DataAccess.TaskInfo.InsertAsync(taskInfo);
                }
                else
                {
                    await RalriVio.DataAccess.TaskInfo.UpdateAsync(taskInfo);
                }
            }

            // These flags tell other screens to reload their task lists, and TaskChanged notifies
            // any subscribers.
            ShouldRefresh.IsShouldRefreshTaskInfo = true;
            ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;

            SignalrManager.TaskChanged?.Invoke();

            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the data layer or the server call is shown in an error dialog and
            // reported as false.
            await AlertDialog.ShowErrorDialog(ex.Message);
            return false;
        }
        finally
        {
            Variables.semaphore.Release();
        }
    }

    /// <summary>
    /// Links SelectedTaskInfo to the current voucher using the view model's VoucherId, RefType and
    /// VoucherCustomerId. It then saves with the same online/offline branching as
    /// SaveInvoiceRemoveTask, but sends UpdateCustomerReference.
    /// </summary>
    public async Task<bool> SaveInvoiceExistingTask()
    {
        if (SelectedTaskInfo == null)
        {
            return false;
        }

        if (SelectedTaskInfo.is_serverdata && !await Functions.IsConnectedWithServerAndShowAlert())
        {
            return false;
        }

        // Tracks whether WaitAsync completed, so the finally block releases the semaphore only
        // when it was taken.
        var semaphoreTaken = false;

        try
        {
            if (!string.IsNullOrWhiteSpace(viewModel.VoucherId))
            {
                // new Guid throws FormatException for text that is not a GUID. The catch turns
                // that into an error dialog and false, before the semaphore is taken.
                SelectedTaskInfo.ref_id = new Guid(viewModel.VoucherId);
            }

            if (!string.IsNullOrWhiteSpace(viewModel.RefType))
            {
                SelectedTaskInfo.ref_type = viewModel.RefType;
            }

            // A blank view-model value leaves the task's existing field untouched instead of
            // clearing it.
            if (!string.IsNullOrWhiteSpace(viewModel.VoucherCustomerId))
            {
                SelectedTaskInfo.customerid = new Guid(viewModel.VoucherCustomerId);
            }

            // The dirty flag is set on both branches, and the offline branch stores it with the
            // local row.
            if (SelectedTaskInfo.dirty == false)
            {
                SelectedTaskInfo.dirty = true;
            }

            await Variables.semaphore.WaitAsync();
            semaphoreTaken = true;

            var resultTask = await RalriVio.DataAccess.TaskInfo.GetAsync(SelectedTaskInfo.taskid);

            var serverDate = await Functions.CheckNetworkAvailableByServerDateTime();
            if (serverDate != null)
            {
                var diff = await Functions.CheckDiffOfServerAndDeviceDateTime(serverDate.Value);

                if (diff == false)
                {
                    return false;
                }

                // A non-positive result shows a failure toast and returns false, which keeps the
                // popup open because the caller closes it only on true.
                var saveResult = await task.UpdateCustomerReference(SelectedTaskInfo);

                if (saveResult > 0)
                {
                    if (resultTask != null)
                    {
                        await RalriVio.DataAccess.TaskInfo.DeleteAsync(SelectedTaskInfo.taskid);
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);

                    return false;
                }
            }
            else
            {
                if (resultTask == null)
                {
                    await RalriVio.DataAccess.TaskInfo.InsertAsync(SelectedTaskInfo);
                }
                else
                {
                    await RalriVio.DataAccess.TaskInfo.UpdateAsync(SelectedTaskInfo);
                }
            }

            ShouldRefresh.IsShouldRefreshTaskInfo = true;
            ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;

            SignalrManager.TaskChanged?.Invoke();

            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

            return true;
        }
        catch (Exception ex)
        {
            await AlertDialog.ShowErrorDialog(ex.Message);
            return false;
        }
        finally
        {
            if (semaphoreTaken)
            {
                Variables.semaphore.Release();
            }
        }
    }

    /// <summary>
    /// On each size change, switches the shared row and column definitions between phone and tablet
    /// values and flips the view model's two label visibility flags. On a phone, rowd becomes Auto,
    /// cold collapses to 0 and multi_cold takes 1*; on a tablet, the opposite.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (Variables.isPhone)
        {
            rowd.Height = GridLength.Auto;
            cold.Width = 0;
            multi_cold.Width = new GridLength(1, GridUnitType.Star);

            // Guarded in case layout runs while viewModel is still null.
            if (viewModel != null)
            {
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
        }
        else
        {
            rowd.Height = 0;
            cold.Width = new GridLength(1, GridUnitType.Star);
            multi_cold.Width = 0;

            if (viewModel != null)
            {
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }
    }

    /// <summary>
    /// Shared by both lists: a selected TaskInfo opens TaskInfoEntryPage with its taskid in the
    /// query string.
    /// </summary>
    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
        {
            return;
        }

        if (args.CurrentSelection.First() is not TaskInfo selectedTask)
        {
            return;
        }

        // prevent rapid multiple clicks
        if (IsTappedListView == true)
        {
            return;
        }

        IsTappedListView = true;

        await Shell.Current.GoToAsync($"TaskInfoEntryPage?TaskId={selectedTask.taskid}");

        // Clearing both selections lets the same row be tapped again later. The SelectionChanged
        // raised by clearing has an empty selection and returns at the first check.
        cvTaskList.SelectedItem = null;
        cvPendingTaskList.SelectedItem = null;

        IsTappedListView = false;
    }

    /// <summary>
    /// Status ids G and H switch to the flat list, and any other id shows the grouped pending list.
    /// The date filter row appears only for G or H, and only when no voucher is set.
    /// </summary>
    private void PpTaskStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        slDate.IsVisible = string.IsNullOrWhiteSpace(viewModel.VoucherId) && (viewModel.SelectedTaskStatus.id == "G" || viewModel.SelectedTaskStatus.id == "H");

        rvTask.IsVisible = viewModel.SelectedTaskStatus.id == "G" || viewModel.SelectedTaskStatus.id == "H";
        rvPendingTask.IsVisible = !(viewModel.SelectedTaskStatus.id == "G" || viewModel.SelectedTaskStatus.id == "H");

        // The reload runs after visibility is switched, and the owner is told the new status id
        // last.
        viewModel.LoadItemsCommand.Execute(null);

        StatusChanged?.Invoke(viewModel.SelectedTaskStatus.id);
    }

    /// <summary>
    /// Handles swipe-delete. After confirmation, it searches the pending groups for the row's
    /// taskid and unlinks the matching item through SaveInvoiceRemoveTask. The item is removed from
    /// its group only if that save returns true.
    /// </summary>
    private async Task OnDelButtonCommand(object parameter)
    {
        if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
        {
            return;
        }

        // prevent rapid multiple clicks
        if (IsTappedDelete == true)
        {
            return;
        }

        if (parameter is not TaskInfo deletedRow)
        {
            return;
        }

        IsTappedDelete = true;

        // Only the pending groups are searched. A task found in none of them gives -1, and the
        // method ends without saving.
        var index = viewModel.DataPendingList.FindIndex(d => d.Find(t => t.taskid == deletedRow.taskid) != null);

        if (index >= 0)
        {
            var list = viewModel.DataPendingList[index];
            var deletedIndex = list.FindIndex(d => d.taskid == deletedRow.taskid);

            if (deletedIndex >= 0)
            {
                // The list's own instance is saved rather than the swipe parameter, so the changed
                // fields land on the object the group holds.
                if (await SaveInvoiceRemoveTask(list[deletedIndex]))
                {
                    list.RemoveAt(deletedIndex);

                    // The modified group is written back into its slot of DataPendingList after
                    // RemoveAt.
                    viewModel.DataPendingList[index] = list;
                }
            }
        }

        // Cleared after the save attempt, whether or not a row was found or removed.
        IsTappedDelete = false;
    }
}
