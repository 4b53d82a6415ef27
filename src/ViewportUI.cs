/*
 * A Grid that hosts either a Viewport3D or a 2D element and lets the user pan, rotate or zoom it
 * with the mouse, according to the current tool mode. For 3D content, mouse down, move and up call
 * the matching Begin, step and End methods of a CameraManip, and each step asks the owner window
 * to refresh its camera UI. For 2D content, each move rebuilds a MatrixTransform on the element
 * from the matrix saved at mouse down. It also hands a single dropped file to the owner window and
 * can swap the first model for a screen-space wireframe rebuilt on a timer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using DataFormats = System.Windows.DataFormats;
using System.Collections.Generic;

namespace XamlView
{
    class ViewportUI : Grid
    {
        /// <summary>
        /// Receives dropped files and camera UI updates, and pumps messages while bounds are
        /// gathered. It is used without null checks, so it must be set before those paths run.
        /// </summary>
        private ViewWindow   m_ownerWindow;
        /// <summary>
        /// Chooses both the manipulation the mouse performs and the cursor shown. It starts as
        /// Translate.
        /// </summary>
        private ToolMode     m_toolMode;
        private UIElement    m_childElement;
        /// <summary>
        /// When the 2D content is a Page, this frame wraps it and is the grid's actual child;
        /// otherwise it stays null.
        /// </summary>
        private Frame        m_childFrame;
        private Viewport3D   m_childViewPort;
        private CameraManip  m_cameraManip;
        /// <summary>
        /// Render transform of the 2D content; null whenever there is no 2D child.
        /// </summary>
        private MatrixTransform m_matrixTransform2D;
        /// <summary>
        /// Pointer position and transform recorded at mouse down. Each 2D drag step starts again
        /// from these, so the effect is measured from the drag start and does not build up per
        /// move.
        /// </summary>
        private Point        m_mouseDownPos2D;
        private Matrix       m_mouseDownTransform2D;


        private bool            m_bWireFrameMode;
        /// <summary>
        /// Holds the first model's content while wireframe mode has emptied it, and gives it back
        /// when the mode ends.
        /// </summary>
        private Model3D         m_cachedModel;
        /// <summary>
        /// Added to each viewport that is set and removed from it when the viewport is replaced.
        /// </summary>
        private ScreenSpaceLines3D m_wireFrame = new ScreenSpaceLines3D();
        /// <summary>
        /// Enabled only while wireframe mode is on; each tick rebuilds the wireframe.
        /// </summary>
        private System.Windows.Forms.Timer m_timer;
        private bool            m_bIsAnimated;

        /// <summary>
        /// Returned from OnQueryCursor; UpdateCursor picks it from the tool mode.
        /// </summary>
        private Cursor          m_cursorActive;
        private Cursor          m_cursorTranslateAll; // kHandCursor
        private Cursor          m_cursorRotateAll;    // kRotateCursor
        private Cursor          m_cursorZoomAll;      // kZoomCursor

        /// <summary>
        /// Width and Height the viewport had when it was set. They are reset to zero when it is
        /// replaced, and while both are zero NormaliseViewportSize does nothing.
        /// </summary>
        double                  m_dblSourceViewportWidth, m_dblSourceViewportHeight;

        //
        // Constructor
        //
        public ViewportUI()
        {
            m_toolMode     = ToolMode.Translate;
            m_bWireFrameMode = false;
            m_bIsAnimated = false;
            m_dblSourceViewportWidth = m_dblSourceViewportHeight = 0;

            // Needed for OnDragOver and OnDrop to receive drag events.
            this.AllowDrop = true;
            // Keeps panned, scaled or rotated content from drawing outside the grid.
            this.ClipToBounds = true;
            this.Background = new SolidColorBrush(Colors.Black);

            m_cameraManip = new CameraManip();

            // Need to call this to get keyboard events
            this.Focusable = true;

            //
            // Hook up events
            //
            this.DragOver     += new System.Windows.DragEventHandler(OnDragOver);
            this.Drop         += new System.Windows.DragEventHandler(OnDrop);
            this.MouseDown    += new System.Windows.Input.MouseButtonEventHandler(OnMouseDown);
            this.MouseMove    += new System.Windows.Input.MouseEventHandler(OnMouseMove);
            this.MouseUp      += new System.Windows.Input.MouseButtonEventHandler(OnMouseUp);
            this.QueryCursor  += new System.Windows.Input.QueryCursorEventHandler(OnQueryCursor);
            this.KeyDown      += new System.Windows.Input.KeyEventHandler(OnKeyDown);
            this.SizeChanged  += new System.Windows.SizeChangedEventHandler(OnSizeChanged);

            // Initialise timer for triggering redraw of wireframes when animated scenes are playing
            m_timer = new System.Windows.Forms.Timer();
            m_timer.Tick += new System.EventHandler(this.OnTimerTick);
            m_timer.Interval = 500; //every 500ms
            m_timer.Enabled = false;

            // Cursors must be loaded before UpdateCursor can pick one.
            LoadCursors();
            UpdateCursor();
        }

        //
        // Public properties
        //
        public ViewWindow OwnerWindow
        {
            get { return m_ownerWindow;  }
            set { m_ownerWindow = value; }
        }

        // Interactive tool modes
        public ToolMode ToolMode
        {
            get { return m_toolMode; }
            // Setting the mode switches the cursor at once.
            set { m_toolMode = value; UpdateCursor(); }
        }

        //
        // Scene Content.  Can be either a 3D Viewport or a 2D Visual
        //

        // 2D Visual
        public UIElement ChildElement
        {
            get { return m_childElement; }
            // Replacing content first leaves wireframe mode, then removes the old element, or the
            // frame wrapping it, from the grid.
            set {
                if (m_childElement != null)
                {
                    if (m_bWireFrameMode)
                    {
                        WireFrameMode = false;
                    }
                    if (m_childFrame != null)
                    {
                        this.Children.Remove(m_childFrame);
                        m_childFrame = null;
                    }
                    else
                    {
                        this.Children.Remove(m_childElement);
                    }
                }
                m_childElement = value;
                // The old transform is dropped and a fresh identity transform is made below, so
                // new content starts unpanned and unscaled.
                m_matrixTransform2D = null;
                if (m_childElement != null)
                {
                    if (m_childElement is Page)
                    {
                        // Page elements don't support xform so need to add a frame to the main window
                        m_childFrame = new System.Windows.Controls.Frame();
                        m_childFrame.Content = m_childElement;
                        this.Children.Add(m_childFrame);
                    }
                    else
                    {
                        this.Children.Add(m_childElement);
                    }
                    // Support 2D pan/zoom/rotate with a visual xform
                    m_matrixTransform2D = new MatrixTransform();
                    m_childElement.RenderTransform = m_matrixTransform2D;
                }
                UpdateCursor();
            }
        }

        // 3D Content
        public Viewport3D ChildViewPort
        {
            get { return m_childViewPort; }
            // Replacing the viewport leaves wireframe mode, which restores the hidden model. It
            // also takes the wireframe visual out of the old viewport and clears the camera
            // manipulator.
            set {
                if (m_childViewPort != null)
                {
                    if (m_bWireFrameMode)
                    {
                        WireFrameMode = false;
                    }
                    m_childViewPort.Children.Remove(m_wireFrame);
                    m_dblSourceViewportWidth = m_dblSourceViewportHeight = 0;
                }
                m_childViewPort = value;
                m_cameraManip.Clear();
                if (m_childViewPort != null)
                {
                    // The original size is saved before NormaliseViewportSize may change the
                    // viewport's Width and Height.
                    m_dblSourceViewportWidth = m_childViewPort.Width;
                    m_dblSourceViewportHeight = m_childViewPort.Height;

                    // 3D xform is hard coded in CameraManip.  No ability to xform 3D
                    m_childViewPort.Children.Add(m_wireFrame);
                    NormaliseViewportSize();
                    // The camera is passed as ProjectionCamera; any other camera type reaches Init
                    // as null.
                    m_cameraManip.Init(m_childViewPort.Camera as ProjectionCamera);
                }
            }
        }

        /// <summary>
        /// Re-initialises the manipulator from the current viewport camera. m_childViewPort is read
        /// without a null check, so a viewport must be set.
        /// </summary>
        public void UpdateCamera()
        {
            m_cameraManip.Init(m_childViewPort.Camera as ProjectionCamera);
        }
        //
        // Event handlers
        //
        private void OnDragOver(Object sender, System.Windows.DragEventArgs args)
        {
            // Only a drag of exactly one existing file is offered as a copy; anything else shows
            // the no-drop effect.
            if (GetSingleFileName(args) != null)
            {
                args.Effects = System.Windows.DragDropEffects.Copy;
            }
            else
            {
                args.Effects = System.Windows.DragDropEffects.None;
            }
            args.Handled = true;
        }

        private void OnDrop(Object sender, System.Windows.DragEventArgs args)
        {
            // The event is marked handled even when the drop is ignored.
            args.Handled = true;
            String filename = GetSingleFileName(args);
            if (filename == null)
            {
                return;
            }

            m_ownerWindow.LoadDroppedScene(filename);
        }

        private void OnMouseDown(Object Sender, System.Windows.Input.MouseEventArgs args)
        {
            // Need to receive key stroke events (so tell keyboard where to send them)
            Keyboard.Focus(this);

            if (m_childViewPort != null)
            {
                // Each Begin call gets the grid's size and the start point. The step and End calls
                // for the same mode follow in OnMouseMove and OnMouseUp.
                if (m_toolMode == ToolMode.Rotate)
                {
                    m_cameraManip.OrbitCameraBegin(this.ActualWidth, this.ActualHeight, args.GetPosition(this));
                }
                else if (m_toolMode == ToolMode.Translate)
                {
                    m_cameraManip.PanCameraBegin(this.ActualWidth, this.ActualHeight, args.GetPosition(this));
                }
                else if (m_toolMode == ToolMode.Scale)
                {
                    m_cameraManip.ZoomCameraBegin(this.ActualWidth, this.ActualHeight, args.GetPosition(this));
                }
            }
            else if (m_childElement != null)
            {
                // The start point and current matrix become the base for every move of this 2D
                // drag.
                m_mouseDownPos2D       = args.GetPosition(this);
                m_mouseDownTransform2D = m_matrixTransform2D.Matrix;
            }
            // Capture keeps move and up events coming to this grid while the pointer is outside
            // it.
            Mouse.Capture(this, CaptureMode.Element);
        }

        private void OnMouseMove(Object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Moves act only while a drag holds capture.
            if (this.IsMouseCaptured)
            {
                Point newPos = args.GetPosition(this);

                if (m_childViewPort != null)
                {
                    if (m_toolMode == ToolMode.Rotate)
                    {
                        m_cameraManip.OrbitCamera(this.ActualWidth, this.ActualHeight, newPos);
                    }
                    else if (m_toolMode == ToolMode.Translate)
                    {
                        m_cameraManip.PanCamera(this.ActualWidth, this.ActualHeight, newPos);
                    }
                    else if (m_toolMode == ToolMode.Scale)
                    {
                        m_cameraManip.ZoomCamera(this.ActualWidth, this.ActualHeight, newPos);
                    }
                    // Lets the owner window show the new camera values after each step.
                    m_ownerWindow.UpdateCameraUI();
                }
                else if (m_childElement != null)
                {
                    if (m_toolMode == ToolMode.Rotate)
                    {
                        Rotate_2D(newPos);
                    }
                    else if (m_toolMode == ToolMode.Scale)
                    {
                        Scale_2D(newPos);
                    }
                    else if (m_toolMode == ToolMode.Translate)
                    {
                        Translate_2D(newPos);
                    }
                }
            }
        }

        private void OnMouseUp(Object Sender, System.Windows.Input.MouseEventArgs args)
        {
            // End is called for whichever mode is active now. Capture is released for both 2D and
            // 3D content.
            if (m_childViewPort != null)
            {
                if (m_toolMode == ToolMode.Rotate)
                {
                    m_cameraManip.OrbitCameraEnd();
                }
                else if (m_toolMode == ToolMode.Translate)
                {
                    m_cameraManip.PanCameraEnd();
                }
                else if (m_toolMode == ToolMode.Scale)
                {
                    m_cameraManip.ZoomCameraEnd();
                }
            }
            Mouse.Capture(this, CaptureMode.None);
        }

        private void OnQueryCursor(Object Sender, QueryCursorEventArgs args)
        {
            args.Cursor = m_cursorActive;
        }

        private void OnKeyDown(Object Sender, KeyboardEventArgs args)
        {
            // Esc - key to end interactive tool use (escape)
            if (this.IsMouseCaptured && args.KeyboardDevice.IsKeyDown(Key.Escape))
            {
                // With a viewport the orbit is cancelled, then the normal mouse-up path ends the
                // tool and releases capture.
                if (m_childViewPort != null)
                {
                    m_cameraManip.OrbitCameraCancel();
                }
                // args is passed as null here, which works because OnMouseUp never reads it.
                this.OnMouseUp(this, null);
            }
        }

        private void OnSizeChanged(Object Sender, SizeChangedEventArgs e)
        {
            // Reapplies the viewport size rule against the grid's new size.
            NormaliseViewportSize();
        }

        //
        // 2D Manipulations
        // We don't have a camera to move so handle it ourselves
        //

        private void Translate_2D(Point currentPos2D)
        {
            // Example: pressed at (10,10) and now at (40,25), (30,15) is added to the translation
            // of the saved matrix.
            Vector amount          = currentPos2D - m_mouseDownPos2D;
            Matrix translateMatrix = m_mouseDownTransform2D;
            translateMatrix.Translate(amount.X, amount.Y);
            m_matrixTransform2D.Matrix = translateMatrix;
        }
        private void Rotate_2D(Point currentPos2D)
        {
            // Only horizontal motion counts, at half a degree per pixel: 60 px to the right
            // rotates by 30 degrees.
            double amount      = (currentPos2D.X - m_mouseDownPos2D.X);
            double angle      = 0.5 * amount;
            // Resetting to the saved matrix first makes TranslatePoint map the press point through
            // the drag-start transform rather than the last step's.
            m_matrixTransform2D.Matrix = m_mouseDownTransform2D;

            // Calc rotation point in content space
            Point rotatePoint  = this.TranslatePoint(m_mouseDownPos2D, m_childElement);
            Matrix rotateMatrix = m_mouseDownTransform2D;
            // Prepending applies the rotation in the content's own coordinates, before the
            // existing transform, so the content turns about the point that was under the press.
            rotateMatrix.RotateAtPrepend(angle, rotatePoint.X, rotatePoint.Y);
            m_matrixTransform2D.Matrix = rotateMatrix;
        }

        private void Scale_2D(Point currentPos2D)
        {
            double amount      = (currentPos2D.X - m_mouseDownPos2D.X);
            // Example: 50 px to the right gives a scale of 1.5, and 50 px to the left gives 0.5.
            double scale       = 1.0 + 0.01 * amount;
            m_matrixTransform2D.Matrix = m_mouseDownTransform2D;

            // Calc scaling point in content space
            Point rotatePoint   = this.TranslatePoint(m_mouseDownPos2D, m_childElement);
            Matrix scalingMatrix = m_mouseDownTransform2D;
            scalingMatrix.ScaleAtPrepend(scale, scale, rotatePoint.X, rotatePoint.Y);
            m_matrixTransform2D.Matrix = scalingMatrix;
        }

        //
        // Wire frame support
        //

        public bool WireFrameMode
        {
            get { return m_bWireFrameMode; }
            set {
                // Can only be in wire frame mode with content
                if (value == true && m_childViewPort == null)
                {
                    value = false;
                }

                // Only a real change toggles the timer and swaps model and wireframe, so setting
                // the same value twice does nothing.
                if (m_bWireFrameMode != value)
                {
                    // if wireframe activate timer
                    m_timer.Enabled = value;
                    m_bWireFrameMode = value;
                    UpdateView();
                }
            }
        }
        /// <summary>
        /// When true, the wireframe is built from the cached model alone, with null passed instead
        /// of the viewport.
        /// </summary>
        public bool IsAnimated
        {
            get { return m_bIsAnimated; }
            set { m_bIsAnimated = value; }
        }
        /// <summary>
        /// Entering wireframe mode moves the content of the first ModelVisual3D into m_cachedModel
        /// and builds lines from it. Leaving clears the lines and puts the cached content back into
        /// the first ModelVisual3D.
        /// </summary>
        private void UpdateView()
        {
            if (m_childViewPort != null)
            {
                if (m_bWireFrameMode)
                {
                    // Swap model content and wire frame
                    foreach (Visual3D child in m_childViewPort.Children)
                    {
                        if (child is ModelVisual3D)
                        {
                            ModelVisual3D model = (ModelVisual3D)child;
                            m_cachedModel  = model.Content;
                            model.Content = null;
                            break;
                        }
                    }
                    m_wireFrame.MakeWireframe(m_bIsAnimated ? null : m_childViewPort, m_cachedModel);
                    // No points means no geometry was gathered. Switching the mode off re-enters
                    // UpdateView through the setter and restores the model.
                    if (m_wireFrame.Points.Count == 0)
                    {
                        MessageBox.Show("Animated scenes with dynamic resources can not be represented in wireframe mode.", "Wireframe Failed",  MessageBoxButton.OK, MessageBoxImage.Error);
                        WireFrameMode = false;
                    }
                }
                else
                {
                    // Swap model content and wire frame
                    m_wireFrame.Points.Clear();
                    foreach (Visual3D child in m_childViewPort.Children)
                    {
                        if (child is ModelVisual3D)
                        {
                            ModelVisual3D model = (ModelVisual3D)child;
                            model.Content = m_cachedModel;
                            m_cachedModel  = null;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the lines for the scene's current state. Each timer tick calls this, and it
        /// does nothing outside wireframe mode.
        /// </summary>
        internal void CurrentTimeChanged()
        {
            if (m_bWireFrameMode)
            {
                // Rebuild the wireframe from the current state of the scene
                m_wireFrame.Points.Clear();
                m_wireFrame.MakeWireframe(m_bIsAnimated ? null : m_childViewPort, m_cachedModel);
            }
        }

        // Trigger redraw of wireframes when m_timer ticks
        private void OnTimerTick(System.Object sender, System.EventArgs e)
        {
            CurrentTimeChanged();
        }

        //
        // Private functions
        //

        private String GetSingleFileName(System.Windows.DragEventArgs args)
        {
            // Both calls pass true so a file list held in a convertible format is also accepted.
            if (args.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                String[] filenames = args.Data.GetData(DataFormats.FileDrop, true) as String[];
                // Several files, or a path that does not exist, are refused.
                if (filenames.Length == 1 && File.Exists(filenames[0]))
                {
                    return filenames[0];
                }
            }
            return null;
        }

        private void LoadCursors()
        {
            ResourcesWPF resource = new ResourcesWPF();
            // These names must match resources stored as cursor bytes; a missing one makes
            // GetCursor, and so the constructor, throw.
            m_cursorTranslateAll = resource.GetCursor("HAND2"); // kHandCursor
            m_cursorRotateAll    = resource.GetCursor("ROTATE1"); // kRotateCursor
            m_cursorZoomAll      = resource.GetCursor("MAGNIFY"); // kZoomCursor
        }

        private void UpdateCursor()
        {
            // A mode other than these three leaves the previous cursor active.
            if (m_toolMode == ToolMode.Rotate)
            {
                m_cursorActive = m_cursorRotateAll;
            }
            else if (m_toolMode == ToolMode.Scale)
            {
                m_cursorActive = m_cursorZoomAll;
            }
            else if (m_toolMode == ToolMode.Translate)
            {
                m_cursorActive = m_cursorTranslateAll;
            }
        }

        /// <summary>
        /// Maps a 2D point, at depth 0, through the inverse of the world-to-viewport transform of
        /// the Viewport3DVisual parenting the first child. It returns the origin when there is no
        /// viewport or the matrix cannot be inverted.
        /// </summary>
        private Point3D Get2Dto3D(Point pointToConvert)
        {
            Point3D point3D = new Point3D();

            if (m_childViewPort != null)
            {
                bool worldToViewportTransformExists = false;
                Point3D pointToConvert3D = new Point3D(pointToConvert.X, pointToConvert.Y, 0);
                Viewport3DVisual viewportVisual3D = VisualTreeHelper.GetParent(m_childViewPort.Children[0]) as Viewport3DVisual;
                Matrix3D inverseMatrix = MathUtils.TryWorldToViewportTransform(viewportVisual3D, out worldToViewportTransformExists);
                if (inverseMatrix.HasInverse)
                {
                    inverseMatrix.Invert();
                    point3D = inverseMatrix.Transform(pointToConvert3D);
                    return point3D;
                }
                else
                {
                    worldToViewportTransformExists = false;
                }
            }
            return point3D;
        }

        public Rect3D Bounds
        {
            // Merges the content bounds of each model visual, calling the owner window's
            // PumpMessages before each child; a model visual without content adds nothing.
            get {
                Rect3D bounds = new Rect3D();

                // Scene bounds is union of all models
                if (m_childViewPort != null)
                {
                    foreach (Visual3D child in m_childViewPort.Children)
                    {
                        m_ownerWindow.PumpMessages(false);
                        if (child is ModelVisual3D)
                        {
                            ModelVisual3D model = (ModelVisual3D)child;
                            // A visual without content, as the model hidden in wireframe mode, adds nothing.
                            if (model.Content != null) bounds.Union(model.Content.Bounds);
                        }
                    }
                }
                return bounds;
            }
        }

        public void FitCameraToExtents()
        {
            if (m_childViewPort != null)
            {
                // Fits the camera to the union computed by Bounds, using the grid's current
                // rendered size.
                m_cameraManip.FitCameraToExtents(this.ActualWidth, this.ActualHeight, this.Bounds);
            }
        }

        /// <summary>
        /// Same fit, with bounds supplied by the caller; nothing happens without a viewport.
        /// </summary>
        public void FitCameraToExtents(Rect3D bounds)
        {
            if (m_childViewPort != null)
            {
                m_cameraManip.FitCameraToExtents(this.ActualWidth, this.ActualHeight, bounds);
            }
        }

        /// <summary>
        /// A viewport whose original size is smaller than the grid keeps that size; otherwise it
        /// takes the grid's Width or Height property rather than its ActualWidth or ActualHeight.
        /// Example: a source 800 wide stays 800 in a 1000-wide grid, but in a 600-wide grid it
        /// takes the grid's Width.
        /// </summary>
        private void NormaliseViewportSize()
        {
            if (m_dblSourceViewportWidth != 0 || m_dblSourceViewportHeight != 0)
            {
                if (m_dblSourceViewportWidth < this.ActualWidth)
                {
                    m_childViewPort.Width = m_dblSourceViewportWidth;
                }
                else
                {
                    m_childViewPort.Width = this.Width;
                }
                if (m_dblSourceViewportHeight < this.ActualHeight)
                {
                    m_childViewPort.Height = m_dblSourceViewportHeight;
                }
                else
                {
                    m_childViewPort.Height = this.Height;
                }
            }
        }
    }
} // End of namespace
