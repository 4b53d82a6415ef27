using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel; 
using System.Threading;

using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input;
using System.Windows.Media; 
using System.Windows.Media.Imaging; 
using System.Windows.Media.Animation; 
using System.Windows.Media.Media3D; 
using System.Windows.Shapes; 

using System.Xml;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

namespace XamlView
{
    /// <summary>
    /// Interaction logic for ViewWindow.xaml
    /// </summary>
    public partial class ViewWindow : System.Windows.Window
    {
        #region Private Fields.
        /// <summary>
        /// This sets the digits shown after the decimal point for camera values in the status bar.
        /// It is used in FormatDouble's pattern.
        /// </summary>
        const int MAX_DECIMALPLACES = 5;
        /// <summary>
        /// PumpMessages processes messages once every PUMP_THRESHOLD + 1 unforced calls.
        /// </summary>
        const int PUMP_THRESHOLD = 10;
        private enum LoadStatus
        {
            Done,
            LoadingXaml,
            /// <summary>
            /// While this status is set, PumpMessages still pumps but leaves the status text
            /// unchanged.
            /// </summary>
            ExternalThread,
            AnalysingXaml,
        }
        private string m_strDefaultTitle;
        private FrameworkElement m_storyboardContainer;
        private List<Storyboard> m_listStoryboards;
        private List<KeyValuePair<string, Camera>> m_listCameras;
        private bool m_bAutoRepeatAnimation;
        /// <summary>
        /// Set while OnCurrentTimeInvalidatedActiveStoryboard is adjusting the storyboard, so
        /// nested invalidations return at once.
        /// </summary>
        private bool m_bIgnoreCurrentTimeChange;
        private bool m_bIgnoreCurrentCameraChange;
        private HybridDictionary m_mapElementNames;
        private SplashWindow m_wndActiveSplashScreen;
        private string m_strOpenFilename;
        private GeometryModel3D m_geomLastSelected;
        /// <summary>
        /// Holds the original material of m_geomLastSelected, so it can be put back when the
        /// selection moves.
        /// </summary>
        private Material m_matLastSelectionMaterial;
        private Material m_matCustomSelectionMaterial;
        private Shape m_shpLastSelected;
        private Brush m_brLastSelectionBrush;
        private Brush m_brCustomSelectionBrush;
        /// <summary>
        /// Ranges from 0 to PUMP_THRESHOLD, and a pump happens only at 0.
        /// </summary>
        private int m_nPumpCount;
        private bool m_bIsUIBusy;
        private LoadStatus m_eLoadStatus;
        #endregion
        #region Constructor
        public ViewWindow()
        {
            // Read XAML file and construct Window.
            InitializeComponent();
            // Initialize the defaults strings.
            m_strDefaultTitle = this.Title;
            // Default to loop for animations from beginning to end.
            m_bAutoRepeatAnimation = true;
            // Allow internal modification of UI.
            m_bIgnoreCurrentTimeChange = false;
            m_bIgnoreCurrentCameraChange = false;
            // No SplashWindow active by default.
            m_wndActiveSplashScreen = null;
            m_strOpenFilename = "";
            // No loaded scene.
            m_geomLastSelected = null;
            m_matLastSelectionMaterial = null;
            m_shpLastSelected = null;
            m_brLastSelectionBrush = null;
            m_nPumpCount = 0;
            m_bIsUIBusy = false;
            m_eLoadStatus = LoadStatus.Done;

            // One shared red material and brush mark whatever is selected. Originals are saved in
            // the LastSelection fields before being replaced.
            m_matCustomSelectionMaterial = new DiffuseMaterial(Brushes.Red);
            m_brCustomSelectionBrush = Brushes.Red;

            // Clear storyboard list.
            m_listStoryboards = new List<Storyboard>();
            // Connect to load event to main window size as needed.
            this.Loaded += new RoutedEventHandler(OnLoaded);
            // Set callbacks back to main window.
            this.tmlTimeLine.OwnerWindow = this;
            this.vpuViewPortUI.OwnerWindow = this;
        }

        /// <summary>
        /// Restore original window state and positions (if available).
        /// </summary>
        public void RestoreWindowState()
        {
            // Restore the window state, and (if not maximized), its size and position.
            WindowState = Options.WindowState;
            // Size and position are applied only in the Normal state. OnClosing saves them only in
            // that state too, so a window closed maximized keeps the bounds from its last Normal
            // session.
            if (WindowState == WindowState.Normal)
            {
                Left = Options.WindowLeft;
                Top = Options.WindowTop;
                Width = Options.WindowWidth;
                Height = Options.WindowHeight;
            }
        }

        /// <summary>
        /// Load the size of the Hierarchy Tree View Window from Reg settings.
        /// </summary>
        private void LoadTreeViewSize()
        {
            cdfTreeView.Width = new GridLength(Options.HierarchyTreeWidth);
        }

        /// <summary>
        /// Set the size of current text box based upon size needed.
        /// </summary>
        private void SetCurrentTimeSize()
        {
            // Create dummy typeface based upon current.
            Typeface face = new Typeface(
                FontFamily, FontStyle, FontWeight, FontStretch
            );

            // Fit based upon width needed to editing the txtCurrentTime.
            FormattedText text = new FormattedText(
                " 00:00:00.000000000 ",
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, face, FontSize, Brushes.White
            );
            // Needs to fit in both, the current time box.
            txtCurrentTime.MinWidth = txtCurrentTime.MaxWidth = text.Width;
            // Initialize with default time.
            txtCurrentTime.Text = FormatTimeSpan(new TimeSpan(0L));
        }

        /// <summary>
        /// Resets the CboStoryboard list for the scene and selects the first item.
        /// </summary>
        void RefreshStoryboardsCombo()
        {
            // Remove all combo items first.
            cboStoryboards.Items.Clear();

            // Unlink the timeline control from scene.
            tmlTimeLine.Storyboard = null;

            // Add named storyboards to combo.
            // Bind to first animation by default.
            ComboBoxItem itemNew;
            foreach (var storyBoard in m_listStoryboards)
            {
                // Add name to combo.
                itemNew = new ComboBoxItem();
                // Combo positions match m_listStoryboards positions, because items are added in
                // list order. OnSelectedChangedStoryboards relies on this when it indexes the list
                // by SelectedIndex.
                if (storyBoard.Name == null)
                {
                    // The number is the 1-based position this item will take. For example, an
                    // unnamed third storyboard shows as "Storyboard 3", even if the first two are
                    // named.
                    itemNew.Content = "Storyboard " +
                        (cboStoryboards.Items.Count + 1).ToString();
                }
                else
                {
                    itemNew.Content = storyBoard.Name;
                }
                cboStoryboards.Items.Add(itemNew);
            }
            // Enable combo if needed and bind to first item found.
            if (cboStoryboards.Items.Count > 0)
            {
                cboStoryboards.IsEnabled = true;
            }
            else
            {
                cboStoryboards.Items.Add("<No Animation Available>");
                cboStoryboards.IsEnabled = false;
            }
            // There is always at least one item here, either a storyboard or the placeholder, so
            // Items[0] is valid. Selecting it raises OnSelectedChangedStoryboards, which binds the
            // first storyboard or unlinks the timeline.
            cboStoryboards.SelectedItem = cboStoryboards.Items[0];
        }

        /// <summary>
        /// Refreshes the UI for the select tool mode.
        /// </summary>
        void UpdateOptionsUI()
        {
            mnuOptionsHighlightSelection.IsChecked
                = Options.HighlightSelection;
            mnuOptionsFileAssociationsMsDefaultViewer.IsEnabled =
                FileExtensions.DoesRegistryKeyExist(
                    Registry.ClassesRoot, "Windows.XamlDocument");
            mnuOptionsFileAssociationsCheckDefaultViewer.IsChecked
                = Options.CheckDefaultViewerOnStartup;
        }

        /// <summary>
        /// Refreshes the UI for the current tool mode and whether a scene is loaded.
        /// </summary>
        void UpdateToolModeUI()
        {
            // Enable or disable buttons.
            if (m_storyboardContainer == null)
            {
                // Disable buttons without a loaded storyboard container.
                // The storyboard is used by the FitCamtoScene method.
                btnTranslate.IsEnabled = false;
                btnRotate.IsEnabled = false;
                btnScale.IsEnabled = false;
                // The camera combo is not re-enabled here. EnumerateSceneCameras turns it on when
                // a scene with a Viewport3D loads.
                cboCameras.IsEnabled = false;
            }
            else
            {
                // Otherwise turn buttons back on.
                btnTranslate.IsEnabled = true;
                btnRotate.IsEnabled = true;
                btnScale.IsEnabled = true;
            }

            // Update wireframe toggle to the current viewport state.
            // The wireframe mode does not work with animations.
            if (vpuViewPortUI != null)
            {
                mnuViewWireframe.IsEnabled = (vpuViewPortUI.ChildViewPort != null);
                mnuViewWireframe.IsChecked = vpuViewPortUI.WireFrameMode;
                mnuViewSource.IsEnabled = (m_strOpenFilename.Length > 0);
                // Zooming needs a selection with 3D bounds, so this is re-evaluated on every tool
                // mode or hierarchy selection change.
                btnZoomCameraToSelection.IsEnabled = 
                    GetSelectedObjectBounds() != Rect3D.Empty;
            }
            else
            {
                mnuViewWireframe.IsEnabled = false;
                mnuViewSource.IsEnabled = false;
                btnZoomCameraToSelection.IsEnabled = false;
            }
        }

        /// <summary>
        /// Refreshes the UI for the current animation state.
        /// </summary>
        void UpdateAnimationUI()
        {
            TimeSpan? currentTime = null;
            Storyboard storyboard = tmlTimeLine.Storyboard;
            // A storyboard GetCurrentTime reports as null, whether stopped, never begun, or
            // non-interactive, disables every transport control. It also resets the time box to
            // zero.
            if (storyboard != null && !IsNonInteractiveStoryBoard(storyboard))
            {
                storyboard.GetCurrentState(m_storyboardContainer);
                currentTime = storyboard.GetCurrentTime(m_storyboardContainer);
            }
            if (currentTime == null)
            {
                // Disable buttons without a loaded storyboard container.
                // The storyboard is used by the FitCamtoScene method.
                btnAnimateStart.IsEnabled = false;
                btnAnimateBack.IsEnabled = false;
                btnAnimatePlay.IsEnabled = false;
                btnAnimatePlay.Visibility = Visibility.Visible;
                btnAnimatePause.IsEnabled = false;
                btnAnimatePause.Visibility = Visibility.Hidden;
                btnAnimateForward.IsEnabled = false;
                btnAnimateEnd.IsEnabled = false;
                // Time line.
                txtCurrentTime.IsEnabled = false;
                txtCurrentTime.Text = FormatTimeSpan(new TimeSpan(0L));
            }
            else
            {
                btnAnimateStart.IsEnabled = true;
                btnAnimateBack.IsEnabled = true;
                btnAnimateForward.IsEnabled = true;
                btnAnimateEnd.IsEnabled = true;
                btnAnimatePlay.IsEnabled = true;
                btnAnimatePause.IsEnabled = true;
                // Check whether running and update visibility.
                if (storyboard.GetIsPaused(m_storyboardContainer))
                {
                    // Let the user push play button to resume.
                    btnAnimatePlay.Visibility = Visibility.Visible;
                    btnAnimatePause.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Let the user push the pause button.
                    btnAnimatePause.Visibility = Visibility.Visible;
                    btnAnimatePlay.Visibility = Visibility.Hidden;
                }
                // Set the formatted current time.
                txtCurrentTime.IsEnabled = true;
                txtCurrentTime.Text = FormatTimeSpan(currentTime);
            }
            // Save Snapshot only works with loaded scene.
            mnuSaveSnapshot.IsEnabled = (m_storyboardContainer != null);
            // Keep camera UI updated to camera movements, etc.
            UpdateCameraUI();
        }

        /// <summary>
        /// Shows the position, look-at point and up direction of the 3D scene's camera in the
        /// status bar, or clears them without a 3D scene.
        /// </summary>
        internal void UpdateCameraUI()
        {
            ProjectionCamera camera = null;
            if (vpuViewPortUI.ChildViewPort != null)
            {
                camera = vpuViewPortUI.ChildViewPort.Camera as ProjectionCamera;
            }
            if (camera != null)
            {
                // Look At adds LookDirection to Position, so the point depends on the direction's
                // length. Position (0,0,5) with LookDirection (0,0,-5) shows 0,0,0, and with
                // (0,0,-1) it shows 0,0,4.
                lblCameraPos.Text = "Position: " + FormatPoint3D(camera.Position);
                // The look-at point is the one CameraManip orbits about.
                lblCameraLookAt.Text = "Look At: " +
                    FormatPoint3D(camera.Position + camera.LookDirection);
                lblCameraUpDir.Text = "Up: " + FormatVector3D(camera.UpDirection);
            }
            else
            {
                lblCameraPos.Text = "";
                lblCameraLookAt.Text = "";
                lblCameraUpDir.Text = "";
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Issues after main window loads and stabilizes.
        /// </summary>
        private void OnLoaded(object Sender, RoutedEventArgs args)
        {
            // Load saved size of Hierarchy Tree View.
            LoadTreeViewSize();
            // Apply the saved Hierarchy setting to the menu and the tree.
            mnuViewHierarchy.IsChecked = Options.ViewHierarchy;
            UpdateHierarchyVisible();
            // Resize the current times box.
            SetCurrentTimeSize();
            // Reset the animation combo box.
            RefreshStoryboardsCombo();
            // Refresh the options UI.
            UpdateOptionsUI();
            // Refresh the UI for tool modes.
            UpdateToolModeUI();
            // Update the animation UI.
            UpdateAnimationUI();
        }

        /// <summary>
        /// Allows the viewer to close based upon the Busy state. 
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Cancel if still busy loading scene.
            if (m_bIsUIBusy)
            {
                // Skip requests until finished loading.
                e.Cancel = true;
                return;
            }
            // Save the Window state and size for next startup.
            Options.WindowState = this.WindowState;
            // These are stored only when not minimized or maximized, so the saved bounds always
            // describe a restorable window.
            if (WindowState == WindowState.Normal)
            {
                Options.WindowLeft = Left;
                Options.WindowTop = Top;
                Options.WindowWidth = Width;
                Options.WindowHeight = Height;
            }

            // Shutdown the application.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Wireframe mode is switched off while loading and set back afterwards. The paused
        /// storyboard is not resumed.
        /// </summary>
        private void OnClickFileOpen(object Sender, RoutedEventArgs args)
        {
            // Pause without wireframe.
            bool bWireFrame = vpuViewPortUI.WireFrameMode;
            vpuViewPortUI.WireFrameMode = false;
            // Pause while selecting the file to load.
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                storyBoard.Pause(m_storyboardContainer);
            }
            OpenFileDialog dlg = new OpenFileDialog();  // filters	
            dlg.Filter = "Xaml files (*.xaml)|*.xaml" +	// xaml
                "|All Files (*.*)|*.*";         // everything		
            dlg.CheckFileExists = true;
            dlg.InitialDirectory = Options.DefaultPath;
            bool? bSetSuccess = dlg.ShowDialog(this);
            // The default folder follows any file that was picked, even when it then fails to
            // load.
            if (bSetSuccess == true)
            {
                // Load the scene.
                LoadScene(dlg.FileName);
                // Update to new file directory.
                Options.DefaultPath = System.IO.Path.GetDirectoryName(dlg.FileName);
            }
            // Restore play state.
            vpuViewPortUI.WireFrameMode = bWireFrame;

            UpdateToolModeUI();
        }

        private void OnClickFileSaveSnapshot(object Sender, RoutedEventArgs args)
        {
            // Pause while selecting the file to load.
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                storyBoard.Pause(m_storyboardContainer);
            }
            // Ask user to pick file.
            // Must run dialog on same thread as the main Window.
            // Otherwise modal activation issues occur.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter =
                "Portable Network Graphics Files (*.png)|*.png" +
                "|Joint Photographics Experts Group Files (*.jpg)|*.jpg" +
                "|Tagged Image File Format Files (*.tif)|*.tif" +
                "|Windows Bitmap Files (*.bmp)|*.bmp";
            dlg.CheckPathExists = true;
            dlg.OverwritePrompt = true;
            bool? bSetSuccess = dlg.ShowDialog(this);
            if (bSetSuccess == true)
            {
                // Determine which format was selected.
                string strFormat = "";
                // FilterIndex is 1-based, and the cases follow the order of the filter string. The
                // format names must match the keys in GetFormatBitmapEncoder. An index outside 1
                // to 4 leaves an empty format, and nothing is saved.
                switch (dlg.FilterIndex)
                {
                    case 1: strFormat = "PNG"; break;
                    case 2: strFormat = "JPG"; break;
                    case 3: strFormat = "TIF"; break;
                    case 4: strFormat = "BMP"; break;
                }
                // Save the scene.
                SaveSceneSnapshot(dlg.FileName, strFormat);
            }
        }

        private void OnCheckedTranslate(object Sender, RoutedEventArgs args)
        {
            if (vpuViewPortUI != null)
            {
                vpuViewPortUI.ToolMode = ToolMode.Translate;
                UpdateToolModeUI();
            }
        }

        private void OnCheckedRotate(object Sender, RoutedEventArgs args)
        {
            if (vpuViewPortUI != null)
            {
                vpuViewPortUI.ToolMode = ToolMode.Rotate;
                UpdateToolModeUI();
            }
        }

        private void OnCheckedScale(object Sender, RoutedEventArgs args)
        {
            if (vpuViewPortUI != null)
            {
                vpuViewPortUI.ToolMode = ToolMode.Scale;
                UpdateToolModeUI();
            }
        }

        private void OnSelectedChangedCameras(object Sender, RoutedEventArgs args)
        {
            // Check that GUI is not adjusting itself.
            if (m_bIgnoreCurrentCameraChange || (m_listCameras == null))
            {
                return;
            }

            // Set the new viewport camera.
            if (cboCameras.SelectedIndex > -1)
            {
                // The list entry object itself becomes the viewport camera, so later changes to
                // the viewport's camera act on that entry. Choosing entry 1 puts the scene's
                // original camera back in use.
                vpuViewPortUI.ChildViewPort.Camera =
                    m_listCameras[cboCameras.SelectedIndex].Value;

                vpuViewPortUI.UpdateCamera();

                UpdateCameraUI();
            }
        }

        /// <summary>
        /// Reset to first keyframe.
        /// </summary>
        private void OnClickAnimateStart(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                TimeSpan? currentTime = storyBoard.GetCurrentTime(m_storyboardContainer);
                // The check compares against StartTime, but the seek below always goes to time 0.
                if (currentTime != null)
                {
                    // Skip if already there.
                    if (currentTime == tmlTimeLine.StartTime)
                    {
                        return;
                    }
                }

                // Move to start time.
                storyBoard.Seek(m_storyboardContainer,
                    new TimeSpan(0L), TimeSeekOrigin.BeginTime);
            }
        }

        /// <summary>
        /// Go back one keyframe.
        /// </summary>
        private void OnClickAnimateBack(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                TimeSpan? currentTime = storyBoard.GetCurrentTime(m_storyboardContainer);
                if (currentTime != null)
                {
                    // Calculate one step back.
                    TimeSpan? targetTime = currentTime - tmlTimeLine.SingleSnapDuration;
                    // The step back is clamped at StartTime. With the current time at 0.3 s, a
                    // snap step of 0.5 s and a start of 0, the target becomes 0. If the current
                    // time is already 0, nothing happens.
                    if (targetTime < tmlTimeLine.StartTime)
                    {
                        targetTime = tmlTimeLine.StartTime;
                        // Skip if already there.
                        if (currentTime == targetTime)
                        {
                            return;
                        }
                    }
                    // Move to start time.
                    storyBoard.Seek(m_storyboardContainer,
                        targetTime.Value, TimeSeekOrigin.BeginTime);
                }
            }

        }

        /// <summary>
        /// Play animation.
        /// </summary>
        private void OnClickAnimatePlay(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                TimeSpan? currentTime = storyBoard.GetCurrentTime(m_storyboardContainer);
                // Playing from the end first rewinds to 0, so Play restarts a finished pass
                // instead of doing nothing.
                if (currentTime != null)
                {
                    // Skip if at end of play.
                    if (currentTime == tmlTimeLine.EndTime)
                    {
                        // Seek to first frame.
                        storyBoard.Seek(m_storyboardContainer,
                            new TimeSpan(0L), TimeSeekOrigin.BeginTime);
                    }
                }
                // Check whether running and update visibility.
                if (storyBoard.GetIsPaused(m_storyboardContainer))
                {
                    // Resume only applies while paused. A storyboard that is already running is
                    // left alone.
                    storyBoard.Resume(m_storyboardContainer);
                }
            }
        }

        /// <summary>
        /// Pause animation.
        /// </summary>
        private void OnClickAnimatePause(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                // Check whether running and update visibility.
                if (!storyBoard.GetIsPaused(m_storyboardContainer))
                {
                    storyBoard.Pause(m_storyboardContainer);
                }
            }
        }

        /// <summary>
        /// Go to next key frame.
        /// </summary>
        private void OnClickAnimateForward(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                TimeSpan? currentTime = storyBoard.GetCurrentTime(m_storyboardContainer);
                if (currentTime != null)
                {
                    // Calculate one step forward.
                    TimeSpan? targetTime = currentTime + tmlTimeLine.SingleSnapDuration;
                    // The step forward is clamped at EndTime. A press at the end returns without
                    // seeking.
                    if (targetTime > tmlTimeLine.EndTime)
                    {
                        targetTime = tmlTimeLine.EndTime;
                        // Skip if already there.
                        if (currentTime == targetTime)
                        {
                            return;
                        }
                    }
                    // Move to target time.
                    storyBoard.Seek(m_storyboardContainer,
                        targetTime.Value, TimeSeekOrigin.BeginTime);
                }
            }

        }

        /// <summary>
        /// Skip to end of animation.
        /// </summary>
        private void OnClickAnimateEnd(object Sender, RoutedEventArgs args)
        {
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                TimeSpan? currentTime = storyBoard.GetCurrentTime(m_storyboardContainer);
                if (currentTime != null)
                {
                    // Skip if already there.
                    if (currentTime == tmlTimeLine.EndTime)
                    {
                        return;
                    }
                }

                // Move to the end time.
                storyBoard.Seek(m_storyboardContainer,
                    tmlTimeLine.EndTime.Value, TimeSeekOrigin.BeginTime);
            }
        }

        /// <summary>
        /// Handles the key presses bfore and after other boxes.
        /// </summary>
        private void OnKeyDownCurrentTime(object Sender, RoutedEventArgs args)
        {
            // Check for input event type.
            KeyEventArgs keyArgs = args as KeyEventArgs;

            // Check if escaped original text.
            if (keyArgs.Key == Key.Escape)
            {
                // Get the current time.
                TimeSpan? currentTime =
                    tmlTimeLine.Storyboard.GetCurrentTime(m_storyboardContainer);
                // Clear any text error.
                if (currentTime == null)
                {
                    currentTime = new TimeSpan(0L);
                }
                // Restore the formatted version of the text.
                txtCurrentTime.Text = FormatTimeSpan(currentTime);
                // Focus moves to the window so the time box gives up keyboard focus after Escape.
                this.Focus();
                return;
            }
            // Check if time needs to be set as new.
            else if (keyArgs.Key == Key.Return)
            {
                TimeSpan? currentTime = null;
                // TimeSpan.Parse follows the current culture. "00:00:02.5" gives 2.5 seconds, and
                // text that fails to parse leaves the value null.
                try
                {
                    // Attempt to set new time value.
                    currentTime = TimeSpan.Parse(txtCurrentTime.Text);
                }
                catch (Exception)
                {
                }
                // Check for valid formatting.
                if (currentTime == null)
                {
                    // On bad input, the box is refilled from the storyboard's actual time,
                    // discarding what was typed.
                    currentTime = tmlTimeLine.Storyboard.GetCurrentTime(m_storyboardContainer);
                    txtCurrentTime.Text = FormatTimeSpan(currentTime);
                }
                else
                {
                    // Clip new time to specific range.
                    if (currentTime < tmlTimeLine.StartTime)
                    {
                        // Typed times are clamped to the timeline's range. With an EndTime of 5
                        // seconds, "00:10:00" seeks to 0:00:05.
                        currentTime = tmlTimeLine.StartTime;
                    }
                    else if (currentTime > tmlTimeLine.EndTime)
                    {
                        currentTime = tmlTimeLine.EndTime;
                    }
                    // Set the new storyboard time and return focus to window.
                    tmlTimeLine.Storyboard.Seek(m_storyboardContainer,
                        currentTime.Value, TimeSeekOrigin.BeginTime); 
                }
                // Clear the focus.
                this.Focus();
            }
        }

        /// <summary>
        /// Exits the viewer checking the busy state and task pump first.
        /// </summary>
        private void OnClickFileExit(object Sender, RoutedEventArgs args)
        {
            // Cancel if still busy loading scene.
            if (m_bIsUIBusy)
            {
                // Skip requests until finished loading.
                return;
            }
            // Request shutdown.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Lauch notepad to view current Xaml source if present.
        /// </summary>
        private void OnClickViewSource(object Sender, RoutedEventArgs args)
        {
            // Check if file loaded.
            if (m_strOpenFilename.Length > 0)
            {
                // Any failure to start the viewer is shown to the user rather than thrown.
                try
                {
                    Process.Start("notepad.exe", m_strOpenFilename);
                }
                catch (Exception e)
                {
                    ShowError("Could not open text viewer at this time.\n\n(" +
                        e.Message + ").");
                }
            }
        }

        private void OnClickViewHierarchy(object Sender, RoutedEventArgs args)
        {
            // Flip the value in the settings registry.
            Options.ViewHierarchy = !Options.ViewHierarchy;

            // Update the Hierarchy checkbox.
            mnuViewHierarchy.IsChecked = Options.ViewHierarchy;
            // Perform the work to actually hide/view it.
            UpdateHierarchyVisible();

        }

        private void OnClickViewWireframe(object Sender, RoutedEventArgs args)
        {
            // Flip the sense of wireframe mode.
            vpuViewPortUI.WireFrameMode = !vpuViewPortUI.WireFrameMode;
            // Set checkmark to match the wireframe mode.
            MenuItem mnuViewWireframe = (MenuItem)Sender;
            mnuViewWireframe.IsChecked = vpuViewPortUI.WireFrameMode;
        }

        private void OnSelectedChangedStoryboards(object Sender,
            RoutedEventArgs Args)
        {
            // Ignore when nontransient GetStoryboardsFromResources hasn't run yet.
            if (cboStoryboards.Items.Count == 0)
            {
                // Clearing the combo in RefreshStoryboardsCombo can raise this handler while it
                // holds no items. SelectedIndex would then be -1.
                return;
            }

            // Check if animation list empty.
            if (m_listStoryboards.Count == 0)
            {
                // Remove animation links.
                if (tmlTimeLine.Storyboard != null)
                {
                    tmlTimeLine.Storyboard.CurrentTimeInvalidated
                        -= OnCurrentTimeInvalidatedActiveStoryboard;
                    // With no storyboards, the selected item is the placeholder string. Index 0
                    // has no matching storyboard, so the timeline is unlinked instead.
                    tmlTimeLine.StoryboardContainer = null;
                    tmlTimeLine.Storyboard = null;
                    vpuViewPortUI.IsAnimated = false;
                }
            }
            else
            {
                // Stop current storyboard and drop its time event.
                if (tmlTimeLine.Storyboard != null)
                {
                    // The old storyboard is stopped and its handler detached before
                    // tmlTimeLine.Storyboard is replaced. Once the field is overwritten, the old
                    // instance can no longer be reached to unhook it.
                    tmlTimeLine.Storyboard.Stop(m_storyboardContainer);
                    tmlTimeLine.Storyboard.CurrentTimeInvalidated
                        -= OnCurrentTimeInvalidatedActiveStoryboard;
                }
                // Save the storyboard container (keep scene root).
                tmlTimeLine.StoryboardContainer = m_storyboardContainer;
                // Save the storyboard for future reference.
                tmlTimeLine.Storyboard = m_listStoryboards[cboStoryboards.SelectedIndex];
                // The handler is attached before BeginStoryboard so the first clock tick already
                // updates the time box. Passing true as the last argument makes the storyboard
                // controllable. Pause, Resume, Seek, Stop and GetCurrentTime with this container
                // only act on a controllable storyboard.
                vpuViewPortUI.IsAnimated = true;
                // Dynamic current time invalidation event.
                tmlTimeLine.Storyboard.CurrentTimeInvalidated
                    += OnCurrentTimeInvalidatedActiveStoryboard;
                // Begin storyboard.
                m_storyboardContainer.BeginStoryboard(tmlTimeLine.Storyboard,
                        HandoffBehavior.Compose, true);
                // Always startup with paused, independent of defined intial play mode.
                tmlTimeLine.Storyboard.Pause(m_storyboardContainer);
            }

            // Refresh UI icon text records, etc.
            UpdateAnimationUI();
        }

        private void OnClickOptionsHighlightSelection(object Sender,
            RoutedEventArgs args)
        {
            // Flip the value in the settings registry.
            Options.HighlightSelection = !Options.HighlightSelection;

            // Update the Highlight Selection checkbox.
            mnuOptionsHighlightSelection.IsChecked = Options.HighlightSelection;

            // Check if should highlight selected item in heirarchy.
            if (Options.HighlightSelection)
            {
                // Turning the option on highlights the current node as if it had just been
                // selected. Turning it off passes the node as the old value, which restores its
                // original look.
                UpdateSelectionHierarchy(null, tvwHierarchy.SelectedItem);
            }
            else
            {
                UpdateSelectionHierarchy(tvwHierarchy.SelectedItem, null);
            }
        }

        private void OnClickOptionsFileAssociationsCheckDefaultViewer(object Sender,
            RoutedEventArgs args)
        {
            // Flip the value in the settings registry.
            Options.CheckDefaultViewerOnStartup =
                !Options.CheckDefaultViewerOnStartup;

            // Update the Check Default Viewer checkbox.
            mnuOptionsFileAssociationsCheckDefaultViewer.IsChecked =
                Options.CheckDefaultViewerOnStartup;
        }

        private void OnClickOptionsFileAssociationsDraritraDefaultViewer(object Sender,
            RoutedEventArgs args)
        {
            // Check details with user first.
            if (MessageBox.Show(
                "Are you sure that you want to make the Draritra Xaml (WPF 2D and 3D) File Viewer the Default Viewer for XAML files?",
                Title, MessageBoxButton.OKCancel,
                MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Perform registry settings.
                string strImageViewerExe =
                    Assembly.GetExecutingAssembly().Location;
                // A short path has no spaces, so the executable in the command line needs no
                // quotes. The shell replaces %1 with the opened file.
                strImageViewerExe = FileExtensions.GetShortPathName(strImageViewerExe);

                // A false result is taken to mean missing rights and is reported as such.
                if (!FileExtensions.RegisterExtension(".xaml", "xamlfile",
                    "ValbeViaer", strImageViewerExe + " %1"))
                {
                    MessageBox.Show(
                        "You must be running as an Administrator in order to " +
                        "change Default Viewer preferences.",
                        "Draritra Xaml File Viewer",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnClickOptionsFileAssociationsMsDefaultViewer(object Sender,
            RoutedEventArgs args)
        {
            // Check details with user first.
            if (MessageBox.Show(
                "Are you sure that you want to make the Microsoft Presentation Host the Default Viewer for XAML files?",
                Title, MessageBoxButton.OKCancel,
                MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                if (!FileExtensions.RegisterExtension(".xaml", "Windows.XamlDocument"))
                {
                    MessageBox.Show(
                        "You must be running as an Administrator in order to " +
                        "change Default Viewer preferences.",
                        "Draritra Xaml File Viewer",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        private void OnClickHelpAbout(object Sender, RoutedEventArgs args)
        {
            AboutWindow okAboutWindow = new AboutWindow();
            okAboutWindow.Owner = this;
            okAboutWindow.ShowDialog();
        }

        private void OnCurrentTimeInvalidatedActiveStoryboard(object Sender,
            EventArgs args)
        {
            // Check that GUI is not adjusting itself.
            if (m_bIgnoreCurrentTimeChange)
            {
                return;
            }
            // The flag is raised before Stop and Begin below. Those calls can invalidate the
            // clock's time again while this handler runs, and the nested calls return at once
            // instead of recursing.
            m_bIgnoreCurrentTimeChange = true;

            // The main GUI needs to adjust to the latest sliding time.
            Clock clock = Sender as Clock;

            // Set the time box in the GUI.
            if (clock.CurrentTime.HasValue)
            {
                // Check if time elapsed and needs to be restarted.
                if (!tmlTimeLine.Storyboard.GetIsPaused(m_storyboardContainer))
                {
                    // Looping is done here rather than by the storyboard.
                    // ResetAllStoryboardForeverDurations turns Forever repeats into a single pass,
                    // and the restart happens once the clock reaches the timeline's Duration while
                    // playing.
                    if (clock.CurrentTime >= tmlTimeLine.Duration)
                    {
                        // Reset the time ine.
                        tmlTimeLine.Storyboard.Stop(m_storyboardContainer);

                        // Check if repeating animation.
                        if (m_bAutoRepeatAnimation)
                        {
                            // SnapshotAndReplace restarts from time 0 and replaces the stopped
                            // clocks. When auto-repeat is off, the storyboard stays stopped and
                            // GetCurrentTime then gives null.
                            tmlTimeLine.Storyboard.Begin(m_storyboardContainer,
                                HandoffBehavior.SnapshotAndReplace, true);
                        }
                    }
                }
                // Remember to set the new formatted time text.
                txtCurrentTime.Text = FormatTimeSpan(clock.CurrentTime);
            }
            else
            {
                // Clear time field.
                txtCurrentTime.Text = FormatTimeSpan(new TimeSpan(0L));
            }

            // Update te wire frame mode with latest animation xform.
            vpuViewPortUI.CurrentTimeChanged();

            // Refresh UI icon text records, etc.
            UpdateAnimationUI();

            // Restore flag after the adjustments are finished.
            m_bIgnoreCurrentTimeChange = false;
        }

        /// <summary>
        /// Handles the highlighting of selected hierarchy branch in the 3D viewer.
        /// </summary>
        private void OnSelectedItemChangedHierarchy(object sender,
            RoutedPropertyChangedEventArgs<object> args)
        {
            // Highlight the relevant selection if needed.
            if (Options.HighlightSelection)
            {
                UpdateSelectionHierarchy(args.OldValue, args.NewValue);
            }

            // Enable interactive tools for the model if needed.
            UpdateToolModeUI();
        }

        /// <summary>
        /// Move Camera to selection.
        /// </summary>
        private void OnClickZoomCameraToSelection(object Sender, RoutedEventArgs args)
        {
            // Move camera.
            ZoomCameraToSelection();
        }

        /// <summary>
        /// Launch browser to site.
        /// </summary>
        private void OnDraritraLinkRequestNavigate(object Sender, EventArgs args)
        {
            try
            {
                Process.Start("http://www.draritra.example/conv/exp_xaml.htm");
            }
            catch (Exception e)
            {
                ShowError("Could not open browser instance at this time.\n\n(" +
                    e.Message + ").");
            }
        }

        #endregion
        #region Private Processing Methods
        // Load Viewport3D from Xaml file
        private bool LoadViewportFromXaml(string Filename)
        {
            // Prevent reentrant disk access while in loop-- in form of UI.
            EnableMainUI(false);

            // User friendly message.
            m_eLoadStatus = LoadStatus.LoadingXaml;
            // The UI is disabled before this first forced pump. Messages processed during the load
            // then cannot start a second load or act on the scene being torn down.
            PumpMessages(true);

            // Reset the viewport from last selection.
            if (m_storyboardContainer != null)
            {
                // Cleanup last animation if present.
                if (tmlTimeLine.Storyboard != null)
                {
                    tmlTimeLine.Storyboard.Stop(m_storyboardContainer);
                    tmlTimeLine.Storyboard.CurrentTimeInvalidated
                        -= OnCurrentTimeInvalidatedActiveStoryboard;
                    tmlTimeLine.Storyboard = null;
                }
                // The previous scene is torn down only if it had a container. The camera list,
                // element names and hierarchy below are cleared on every load.
                m_listStoryboards.Clear();
                vpuViewPortUI.IsAnimated = false;

                // Cleanup last scene.
                vpuViewPortUI.ChildViewPort = null;
                // m_strOpenFilename is emptied here and set again only at the end of a successful
                // load. View Source is therefore disabled for a scene that failed to load.
                vpuViewPortUI.ChildElement = null;
                this.m_storyboardContainer = null;
                m_strOpenFilename = "";
            }

            // Cleanup cameras list.
            ClearCamerasList();
            // Clearn element names.
            ClearElementNames();
            // Clean hierarchy items.
            ClearHierarchyNodes();

            // Add the timer for doing messages.
            AutoResetEvent msgsWaitHandle = new AutoResetEvent(false);
            TimerCallback msgsTimeCallback = new TimerCallback(OnTimerMessagePump);
            // The status must be ExternalThread before the timer starts. Timer-driven pumps then
            // keep the "Loading Scene... " text set above instead of replacing it.
            m_eLoadStatus = LoadStatus.ExternalThread;
            // The first tick comes after 1000 ms, then one every 500 ms, until the timer is
            // disposed after the load.
            Timer msgsTimer = new Timer(msgsTimeCallback, msgsWaitHandle, 1000, 500);

            // Load Xaml from file.
            bool bLoadSuccess = false;
            object rootElement = null;
            XmlTextReader textReader = null;
            try
            {
                textReader = new XmlTextReader(Filename);
                // Do not resolve external entities.
                textReader.XmlResolver = null;
                // Use Xaml loader, not System toplevel XmlReader.
                rootElement = System.Windows.Markup.XamlReader.Load(textReader);
                bLoadSuccess = true;
            }
            catch (Exception e)
            {
                // Report problem to user.
                ShowError("The file '" + Filename +
                    "' does not appear to contain well formed Xaml and could not be loaded." +
                    "\n\n(" + e.Message + ")");
            }
            finally
            {
                // Release the file, loaded or not.
                if (textReader != null) textReader.Close();
            }

            // Complete and dispose of extra message pump.
            msgsTimer.Dispose();

            // A parse failure has already been reported in the catch block. Here the UI only needs
            // to be re-enabled.
            if (bLoadSuccess == false)
            {
                EnableMainUI(true);
                return (false);
            }

            // Only UIElement or Model3D roots are shown. A root such as a bare resource dictionary
            // is rejected, and the UI is re-enabled before the error box appears.
            if (!(rootElement is UIElement) && !(rootElement is Model3D))
            {
                EnableMainUI(true);
                ShowError("The file '" + Filename + 
                    "' does not appear to contain any viewable 2D or 3D WPF content.");
                return (false);
            }

            // Increment the scene progress for viewport found.
            SetProgressCount(1);

            // Check for Viewport3D element in root hierarchy.
            Viewport3D viewPort3D = null;
            // A bare Model3D cannot be shown by itself, so it is wrapped in a new Viewport3D. The
            // wrapper then takes the place of the loaded root for everything that follows.
            if (rootElement is Model3D)
            {
                // Need Viewport3D around any naught Model3Ds.
                viewPort3D = CreateViewport3DForModel3D((Model3D)rootElement);

                // Replace model with the new wrapping viewport.
                rootElement = viewPort3D;
            }
            else
            {
                // Return Viewport in Xaml or null if not present.
                viewPort3D = FindViewport3DElement(rootElement);
            }

            // Check for Viewport3D found successfully.
            if (viewPort3D != null)
            {
                // Remove maximum dimension so window is not small.
                viewPort3D.MaxWidth = double.PositiveInfinity;
                // When a Viewport3D is found inside 2D content, that viewport, not the root,
                // becomes the storyboard container. Storyboards begin against it, and snapshots
                // render only it.
                viewPort3D.MaxHeight = double.PositiveInfinity;
                // Make sure there are lights in the scene.
                CheckAmbientLight(viewPort3D);
                // Save the element as the new storyboard container.
                m_storyboardContainer = viewPort3D;
            }
            // Check the element since some 2D content is not inside a Grid.
            else if (rootElement is FrameworkElement)
            {
                // Save the container for animations.
                m_storyboardContainer = (FrameworkElement)rootElement;
                // Remove maximum dimension so window is not small.
                m_storyboardContainer.MaxWidth = double.PositiveInfinity;
                m_storyboardContainer.MaxHeight = double.PositiveInfinity;
            }

            // Attempt to load the element names map.
            LoadElementNames(Filename);
            // Increment the progress bar.
            SetProgressCount(2);

            // With a null viewport, this clears and disables the camera combo, so 2D scenes have
            // no camera choice.
            EnumerateSceneCameras(viewPort3D);
            // Increment the progress bar.
            SetProgressCount(3);

            // Hide the watermark.
            this.imgWatermark.Source = null;
            // Set for viewing.
            vpuViewPortUI.ChildViewPort = viewPort3D;
            // By this point rootElement is a UIElement. A Model3D root was replaced by its
            // wrapping Viewport3D, and anything else that is not a UIElement was rejected above.
            vpuViewPortUI.ChildElement = (UIElement)rootElement;
            // The combo already holds the cameras from EnumerateSceneCameras. Setting
            // SelectedIndex raises OnSelectedChangedCameras, which installs the auto-fit camera
            // before it is fitted to the scene.
            if (viewPort3D != null)
            {
                // Bind the camera to first in list.
                this.cboCameras.SelectedIndex = 0;
                // Fit newly selected content to viewport.
                vpuViewPortUI.FitCameraToExtents();
            }

            // Increment the scene progress for camera fit.
            SetProgressCount(4);

            // Check for animations in resources.
            bool bFoundTopLevelStoryboards = 
                GetStoryboardsFromResources(rootElement);
            // Increment the scene progress for storyboard.
            SetProgressCount(5);

            // Attemp to find xaml triggers as well.
            KillStoryboardTriggers(rootElement, !bFoundTopLevelStoryboards);

            // Reset any forever durations; WPF can hang on write with them.
            ResetAllStoryboardForeverDurations();

            // Increment the scene progress for storyboard.
            SetProgressCount(6);

            // Need to add root tree view.
            AddTopLevelHierarchyNodes();

            // Increment the scene progress for last time.
            SetProgressCount(7);

            // Save opened Xaml file name. 
            m_strOpenFilename = Filename;

            // Re-enable user input.
            EnableMainUI(true);

            // The result is true only when a storyboard container was set. Only then does
            // LoadScene change the title and rebuild the storyboard combo.
            return (m_storyboardContainer != null);
        }

        /// <summary>
        /// The timer raises this on a thread-pool thread. It only queues a forced pump to the
        /// window's dispatcher, because PumpMessages touches controls that belong to the UI thread.
        /// </summary>
        public void OnTimerMessagePump(object stateInfo)
        {
            // The timer calls from a pool thread, so the pump is handed to the UI thread that
            // owns the controls.
            Dispatcher.BeginInvoke(new Action<bool>(PumpMessages), true);
        }

        /// <summary>
        /// Free all the element names, if there are stale ones.
        /// </summary>
        private void ClearElementNames()
        {
            // Clear stale content.
            if (m_mapElementNames != null)
            {
                m_mapElementNames.Clear();
                m_mapElementNames = null;
            }
        }

        /// <summary>
        /// Reloads the xaml and parses the Xml to find Name attributes
        /// </summary>
        private void LoadElementNames(string Filename)
        {
            // The names come from rereading the file rather than from the live tree. Each one is
            // then matched back to a live object through FindName on the storyboard container. A
            // name FindName cannot resolve there is left out of the map.
            if (m_storyboardContainer != null)
            {
                // Xaml content can remove  the Name attributes from 
                // actual run tiem instance, so we need to reload it.
                List<string> listElementNames = new List<string>();

                // Add the timer for doing messages.
                AutoResetEvent msgsWaitHandle = new AutoResetEvent(false);
                TimerCallback msgsTimeCallback = new TimerCallback(OnTimerMessagePump);
                // The status is the same as during the scene load, so timer pumps while the file
                // is reread leave the status text unchanged.
                m_eLoadStatus = LoadStatus.ExternalThread;
                Timer msgsTimer = new Timer(msgsTimeCallback, msgsWaitHandle,
                    1000, 500);

                // Load Xaml from file.
                XmlDocument xmlDocument = new XmlDocument();
                // Do not resolve external entities.
                xmlDocument.XmlResolver = null;
                // Load the file.
                xmlDocument.Load(Filename);

                // Complete and dispose of extra message pump.
                msgsTimer.Dispose();
                msgsTimer = null;

                // The status switches only after the file is in memory. The recursive walk below
                // pumps with this status, so its label reads "Analyzing Scene Elements... ".
                m_eLoadStatus = LoadStatus.AnalysingXaml;
                // Find any Name attributes in the Xml hierarchy.
                LoadElementNames(xmlDocument, listElementNames);

                // Attempt to relist those element names in the current instance
                // of the visual tree hierarchy.
                m_mapElementNames = new HybridDictionary();
                // Match found elements in the runtime instance.
                foreach (string strName in listElementNames)
                {
                    // Check the root framework element for the named element.
                    object namedElement =
                        m_storyboardContainer.FindName(strName);
                    // Record match in the map while ignoring duplicates.
                    if (namedElement != null)
                    {
                        // When a name occurs more than once in the file, only the first match is
                        // kept. Adding the same key again to a HybridDictionary would throw.
                        if (!m_mapElementNames.Contains(strName))
                        {
                            m_mapElementNames.Add(strName, namedElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse the find to return a Name attribute if the element is currently hooked
        /// up to a living UI, e.g. don't cache the information.
        /// </summary>
        internal string LookupNameForElement(object Element)
        {
            // The search is linear and compares by reference, so only the exact live instance
            // matches. It returns an empty string when nothing matches or when no names are
            // loaded.
            if (m_mapElementNames != null)
            {
                foreach (DictionaryEntry entry in m_mapElementNames)
                {
                    if (entry.Value == Element)
                    {
                        return ((string)entry.Key);
                    }
                }
            }
            return ("");
        }

        /// Recursively load element names using the Name properties in
        /// the raw Xaml.
        private void LoadElementNames(XmlNode node,
            List<string> listElementNames)
        {
            // This is an unforced pump, so on a large document only about one node in eleven
            // processes messages.
            PumpMessages(false);
            // Check for existing mappings and attributes.
            XmlAttributeCollection xmlAttributes = node.Attributes;
            if (xmlAttributes != null)
            {
                if (xmlAttributes.Count > 0)
                {
                    // Check for x:Name attribute type name.
                    XmlNode xamlNodeName = xmlAttributes.GetNamedItem("x:Name");
                    // Only one name is taken per node, in this order: x:Name, Name, x:Key, then
                    // Key. Lookup is by qualified name, so the prefixed checks match only
                    // attributes written with the "x" prefix.
                    if (xamlNodeName != null)
                    {
                        // Add new element name to the list.
                        listElementNames.Add(xamlNodeName.Value);
                    }
                    else
                    {
                        // Check for Name attribute type name.
                        xamlNodeName = xmlAttributes.GetNamedItem("Name");
                        if (xamlNodeName != null)
                        {
                            // Add new element name to the list.
                            listElementNames.Add(xamlNodeName.Value);
                        }
                        else
                        {
                            // Check for x:key attribute type name.
                            xamlNodeName = xmlAttributes.GetNamedItem("x:Key");
                            if (xamlNodeName != null)
                            {
                                // Add new element name to the list.
                                listElementNames.Add(xamlNodeName.Value);
                            }
                            else
                            {
                                // Check for Key attribute type name.
                                xamlNodeName = xmlAttributes.GetNamedItem("Key");
                                if (xamlNodeName != null)
                                {
                                    // Add new element name to the list.
                                    listElementNames.Add(xamlNodeName.Value);
                                }
                            }
                        }
                    }
                }
            }

            // Recursively check children.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // Recurse into children nodes.
                LoadElementNames(childNode, listElementNames);
            }
        }

        /// <summary>
        /// Walk all the children nodes to find Viewport3D element.
        /// </summary>
        private Viewport3D FindViewport3DElement(object rootElement)
        {
            // Handle time critical processing.
            PumpMessages(false);

            // The search is depth-first and the first Viewport3D found wins. Items that are not
            // FrameworkElements, such as plain data items in an ItemsControl, end the search on
            // that branch with null.
            if (rootElement is FrameworkElement)
            {
                // Check root element.
                if (rootElement is System.Windows.Controls.Viewport3D)
                {
                    return ((System.Windows.Controls.Viewport3D)rootElement);
                }
                else if (rootElement is System.Windows.Controls.Page)
                {
                    Page rootPage = (Page)rootElement;
                    Viewport3D child3D = FindViewport3DElement(rootPage.Content);
                    if (child3D != null)
                    {
                        return (child3D);
                    }
                }
                else if (rootElement is Panel)
                {
                    // Check for child viewports.
                    Panel rootPanel = (Panel)rootElement;
                    foreach (UIElement childElement in rootPanel.Children)
                    {
                        Viewport3D child3D = FindViewport3DElement(childElement);
                        if (child3D != null)
                        {
                            return (child3D);
                        }
                    }
                }
                else if (rootElement is Decorator)
                {
                    // Check for child viewports.
                    Decorator rootDecorator = (Decorator)rootElement;
                    Viewport3D child3D = FindViewport3DElement(rootDecorator.Child);
                    if (child3D != null)
                    {
                        return (child3D);
                    }
                }
                else if (rootElement is System.Windows.Controls.Control)
                {
                    if (rootElement is ContentControl)
                    {
                        // Check for child viewports.
                        ContentControl rootControl = (ContentControl)rootElement;
                        Viewport3D child3D = FindViewport3DElement(rootControl.Content);
                        if (child3D != null)
                        {
                            return (child3D);
                        }
                    }
                    else if (rootElement is ItemsControl)
                    {
                        // Check for child viewports.
                        ItemsControl rootControl = (ItemsControl)rootElement;
                        foreach (object item in rootControl.Items)
                        {
                            Viewport3D child3D = FindViewport3DElement(item);
                            if (child3D != null)
                            {
                                return (child3D);
                            }
                        }
                    }
                }
            }

            return (null);
        }

        /// <summary>
        /// Create a hosting Viewport3D to work with legacy Model3D Xaml files.
        /// </summary>
        private Viewport3D CreateViewport3DForModel3D(Model3D model)
        {
            // Setup viewport.
            Viewport3D viewPort3D = new Viewport3D();
            // Setup camera.
            PerspectiveCamera camera3D = new PerspectiveCamera();
            // A PerspectiveCamera looks down -Z by default, so from (0,0,5) it faces the origin.
            // FitCameraToExtents moves it after loading anyway.
            camera3D.Position = new Point3D(0.0, 0.0, 5.0);
            viewPort3D.Camera = camera3D;

            // Add model to viewport so the Model3D is displayed.
            ModelVisual3D modelVisual3D = new ModelVisual3D();
            viewPort3D.Children.Add(modelVisual3D);
            modelVisual3D.Content = model;

            // Add some ambient lighting.
            Model3DGroup modelGroup3D = new Model3DGroup();
            // This ambient light makes CheckAmbientLight find lighting in the second child visual,
            // so no directional lights are added to a wrapped Model3D.
            AmbientLight ambientLight = new AmbientLight(System.Windows.Media.Colors.White);
            modelGroup3D.Children.Add(ambientLight);
            ModelVisual3D ambientLightVisual3D = new ModelVisual3D();
            ambientLightVisual3D.Content = modelGroup3D;
            // Add the lighting to the viewport.
            viewPort3D.Children.Add(ambientLightVisual3D);

            return (viewPort3D);
        }

        /// <summary>
        /// Add dummy lighting when lighting missing from imported images.
        /// </summary>
        private bool CheckAmbientLight(Viewport3D viewPort3D)
        {
            // Check for lighting.
            ModelVisual3D modelVisual3DLights = null;
            // Only the viewport's direct children are examined, and only ModelVisual3Ds among
            // them. Any lit ModelVisual3D means no lights are added and the result is false.
            foreach (Visual3D visual3D in viewPort3D.Children)
            {
                // Only model visuals have lights.
                if (visual3D is ModelVisual3D)
                {
                    if (DoesModelVisual3DContainLight((ModelVisual3D)visual3D))
                    {
                        //Lighting already present.
                        return (false);
                    }
                    // Track first known model visual. Goal is to add light to it.
                    if (modelVisual3DLights == null)
                    {
                        modelVisual3DLights = (ModelVisual3D)visual3D;
                    }
                }
            }

            // Check if need to add a model visual anyway to host lighting below.
            if (modelVisual3DLights == null)
            {
                // With no ModelVisual3D at all, an empty group visual is added to carry the
                // lights. The group-content check below then always passes for it.
                modelVisual3DLights = new ModelVisual3D();
                modelVisual3DLights.Content = new Model3DGroup();
                viewPort3D.Children.Add(modelVisual3DLights);
            }
            // Check for correct content type.
            if (modelVisual3DLights.Content is Model3DGroup)
            {
                // Setup dummy style lighting.
                DirectionalLight light0 = new DirectionalLight(
                    System.Windows.Media.Colors.White, new Vector3D(1, -1, -1));
                // Both lights are white and point down and away from a camera on the +Z axis, one
                // angled from each side.
                DirectionalLight light1 = new DirectionalLight(
                    System.Windows.Media.Colors.White, new Vector3D(-1, -1, -1));

                // Get model group to add lighting.
                Model3DGroup modelGroup = (Model3DGroup)modelVisual3DLights.Content;

                // Check if need to add search lights or add lights.
                if (modelGroup.Children.Count == 0)
                {
                    // Insert dummy lights.
                    modelGroup.Children.Add(light0);
                    modelGroup.Children.Add(light1);
                }
                else
                {
                    // Insert dummy lights.
                    modelGroup.Children.Insert(0, light1);
                    // Inserting light1 and then light0 at index 0 leaves the order as light0,
                    // light1, then the group's existing children. Lights are added only when the
                    // chosen visual's content is a Model3DGroup.
                    modelGroup.Children.Insert(0, light0);
                }
            }

            return (true);
        }

        /// <summary>
        /// Check for lighting in the model visual.
        /// </summary>
        private bool DoesModelVisual3DContainLight(ModelVisual3D model)
        {
            // Only the content itself is checked when it is a Light. When it is a Model3DGroup,
            // only the group's direct children are checked, and nested groups are not searched.
            if (model.Content is Light)
            {
                return (true);
            }
            if (model.Content is Model3DGroup)
            {
                Model3DGroup modelGroup = (Model3DGroup)model.Content;
                foreach (Model3D model3D in modelGroup.Children)
                {
                    if (model3D is Light)
                    {
                        return (true);
                    }
                }
            }
            else
            {
                // Child visuals are searched only when the content is not a Model3DGroup. A group
                // without lights returns false even if child visuals carry lights.
                foreach (Visual3D childVisual3D in model.Children)
                {
                    if (childVisual3D is ModelVisual3D)
                    {
                        if (DoesModelVisual3DContainLight((ModelVisual3D)childVisual3D))
                        {
                            return (true);
                        }
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Provide a default camera for the cameras combo box.
        /// </summary>
        private bool EnumerateSceneCameras(Viewport3D viewPort3D)
        {
            // Clear any old cameras list.
            ClearCamerasList();

            // Check for null parameter.
            if (viewPort3D == null)
            {
                this.cboCameras.IsEnabled = false;
                return (false);
            }

            // Turn combo back on.
            this.cboCameras.IsEnabled = true;

            // Add the "AutoFit" camera, which is original scene camera.
            Camera autoFitCamera = viewPort3D.Camera.Clone();

            // Add item with the original Xaml camera.
            string strValidName = LookupNameForElement(viewPort3D.Camera);
            // When the scene camera has no name in the file, it is listed as "Camera1".
            if (strValidName == "")
            {
                // Apply a default name.
                strValidName = "Camera1";
            }

            // Create new list of cameras
            m_listCameras = new List<KeyValuePair<string, Camera>>();

            // Add frontmost entry with runtime AutoFit camera.
            m_listCameras.Add(new KeyValuePair<string, Camera>(
                "<Auto Fit Camera>", autoFitCamera));
            // Add next entry with projective camera.
            m_listCameras.Add(new KeyValuePair<string, Camera>(
                strValidName, viewPort3D.Camera));

            // Add named cameras to combo.
            m_bIgnoreCurrentCameraChange = true;
            // The flag keeps OnSelectedChangedCameras from acting while items are added. Combo
            // positions match m_listCameras positions, and the handler indexes the list by them.
            foreach (var cameraPair in m_listCameras)
            {
                // Add name to combo.
                cboCameras.Items.Add(cameraPair.Key);
            }
            m_bIgnoreCurrentCameraChange = false;

            // Past the null check this is always true, since exactly two entries were added. Entry
            // 0 is a clone for auto-fit, and entry 1 is the scene's own camera object, not a copy.
            return (m_listCameras.Count > 0);
        }

        /// <summary>
        /// Remove all the cameras and reset list.
        /// </summary>
        private void ClearCamerasList()
        {
            if (m_listCameras != null)
            {
                m_listCameras.Clear();
                m_listCameras = null;
            }
            // Clearing the items can raise the selection handler. The flag, together with the list
            // being null by now, makes that handler return.
            m_bIgnoreCurrentCameraChange = true;
            this.cboCameras.Items.Clear();
            m_bIgnoreCurrentCameraChange = false;
        }

        /// <summary>
        /// Walk all children nodes to find storyboard animations.
        /// </summary>
        private bool GetStoryboardsFromResources(object rootElement)
        {
            // Resources are read at every FrameworkElement reached through the same container
            // kinds as FindViewport3DElement. Elements inside other containers are not searched.
            if (rootElement is FrameworkElement)
            {
                // Check for storyboards.
                FrameworkElement root2DElement = (FrameworkElement)rootElement;
                bool bParentSomeStoryboards =
                    GetStoryboardsFromResources(root2DElement.Resources);

                // Need to check for page stuff as well.
                if (rootElement is Page)
                {
                    Page rootPage = (Page)rootElement;
                    if (GetStoryboardsFromResources(rootPage.Content))
                    {
                        return (true);
                    }
                }
                else if (rootElement is Panel)
                {
                    bool bChildrenSomeStoryboards = false;
                    Panel parent2DPanel = (Panel)rootElement;
                    foreach (UIElement childElement in parent2DPanel.Children)
                    {
                        // Check for any children.
                        if (GetStoryboardsFromResources(childElement) == true)
                        {
                            bChildrenSomeStoryboards = true;
                        }
                    }
                    if (bChildrenSomeStoryboards)
                    {
                        return (true);
                    }
                }
                else if (rootElement is Decorator)
                {
                    // Check for child viewports.
                    Decorator rootDecorator = (Decorator)rootElement;
                    if (GetStoryboardsFromResources(rootDecorator.Child))
                    {
                        return (true);
                    }
                }
                else if (rootElement is System.Windows.Controls.Control)
                {
                    if (rootElement is ContentControl)
                    {
                        // Check for child viewports.
                        ContentControl rootControl = (ContentControl)rootElement;
                        if (GetStoryboardsFromResources(rootControl.Content))
                        {
                            return (true);
                        }
                    }
                    else if (rootElement is ItemsControl)
                    {
                        // Check for child items.
                        bool bChildrenSomeStoryboards = false;
                        ItemsControl rootControl = (ItemsControl)rootElement;
                        foreach (object item in rootControl.Items)
                        {
                            // Check for any children.
                            if (GetStoryboardsFromResources(item) == true)
                            {
                                bChildrenSomeStoryboards = true;
                            }
                        }
                        if (bChildrenSomeStoryboards)
                        {
                            return (true);
                        }
                    }
                }
                return (bParentSomeStoryboards);
            }
            return (false);
        }

        /// <summary>
        /// Get teh dynamic sotryboard names from the resource dictionary.
        /// </summary>
        private bool GetStoryboardsFromResources(ResourceDictionary resources)
        {
            // Only Storyboard values are kept, and ones that IsStoryBoardEmpty rejects are
            // dropped. A storyboard reached twice is added twice.
            foreach (DictionaryEntry element in resources)
            {
                if (element.Value is Storyboard)
                {
                    // Filter out the empty useless ones.
                    if (!IsStoryBoardEmpty((Storyboard)element.Value))
                    {
                        m_listStoryboards.Add((Storyboard)element.Value);
                    }
                }
            }
            // The result reflects the whole list so far, not just this dictionary. The caller uses
            // it to decide whether trigger storyboards are needed.
            return (m_listStoryboards.Count > 0);
        }

        /// <summary>
        /// Walk all triggers to find storyboard animations.
        /// </summary>
        private bool KillStoryboardTriggers(object rootElement, bool bNeedStoryboards)
        {
            // This runs after GetStoryboardsFromResources, and the caller passes true only when no
            // resource storyboards were found. Trigger storyboards are therefore collected only as
            // a fallback, but their triggers are stripped in both cases.
            if (rootElement is FrameworkElement)
            {
                // Check for storyboards.
                FrameworkElement root2DElement = (FrameworkElement)rootElement;
                // The element's own triggers are handled first. The recursion then enters only the
                // containers FindViewport3DElement also walks: Page content, Panel children,
                // Decorator child, ContentControl content and ItemsControl items.
                bool bParentSomeTriggers = KillStoryboardTriggers(root2DElement.Triggers, bNeedStoryboards);

                // Need to check for page stuff as well.
                if (rootElement is Page)
                {
                    Page rootPage = (Page)rootElement;
                    if (KillStoryboardTriggers(rootPage.Content, bNeedStoryboards))
                    {
                        return (true);
                    }
                }
                else if (rootElement is Panel)
                {
                    bool bChildrenSomeTriggers = false;
                    Panel parent2DPanel = (Panel)rootElement;
                    foreach (UIElement childElement in parent2DPanel.Children)
                    {
                        // Check for any children.
                        if (KillStoryboardTriggers(childElement, bNeedStoryboards) == true)
                        {
                            bChildrenSomeTriggers = true;
                        }
                    }
                    if (bChildrenSomeTriggers)
                    {
                        return (true);
                    }
                }
                else if (rootElement is Decorator)
                {
                    // Check for child viewports.
                    Decorator rootDecorator = (Decorator)rootElement;
                    if (KillStoryboardTriggers(rootDecorator.Child, bNeedStoryboards))
                    {
                        return (true);
                    }
                }
                else if (rootElement is System.Windows.Controls.Control)
                {
                    if (rootElement is ContentControl)
                    {
                        // Check for child viewports.
                        ContentControl rootControl = (ContentControl)rootElement;
                        if (KillStoryboardTriggers(rootControl.Content, bNeedStoryboards))
                        {
                            return (true);
                        }
                    }
                    else if (rootElement is ItemsControl)
                    {
                        // Check for child items.
                        bool bChildrenSomeTriggers = false;
                        ItemsControl rootControl = (ItemsControl)rootElement;
                        foreach (object item in rootControl.Items)
                        {
                            // Check for any children.
                            if (KillStoryboardTriggers(item, bNeedStoryboards) == true)
                            {
                                bChildrenSomeTriggers = true;
                            }
                        }
                        if (bChildrenSomeTriggers)
                        {
                            return (true);
                        }
                    }
                }
                return (bParentSomeTriggers);
            }
            return (false);
        }

        /// <summary>
        /// Kill storyboard triggers.
        /// </summary>
        private bool KillStoryboardTriggers(TriggerCollection triggers, bool bNeedStoryboards)
        {
            // The loop runs backwards because triggers are removed during it. Removing at index i
            // only shifts entries that have already been visited.
            for (int iTrigger = triggers.Count - 1; iTrigger >=0; iTrigger--)
            {
                // Check for event trigger.
                TriggerBase triggerBase = triggers[iTrigger];
                if (triggerBase is EventTrigger)
                {
                    EventTrigger eventTrigger = (EventTrigger)triggerBase;
                    // There should only be one begin storyboard, but iterate anyway.
                    if (eventTrigger.Actions.Count > 0)
                    {
                        // Check for storyboard.
                        for (int iAction = eventTrigger.Actions.Count - 1; iAction >= 0; iAction--)
                        {
                            TriggerAction triggerAction = eventTrigger.Actions[iAction];
                            // Every EventTrigger holding a BeginStoryboard is removed, whether or
                            // not its storyboard is collected. Once bNeedStoryboards is false,
                            // these storyboards still never start on their own after loading.
                            if (triggerAction is BeginStoryboard)
                            {
                                BeginStoryboard beginBoard = (BeginStoryboard)triggerAction;

                                // Found resource-embedded storyboard animation.
                                // Filter out the empty ones that do no animation.
                                if (bNeedStoryboards && !IsStoryBoardEmpty(beginBoard.Storyboard))
                                {
                                    m_listStoryboards.Add(beginBoard.Storyboard);
                                }
                                // Killed-off the trigger because messes up animation running
                                // for some reason in WPF. Maybe there is a way to play nice,
                                // but doesn't seem so...
                                triggers.Remove(triggerBase);
                            }
                        }
                    }
                }
            }
            // The count covers everything collected so far, including storyboards from resources.
            // The result can be true for a collection that held no triggers.
            return (m_listStoryboards.Count > 0);
        }

        /// <summary>
        /// Checks for storyboards that do no animation.
        /// </summary>
        private bool IsStoryBoardEmpty(Storyboard storyBoard)
        {
            // Each child is checked in order, and the first decisive one settles the result. A
            // child with an explicit TimeSpan duration means not empty. A keyframe animation with
            // at least one key means not empty. A keyframe animation with no keys is skipped. Any
            // other timeline type means not empty. A storyboard with no children counts as empty.
            foreach (Timeline timeline in storyBoard.Children)
            {
                // Check for a sub-storyboard.
                if (timeline.Duration.HasTimeSpan)
                {
                    // Storyboard has a Timeline with a duration set;
                    // return non-empty.
                    return (false);
                }

                // Check all the animations within.
                if (timeline is BooleanAnimationUsingKeyFrames)
                {
                    BooleanAnimationUsingKeyFrames keyFrames =
                        (BooleanAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    // A keyframe animation with zero keys decides nothing, so the loop goes on.
                    // For example, a storyboard whose only child is an empty
                    // DoubleAnimationUsingKeyFrames with Automatic duration is empty and is
                    // dropped.
                    continue;
                }
                else if (timeline is ByteAnimationUsingKeyFrames)
                {
                    ByteAnimationUsingKeyFrames keyFrames =
                        (ByteAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is CharAnimationUsingKeyFrames)
                {
                    CharAnimationUsingKeyFrames keyFrames =
                        (CharAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is ColorAnimationUsingKeyFrames)
                {
                    ColorAnimationUsingKeyFrames keyFrames =
                        (ColorAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is DecimalAnimationUsingKeyFrames)
                {
                    DecimalAnimationUsingKeyFrames keyFrames =
                        (DecimalAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is DoubleAnimationUsingKeyFrames)
                {
                    DoubleAnimationUsingKeyFrames keyFrames =
                        (DoubleAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int16AnimationUsingKeyFrames)
                {
                    Int16AnimationUsingKeyFrames keyFrames =
                        (Int16AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int32AnimationUsingKeyFrames)
                {
                    Int32AnimationUsingKeyFrames keyFrames =
                        (Int32AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int64AnimationUsingKeyFrames)
                {
                    Int64AnimationUsingKeyFrames keyFrames =
                        (Int64AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is MatrixAnimationUsingKeyFrames)
                {
                    MatrixAnimationUsingKeyFrames keyFrames =
                        (MatrixAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is ObjectAnimationUsingKeyFrames)
                {
                    ObjectAnimationUsingKeyFrames keyFrames =
                        (ObjectAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Point3DAnimationUsingKeyFrames)
                {
                    Point3DAnimationUsingKeyFrames keyFrames =
                        (Point3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is PointAnimationUsingKeyFrames)
                {
                    PointAnimationUsingKeyFrames keyFrames =
                        (PointAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is QuaternionAnimationUsingKeyFrames)
                {
                    QuaternionAnimationUsingKeyFrames keyFrames =
                        (QuaternionAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is RectAnimationUsingKeyFrames)
                {
                    RectAnimationUsingKeyFrames keyFrames =
                        (RectAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Rotation3DAnimationUsingKeyFrames)
                {
                    Rotation3DAnimationUsingKeyFrames keyFrames =
                        (Rotation3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is SingleAnimationUsingKeyFrames)
                {
                    SingleAnimationUsingKeyFrames keyFrames =
                        (SingleAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is SizeAnimationUsingKeyFrames)
                {
                    SizeAnimationUsingKeyFrames keyFrames =
                        (SizeAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is StringAnimationUsingKeyFrames)
                {
                    StringAnimationUsingKeyFrames keyFrames =
                        (StringAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Vector3DAnimationUsingKeyFrames)
                {
                    Vector3DAnimationUsingKeyFrames keyFrames =
                        (Vector3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is VectorAnimationUsingKeyFrames)
                {
                    VectorAnimationUsingKeyFrames keyFrames =
                        (VectorAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else
                {
                    // Unknown animation type-- treat as non-empty.
                    return (false);
                }
            }

            // No keyframes found-- storyboard is empty.
            return (true);
        }

        /// <summary>
        /// Returns true for storyboards holding an animation type that cannot be
        /// stepped interactively.
        /// </summary>
        public bool IsNonInteractiveStoryBoard(Storyboard storyBoard)
        {
            // If any animations within have a key frame, return interactive (false).
            foreach (Timeline timeline in storyBoard.Children)
            {
                // Check for a sub-storyboard.
                if (timeline.Duration.HasTimeSpan)
                {
                    // Storyboard has a Timeline with a duration set;
                    // return interactive.
                    return (false);
                }

                // Check all the animations within.
                if (timeline is BooleanAnimationUsingKeyFrames)
                {
                    // This walk checks the same type list as IsStoryBoardEmpty, in the same order.
                    // The only difference is the final branch: an unlisted type without a TimeSpan
                    // duration makes the storyboard non-interactive. For example, a From/To
                    // DoubleAnimation with Automatic duration placed first gives true. The same
                    // animation placed after a keyframe animation that has keys gives false. The
                    // two type lists must stay in step.
                    BooleanAnimationUsingKeyFrames keyFrames =
                        (BooleanAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is ByteAnimationUsingKeyFrames)
                {
                    ByteAnimationUsingKeyFrames keyFrames =
                        (ByteAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is CharAnimationUsingKeyFrames)
                {
                    CharAnimationUsingKeyFrames keyFrames =
                        (CharAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is ColorAnimationUsingKeyFrames)
                {
                    ColorAnimationUsingKeyFrames keyFrames =
                        (ColorAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is DecimalAnimationUsingKeyFrames)
                {
                    DecimalAnimationUsingKeyFrames keyFrames =
                        (DecimalAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is DoubleAnimationUsingKeyFrames)
                {
                    DoubleAnimationUsingKeyFrames keyFrames =
                        (DoubleAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int16AnimationUsingKeyFrames)
                {
                    Int16AnimationUsingKeyFrames keyFrames =
                        (Int16AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int32AnimationUsingKeyFrames)
                {
                    Int32AnimationUsingKeyFrames keyFrames =
                        (Int32AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Int64AnimationUsingKeyFrames)
                {
                    Int64AnimationUsingKeyFrames keyFrames =
                        (Int64AnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is MatrixAnimationUsingKeyFrames)
                {
                    MatrixAnimationUsingKeyFrames keyFrames =
                        (MatrixAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is ObjectAnimationUsingKeyFrames)
                {
                    ObjectAnimationUsingKeyFrames keyFrames =
                        (ObjectAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Point3DAnimationUsingKeyFrames)
                {
                    Point3DAnimationUsingKeyFrames keyFrames =
                        (Point3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is PointAnimationUsingKeyFrames)
                {
                    PointAnimationUsingKeyFrames keyFrames =
                        (PointAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is QuaternionAnimationUsingKeyFrames)
                {
                    QuaternionAnimationUsingKeyFrames keyFrames =
                        (QuaternionAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is RectAnimationUsingKeyFrames)
                {
                    RectAnimationUsingKeyFrames keyFrames =
                        (RectAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Rotation3DAnimationUsingKeyFrames)
                {
                    Rotation3DAnimationUsingKeyFrames keyFrames =
                        (Rotation3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is SingleAnimationUsingKeyFrames)
                {
                    SingleAnimationUsingKeyFrames keyFrames =
                        (SingleAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is SizeAnimationUsingKeyFrames)
                {
                    SizeAnimationUsingKeyFrames keyFrames =
                        (SizeAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is StringAnimationUsingKeyFrames)
                {
                    StringAnimationUsingKeyFrames keyFrames =
                        (StringAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is Vector3DAnimationUsingKeyFrames)
                {
                    Vector3DAnimationUsingKeyFrames keyFrames =
                        (Vector3DAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else if (timeline is VectorAnimationUsingKeyFrames)
                {
                    VectorAnimationUsingKeyFrames keyFrames =
                        (VectorAnimationUsingKeyFrames)timeline;
                    if (keyFrames.KeyFrames.Count > 0)
                    {
                        return (false);
                    }
                    continue;
                }
                else
                {
                    // Found unknown/default animation type-- return non-interactive.
                    return (true);
                }
            }

            // No unknown animation types found-- return interactive.
            return (false);
        }

        /// <summary>
        /// Attempt to load Xaml file into a Viewport3D instance.
        /// </summary>
        private bool LoadScene(string Filename)
        {
            // Load the Xaml into a Viewport3D.
            if (LoadViewportFromXaml(Filename))
            {
                // Add in any animation, if present.
                RefreshStoryboardsCombo();
                // The title changes only after a successful load, so a failed load keeps the
                // previous file's title.
                Title = m_strDefaultTitle + " - " + Filename;

                return (true);
            }
            return (false);
        }

        /// <summary>
        /// While the splash window is stored, ShowError owns its message boxes from the splash
        /// window. The reference is cleared whatever the load result.
        /// </summary>
        internal bool LoadStartupScene(SplashWindow splashWindow, string Filename)
        {
            // Save Splash Window for status update.
            m_wndActiveSplashScreen = splashWindow;

            // Perform full load.
            bool bLoadSuccess = LoadScene(Filename);
            // Restore reference to no Splash Window.
            m_wndActiveSplashScreen = null;

            // Check for success.
            if (bLoadSuccess)
            {
                UpdateToolModeUI();
                return (true);
            }
            // Load failure-- use polite return to allow cleanup.
            return (false);
        }

        /// <summary>
        /// This follows the same pause, load and wireframe restore steps as OnClickFileOpen, but
        /// returns the load result.
        /// </summary>
        internal bool LoadDroppedScene(string Filename)
        {
            // Check wireframe state.
            bool bWireFrame = vpuViewPortUI.WireFrameMode;
            vpuViewPortUI.WireFrameMode = false;

            // Pause while selecting the file to load.
            Storyboard storyBoard = tmlTimeLine.Storyboard;
            if (storyBoard != null)
            {
                storyBoard.Pause(m_storyboardContainer);
            }

            // Load the scene.
            bool bSuccessLoad = LoadScene(Filename);
            // Restore wireframe.
            vpuViewPortUI.WireFrameMode = bWireFrame;
            UpdateToolModeUI();

            return (bSuccessLoad);
        }

        /// <summary>
        /// The bitmap is the viewport host's current size at 96 DPI, with fractional sizes
        /// truncated, so 640.6 wide renders as 640. It renders the storyboard container and
        /// overwrites any existing file. The result is false only when the format has no encoder.
        /// </summary>
        public bool SaveSceneSnapshot(string Filename, string Format)
        {
            // Snap the current container context.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)vpuViewPortUI.ActualWidth, (int)vpuViewPortUI.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            bitmap.Render(m_storyboardContainer);

            // Get snapshot format encoder.
            BitmapEncoder encoder = GetFormatBitmapEncoder(Format);
            if (encoder != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                // Save the snapshot, overwriting existing file.
                using (Stream stream = File.Create(Filename))
                {
                    encoder.Save(stream);
                }

                // And saved ok...
                return (true);
            }

            // Did not save...
            return (false);
        }

        /// <summary>
        /// Only these four exact uppercase names map to an encoder. Any other string gives null.
        /// </summary>
        private BitmapEncoder GetFormatBitmapEncoder(string Format)
        {
            switch (Format)
            {
                case "PNG":
                    return new PngBitmapEncoder();
                case "JPG":
                    return new JpegBitmapEncoder();
                case "TIF":
                    return new TiffBitmapEncoder();
                case "BMP":
                    return new BmpBitmapEncoder();
            }
            // Unknown format.
            return null;
        }

        /// <summary>
        /// Reset forever to allow UI drag animations to work.
        /// </summary>
        private void ResetAllStoryboardForeverDurations()
        {
            // Only the storyboard and its direct children are changed. Timelines nested deeper
            // keep their repeat behavior. This runs after both storyboard searches, so it covers
            // storyboards found in resources and in triggers.
            foreach (Storyboard storyBoard in m_listStoryboards)
            {
                // Check for entire storyboard repeat.
                if (storyBoard.RepeatBehavior == RepeatBehavior.Forever)
                {
                    // A Forever repeat becomes a single iteration.
                    // OnCurrentTimeInvalidatedActiveStoryboard restarts it at the end when
                    // auto-repeat is on.
                    storyBoard.RepeatBehavior = new RepeatBehavior(1);
                }
                // Check for child timeline repeat.
                foreach (Timeline timeline in storyBoard.Children)
                {
                    if (timeline.RepeatBehavior == RepeatBehavior.Forever)
                    {
                        timeline.RepeatBehavior = new RepeatBehavior(1);
                    }
                }
            }
        }


        /// <summary>
        /// Add a single master node for hierarchy tree.
        /// </summary>
        private void AddTopLevelHierarchyNodes()
        {
            HierarchyNode nodeNew = new HierarchyNode(this,
                vpuViewPortUI.ChildElement, true);
            this.tvwHierarchy.Items.Add(nodeNew);
        }

        /// <summary>
        /// Dispose and remove the nodes of the hierarchy tree.
        /// </summary>
        private void ClearHierarchyNodes()
        {
            // Delete the linked hierarchy tree and leave blank until new files loaded.
            if (tvwHierarchy.Items.Count > 0)
            {
                // Only top node is saved.
                HierarchyNode rootNode = (HierarchyNode)tvwHierarchy.Items[0];
                ((IDisposable)rootNode).Dispose();
                // Only the first item is disposed. AddTopLevelHierarchyNodes adds a single root
                // node per scene.
                tvwHierarchy.Items.Clear();
            }
        }

        /// <summary>
        /// Settings registry can store hierarchy view split setting,
        /// Send Window valies to the registry.
        /// </summary>
        private void UpdateHierarchyVisible()
        {
            // Restore stored value if present.
            if (Options.ViewHierarchy)
            {
                // The width is saved when hiding, before it is set to 0. Saving after would store
                // 0, and showing the tree again would leave it collapsed.
                cdfTreeView.Width = new GridLength(Options.HierarchyTreeWidth);
                splTreeView.Visibility = Visibility.Visible;
                dpnTreeView.Visibility = Visibility.Visible;
            }
            else
            {
                // Save last width for next time.
                Options.HierarchyTreeWidth = cdfTreeView.Width.Value;
                // Shrink the tree view.
                cdfTreeView.Width = new GridLength(0);
                splTreeView.Visibility = Visibility.Hidden;
                dpnTreeView.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Get the selected object from the hierarchy treeview.
        /// </summary>
        private object GetSelectedObject()
        {
            HierarchyNode hierarchyNode = (HierarchyNode)tvwHierarchy.SelectedItem;
            if (hierarchyNode != null)
            {
                return (hierarchyNode.Target);
            }
            return (null);
        }

        /// <summary>
        /// Get bounds of selected object.
        /// </summary>
        private Rect3D GetSelectedObjectBounds()
        {
            object targetObject = GetSelectedObject();
            if (targetObject != null)
            {
                // Only these three 3D types have bounds. Any other selection, including 2D shapes,
                // gives Rect3D.Empty, which keeps the zoom button disabled.
                if (targetObject is ModelVisual3D)
                {
                    ModelVisual3D visual3D = (ModelVisual3D)targetObject;
                    // A visual without content (as in wireframe mode) has no bounds.
                    return (visual3D.Content != null ? visual3D.Content.Bounds : Rect3D.Empty);
                }
                else if (targetObject is GeometryModel3D)
                {
                    GeometryModel3D geometryModel3D = (GeometryModel3D)targetObject;
                    return (geometryModel3D.Bounds);
                }
                else if (targetObject is Model3DGroup)
                {
                    Model3DGroup groupModel3D = (Model3DGroup)targetObject;
                    return (groupModel3D.Bounds);
                }
            }
            return (Rect3D.Empty);
        }

        /// <summary>
        /// When new hierarchy selection made, visually track in the 3D viewer.
        /// </summary>
        private void UpdateSelectionHierarchy(object oldValue,
            object newValue)
        {
            // Restore last selection viewer visual if present.
            if (oldValue != null)
            {
                HierarchyNode hierarchyNode = (HierarchyNode)oldValue;
                if (hierarchyNode != null)
                {
                    // Check type of target.
                    object targetObject = hierarchyNode.Target;
                    // The saved material or fill is restored only when the old node's target is
                    // the one that was highlighted. A null original Material or Fill is restored
                    // as null.
                    if (targetObject == m_geomLastSelected)
                    {
                        m_geomLastSelected.Material = m_matLastSelectionMaterial;
                        m_matLastSelectionMaterial = null;
                        m_geomLastSelected = null;
                    }
                    else if (targetObject == m_shpLastSelected)
                    {
                        m_shpLastSelected.Fill = m_brLastSelectionBrush;
                        m_brLastSelectionBrush = null;
                        m_shpLastSelected = null;
                    }
                }
            }

            // Track the latest hierarchy selection in the viewer.
            if (newValue != null)
            {
                HierarchyNode hierarchyNode = (HierarchyNode)newValue;
                if (hierarchyNode != null)
                {
                    // Check type of target.
                    object targetObject = hierarchyNode.Target;
                    // Only GeometryModel3D and Shape targets are highlighted. The same red
                    // material or brush instance is shared by whichever object is selected.
                    if (targetObject is GeometryModel3D)
                    {
                        m_geomLastSelected = (GeometryModel3D)targetObject;
                        m_matLastSelectionMaterial = m_geomLastSelected.Material;
                        m_geomLastSelected.Material = m_matCustomSelectionMaterial;
                    }
                    else if (targetObject is Shape)
                    {
                        m_shpLastSelected = (Shape)targetObject;
                        m_brLastSelectionBrush = m_shpLastSelected.Fill;
                        m_shpLastSelected.Fill = m_brCustomSelectionBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Zoom camera to current selection using projective extents.
        /// </summary>
        private void ZoomCameraToSelection()
        {
            // Get bounds of selected object.
            Rect3D extentsRect = GetSelectedObjectBounds();
            // Each zoom starts from a fresh clone of entry 0. Zooming never alters the cameras in
            // the list, and the cleared combo text shows that none of them is active.
            if (extentsRect != Rect3D.Empty)
            {
                // Need to add a new runtime camera for loaded scene.
                // Add the "AutoFit" camera, which is original scene camera.
                Camera autoFitCamera = m_listCameras[0].Value.Clone();
                // Turn off notification while changing combo name.
                m_bIgnoreCurrentCameraChange = true;
                cboCameras.Text = "";
                m_bIgnoreCurrentCameraChange = false;
                // Set new active camera.
                vpuViewPortUI.ChildViewPort.Camera = autoFitCamera;
                // Keep camera UI updated to manual changes, etc.
                vpuViewPortUI.UpdateCamera();

                // Fit extents of selected item.
                vpuViewPortUI.FitCameraToExtents(extentsRect);

                // Camera UI.
                UpdateCameraUI();
            }
        }

        /// <summary>
        /// Display error message.
        /// </summary>
        private void ShowError(string ErrorMsg)
        {
            // Default to main window for modal activation.
            Window wndModalCenter = this;
            // Use Splash Screen if present for modal activation.
            if (m_wndActiveSplashScreen != null)
            {
                // A message box owned by the splash window stays in front of it during startup
                // loading.
                wndModalCenter = m_wndActiveSplashScreen;
            }
            // Display message, using Title for caption.
            MessageBox.Show(wndModalCenter, ErrorMsg,
                Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Disable the menus, etc. during loading screen changes.
        /// </summary>
        private void EnableMainUI(bool bEnable)
        {
            // m_bIsUIBusy is set before the window is disabled and cleared only at the end of the
            // enable path. OnClosing and OnClickFileExit check it, so neither can end the program
            // part way through a load.
            if (!bEnable)
            {
                // Prevent reentrancy in PumpMessages until finishe loading again.
                m_bIsUIBusy = true;

                // Reset the progress bar and visiblity for new count.
                lblProgressText.Text = "";
                this.sbiProgressText.Visibility = Visibility.Visible;
                sep1.Visibility = Visibility.Visible;
                prgProgress.Value = 0;
                this.sbiProgressBar.Visibility = Visibility.Visible;
                sep2.Visibility = Visibility.Visible;
            }

            // No user input during load.
            this.IsEnabled = bEnable;

            // Return to no progress status.
            if (bEnable)
            {
                this.sbiProgressText.Visibility = Visibility.Hidden;
                sep1.Visibility = Visibility.Hidden;
                this.sbiProgressBar.Visibility = Visibility.Hidden;
                sep2.Visibility = Visibility.Hidden;

                // The status resets to Done before the busy flag clears. A pump after loading then
                // finds no load stage to report.
                m_eLoadStatus = LoadStatus.Done;
                m_bIsUIBusy = false;
            }
        }

        /// <summary>
        /// Update the load status text and process pending messages.
        /// </summary>
        public void PumpMessages(bool bForcePump)
        {
            if (bForcePump)
            {
                m_nPumpCount = 0;
            }
            // A pump runs only when the counter is 0. A forced call resets it to 0 first, so it
            // always pumps. Otherwise the counter cycles 0 to PUMP_THRESHOLD. With the threshold
            // at 10, unforced calls number 1, 12, 23 and so on pump, and the ten calls between
            // them only count.
            if (m_nPumpCount == 0)
            {
                // While the status is ExternalThread the label is left alone, so it keeps the last
                // text set, usually "Loading Scene... ". A Done status would fall through both
                // branches and blank the label.
                if (m_eLoadStatus != LoadStatus.ExternalThread)
                {
                    // Pick a new message based upon load state.
                    string strFileMessage = "";
                    if (m_eLoadStatus == LoadStatus.LoadingXaml)
                    {
                        strFileMessage = "Loading Scene... ";
                    }
                    else if (m_eLoadStatus == LoadStatus.AnalysingXaml)
                    {
                        strFileMessage = "Analyzing Scene Elements... ";
                    }
                    // Update the visible status.
                    lblProgressText.Text = strFileMessage;
                }
                // This processes pending window messages on the calling thread, so the status text
                // and progress bar repaint during a long load. It also lets queued input and timer
                // work run, which is why EnableMainUI(false) must disable the window before any
                // pumping starts.
                System.Windows.Forms.Application.DoEvents();
            }
            // The increment comes after the pump check, so the call that pumped leaves the counter
            // at 1. Nothing pumps again until the counter passes PUMP_THRESHOLD and wraps back to
            // 0.
            m_nPumpCount++;
            if (m_nPumpCount > PUMP_THRESHOLD)
            {
                m_nPumpCount = 0;
            }
        }

        /// <summary>
        /// Update the status bar and message pump together.
        /// </summary>
        private void SetProgressCount(int Value)
        {
            // Every progress step forces a pump so the bar repaints even while the load holds the
            // UI thread. The load uses steps 1 to 7.
            prgProgress.Value = Value;
            PumpMessages(true);
        }

        /// <summary>
        /// Take the clutter away from the TimeSpan ToString.
        /// </summary>
        private string FormatTimeSpan(Nullable<TimeSpan> timeSpan)
        {
            // A null value formats as an empty string and passes through unchanged. Longer results
            // are cut to 12 characters: "00:00:01.2345678" becomes "00:00:01.234". A whole-second
            // time of 8 characters gets ".000": "00:00:05" becomes "00:00:05.000". A value with
            // days, such as "1.02:03:04", is left as is.
            string strFormat = timeSpan.ToString();
            // The time box is sized for " 00:00:00.000000000 ", which is wider than any
            // 12-character result.
            if (strFormat.Length > 12)
            {
                strFormat = strFormat.Substring(0, 12);
            }
            else if (strFormat.Length == 8)
            {
                // Add trailing zero formatting for milliseconds.
                strFormat += ".000";
            }
            return (strFormat);
        }

        /// <summary>
        /// Format the dobule for niceish UI.
        /// </summary>
        private string FormatDouble(double dblValue, int nMaxDecimalPlaces)
        {
            // For MAX_DECIMALPLACES of 5 the pattern is padded to 8 characters, "#0.00000". So 1.5
            // shows as "1.50000" and -0.25 as "-0.25000", using the current culture's decimal
            // separator.
            string strFormat = "#0.";
            strFormat = strFormat.PadRight(3 + nMaxDecimalPlaces, '0');
            return dblValue.ToString(strFormat);
        }

        /// <summary>
        /// Format the Postion 3D for UI.
        /// </summary>
        private string FormatPoint3D(Point3D pt3D)
        {
            return (FormatDouble(pt3D.X, MAX_DECIMALPLACES) + ", " +
                FormatDouble(pt3D.Y, MAX_DECIMALPLACES) + ", " +
                FormatDouble(pt3D.Z, MAX_DECIMALPLACES));
        }

        /// <summary>
        /// Format the Vector 3D for UI.
        /// </summary>
        private string FormatVector3D(Vector3D vec3D)
        {
            return (FormatDouble(vec3D.X, MAX_DECIMALPLACES) + ", " +
                FormatDouble(vec3D.Y, MAX_DECIMALPLACES) + ", " +
                FormatDouble(vec3D.Z, MAX_DECIMALPLACES));
        }
        #endregion
    }
}
