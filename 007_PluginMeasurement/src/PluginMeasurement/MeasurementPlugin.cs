/*
 * Connects the measurement tools to the host's live view. OnLoad adds the tool, undo and
 * calibration controls and subscribes to the host's mouse, key and overlay events; Dispose
 * unsubscribes them. Mouse clicks collect data-coordinate points in _points until the tool has
 * enough, then Finish creates the object through the tool (or a CalibObject for calibration). Each
 * handler and the overlay take Measurement.SyncRoot while touching shared state, and Commit runs
 * after that lock is released to record an undo step. Configuration changes go to
 * Measurement.Config, are written to an XML file, and refresh the labels and controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginInterface;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// The measurement plug-in: tool buttons in the measurement tab, the host's mouse events
    /// turned into tool actions, the objects drawn in the live view's overlay, undo and redo, and
    /// the configurations (unit and scale per microscope, calibrated with a line of known length,
    /// kept in the user's application-data folder).
    /// </summary>
    public class MeasurementPlugin : IPlugin, IMeasurementController, IDisposable
    {
        #region Fields
        /// <summary>
        /// Set by OnLoad. It is null before loading and after Dispose, which uses this to
        /// unsubscribe only once.
        /// </summary>
        private PluginContext _context;
        /// <summary>
        /// Changed only through the SelectedToolType setter, which also resets the drawing state
        /// and the button checks.
        /// </summary>
        private ToolType _selectedToolType = ToolType.Select;
        /// <summary>
        /// One button per offered tool, filled by OnLoad. Hardness has no entry when
        /// HardnessAvailable was false at load, and Calib never has one.
        /// </summary>
        private readonly Dictionary<ToolType, IMenuButton> _toolButtons = new Dictionary<ToolType, IMenuButton>();
        /// <summary>
        /// Stays null unless InitUndoRedoButtons was true at load, which UpdateUndoRedoButtons
        /// checks.
        /// </summary>
        private IMenuButton _undoButton;
        private IMenuButton _redoButton;

        // Points of the object being drawn (data coordinates) and the last mouse point.
        private readonly List<PointF> _points = new List<PointF>();
        /// <summary>
        /// Last mouse position in data coordinates. The preview line runs from the last drawn point
        /// to it.
        /// </summary>
        private PointF _mouse;

        // Dragging a picked handle or object.
        private bool _dragging;
        /// <summary>
        /// Set by any mouse move during a drag. Mouse up records an undo step only when it is true,
        /// so clicking an object without moving it adds no history.
        /// </summary>
        private bool _dragMoved;
        /// <summary>
        /// Data point of the previous drag event. Moving a whole object uses the difference from
        /// it, so each move shifts by the step since the last event.
        /// </summary>
        private PointF _dragLast;

        /// <summary>
        /// The calibration line from the Calib tool. It is kept outside Measurement.Objects, so it
        /// is not in the undo history and the eraser skips it. SaveConfiguration drops it once its
        /// length has set a scale.
        /// </summary>
        private CalibObject _calibObject;

        // Undo and redo: each entry is the object list with every object's state.
        private readonly List<List<Tuple<VerexListObject, object>>> _history = new List<List<Tuple<VerexListObject, object>>>();
        /// <summary>
        /// Index of the step now shown; later entries are redo steps. The constructor adds an empty
        /// step 0, so undo can go back to no objects.
        /// </summary>
        private int _historyIndex;

        // The view mapping seen by the last overlay; labels are put back when it changes.
        private PointF _lastW0;
        private PointF _lastW1;

        /// <summary>
        /// Loaded lazily by RenderScaleBar and loaded again when another renderer draws;
        /// _fontRenderer records which renderer loaded it.
        /// </summary>
        private IFont _font;
        private IRenderer _fontRenderer;

        /// <summary>
        /// Null until CreateConfigControls runs, which UpdateConfigControls checks. _txtZoomFactors
        /// stays null unless ShowMagnificationConfigControls was set at load.
        /// </summary>
        private TextBox _txtName;
        private TextBox _txtLength;
        private TextBox _txtZoomFactors;
        private ComboBox _cboUnit;

        /// <summary>
        /// The tools offered, in button order, with their button texts.
        /// </summary>
        private static readonly Tuple<ToolType, string>[] ToolButtons = new Tuple<ToolType, string>[]
        {
            Tuple.Create(ToolType.Select, "Select"),
            Tuple.Create(ToolType.Line, "Line"),
            Tuple.Create(ToolType.Multiline, "Multiline"),
            Tuple.Create(ToolType.Polygon, "Polygon"),
            Tuple.Create(ToolType.Rectangle, "Rectangle"),
            Tuple.Create(ToolType.Circle, "Circle"),
            Tuple.Create(ToolType.Circle3, "3-Point Circle"),
            Tuple.Create(ToolType.ConcentricCircle, "Concentric Circles"),
            Tuple.Create(ToolType.Arc3, "3-Point Arc"),
            Tuple.Create(ToolType.Angle, "Angle"),
            Tuple.Create(ToolType.LinePointDistance, "Point Distance"),
            Tuple.Create(ToolType.Arrow, "Arrow"),
            Tuple.Create(ToolType.Annotation, "Annotation"),
            Tuple.Create(ToolType.HardnessData, "Hardness"),
            Tuple.Create(ToolType.Eraser, "Eraser"),
        };
        #endregion

        /// <summary>
        /// Creates the plug-in with the configurations kept from the last run.
        /// </summary>
        public MeasurementPlugin()
        {
            // Defaults for the settings. OnLoad reads them, so a host changes them between
            // construction and OnLoad.
            InitUndoRedoButtons = true;
            MeasurementTab = "Measurement";
            ConfigTab = "Measurement";
            ScalingAlignment = ContentAlignment.BottomRight;
            // Measurement is the state of the one plug-in instance: a new instance starts empty.
            Measurement.Objects.Clear();
            Measurement.SelectedObjects.Clear();
            Measurement.PickedObject = null;
            // Replaces Measurement.Config with the saved configurations, or with the pixel
            // default.
            LoadConfig();
            // Empty step 0 that the first Undo returns to.
            _history.Add(new List<Tuple<VerexListObject, object>>());
        }

        #region Settings (IMeasurementController)
        /// <summary>
        /// When false, OnLoad makes no Hardness button and the setter ignores
        /// ToolType.HardnessData.
        /// </summary>
        public bool HardnessAvailable { get; set; }

        public bool InitUndoRedoButtons { get; set; }

        /// <summary>
        /// When false, OnLoad puts the buttons in the "Measurement" tab whatever MeasurementTab
        /// holds.
        /// </summary>
        public bool CustomMeasureTabTabEnabled { get; set; }

        public string MeasurementTab { get; set; }

        public string ConfigTab { get; set; }

        /// <summary>
        /// Adds only the magnifications box. Without it OnSaveConfiguration passes no list, and the
        /// configuration keeps its magnifications.
        /// </summary>
        public bool ShowMagnificationConfigControls { get; set; }

        /// <summary>
        /// Corner of the scale bar. Alignments that are not left or centre place it at the right,
        /// and those that are not top or middle place it at the bottom.
        /// </summary>
        public ContentAlignment ScalingAlignment { get; set; }
        #endregion

        #region Tools, undo and redo (IMeasurementController)
        public event EventHandler UndoRedoStackChanged;

        public event EventHandler SelectedToolTypeChanged;

        public event EventHandler ConfigurationChanged;

        public bool UndoEnabled
        {
            // Step 0 is the empty start, so undo is possible from index 1 on.
            get { return _historyIndex > 0; }
        }

        public bool RedoEnabled
        {
            // True while redo steps remain after the current index; Commit removes them.
            get { return _historyIndex < _history.Count - 1; }
        }

        public ToolType SelectedToolType
        {
            get { return _selectedToolType; }
            set
            {
                // Hardness is ignored without a message when it is not available.
                if (value == ToolType.HardnessData && !HardnessAvailable)
                    return;
                // Choosing the current tool again keeps the points already drawn and raises no
                // event.
                if (value == _selectedToolType)
                    return;
                lock (Measurement.SyncRoot)
                {
                    // Switching tools drops a half-drawn shape and ends a drag; the selection
                    // survives only in the Select tool.
                    _selectedToolType = value;
                    _points.Clear();
                    _dragging = false;
                    if (value != ToolType.Select)
                        Measurement.SelectedObjects.Clear();
                }
                // Buttons do not check themselves, so only the chosen tool's button ends up
                // checked. With Calib chosen, none is.
                foreach (var kv in _toolButtons)
                {
                    kv.Value.Checked = kv.Key == value;
                }
                SelectedToolTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Undo()
        {
            // Returns whether a further undo is possible, not whether this one ran. With steps
            // [empty, A] at index 1, the index goes to 0 and the method returns false.
            if (UndoEnabled)
            {
                _historyIndex--;
                RestoreHistory();
            }
            return UndoEnabled;
        }

        public bool Redo()
        {
            // Like Undo: returns whether another redo remains after this one.
            if (RedoEnabled)
            {
                _historyIndex++;
                RestoreHistory();
            }
            return RedoEnabled;
        }
        #endregion

        #region Configurations (IMeasurementController)
        public List<string> Configurations
        {
            // A new list of names each call; changing it does not change the configurations.
            get { return Measurement.Config.Configurations.Select(c => c.Name).ToList(); }
        }

        public string SelectedConfiguration
        {
            get { return Measurement.Config.SelectedConfiguration.Name; }
            set
            {
                // Selecting the current name again saves nothing and leaves the labels as they
                // are.
                if (value == SelectedConfiguration)
                    return;
                // A name that matches no configuration selects the first one, because
                // SelectedConfiguration falls back to it.
                Measurement.Config.Selected = value;
                SaveConfig();
                OnConfigurationChanged();
            }
        }

        public List<string> ConfigZoomFactors
        {
            get { return Measurement.Config.SelectedConfiguration.ZoomFactors.ToList(); }
        }

        public string SelectedZoomFactor
        {
            get { return Measurement.Config.SelectedConfiguration.SelectedZoomFactor; }
            set
            {
                // Changes the magnification of the selected configuration only. Dpi multiplies by
                // it, so every label is recomputed.
                if (value == SelectedZoomFactor)
                    return;
                Measurement.Config.SelectedConfiguration.SelectedZoomFactor = value;
                SaveConfig();
                UpdateAnnotations();
            }
        }

        /// <summary>
        /// Makes or changes the configuration called name and selects it: its unit, its
        /// magnifications (when given) and, when a calibration line is drawn, its scale, the line
        /// being length units long at the selected magnification. A new configuration without a
        /// calibration line measures in pixels only.
        /// </summary>
        public void SaveConfiguration(string name, MeasurementUnit unit, float length, List<string> zoomFactors)
        {
            // OnSaveConfiguration catches this exception and shows its message.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The configuration needs a name.");
            // A new configuration starts with the magnifications of the one selected now.
            var current = Measurement.Config.SelectedConfiguration;
            var c = Measurement.Config.Configurations.FirstOrDefault(x => x.Name == name);
            if (c == null)
            {
                // A new non-pixel configuration needs both a calibration line and a positive
                // length. An existing one may change its unit without them and keeps its scale.
                if (unit != MeasurementUnit.Pixel && (_calibObject == null || length <= 0))
                    throw new InvalidOperationException("Draw a calibration line and enter its length first.");
                c = new Configuration()
                {
                    Name = name,
                    Scale = 1.0f,
                    ZoomFactors = current.ZoomFactors.ToList(),
                    SelectedZoomFactor = current.SelectedZoomFactor
                };
                Measurement.Config.Configurations.Add(c);
            }
            c.Unit = unit;
            // A null or empty list keeps the current magnifications. When the selected
            // magnification is not in the new list, the first entry is chosen.
            if (zoomFactors != null && zoomFactors.Count > 0)
            {
                c.ZoomFactors = zoomFactors;
                if (!zoomFactors.Contains(c.SelectedZoomFactor))
                    c.SelectedZoomFactor = zoomFactors[0];
            }
            // Pixel resets Scale to 1. Otherwise Scale is line pixels / length / magnification: a
            // 500-pixel line entered as 2 at "10x" gives 25. Dpi is then 250, so the line measures
            // 2 again. Without a line and length, Scale is left unchanged.
            if (unit == MeasurementUnit.Pixel)
            {
                c.Scale = 1.0f;
            }
            else if (_calibObject != null && length > 0)
            {
                // Pixels per unit at a magnification of 1.
                c.Scale = _calibObject.Length / length / Measurement.ZoomFactorValue(c.SelectedZoomFactor);
                // Dropped under the lock because the overlay draws _calibObject. Each calibration
                // therefore needs a newly drawn line.
                lock (Measurement.SyncRoot)
                {
                    _calibObject = null;
                }
            }
            // Selects the saved configuration, writes the file, then refreshes the labels, the
            // controls and the listeners.
            Measurement.Config.Selected = name;
            SaveConfig();
            OnConfigurationChanged();
        }

        /// <summary>
        /// Labels first, so handlers of ConfigurationChanged already see the new values.
        /// </summary>
        private void OnConfigurationChanged()
        {
            UpdateAnnotations();
            UpdateConfigControls();
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The file the configurations are kept in between runs.
        /// </summary>
        private static string ConfigFile
        {
            get
            {
                // Per-user application-data folder, in a subfolder named after the host
                // application.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RenbeTo.Net.MainViewModel.ApplicationName, "MeasurementConfigurations.xml");
            }
        }

        private void LoadConfig()
        {
            // The default is set first, so a missing, unreadable or empty file leaves a working
            // pixel configuration. Errors are logged, not thrown.
            Measurement.Config = MeasurementConfig.CreateDefault();
            try
            {
                if (File.Exists(ConfigFile))
                {
                    var c = (MeasurementConfig)Util.Serialization.DeserializeFromXML(typeof(MeasurementConfig), ConfigFile);
                    // A file is accepted only with at least one configuration, since
                    // SelectedConfiguration falls back to Configurations[0].
                    if (c != null && c.Configurations != null && c.Configurations.Count > 0)
                        Measurement.Config = c;
                }
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
            }
        }

        private void SaveConfig()
        {
            try
            {
                // Creates the folder on first save. A failed write is logged, and the
                // configuration stays in memory.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                Util.Serialization.SerializeToXML(typeof(MeasurementConfig), Measurement.Config, ConfigFile);
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
            }
        }
        #endregion

        #region IPlugin
        /// <summary>
        /// Builds the tool buttons and the configuration controls and follows the live view's
        /// mouse, key and overlay events.
        /// </summary>
        public void OnLoad(PluginContext context)
        {
            _context = context;
            Measurement.View = context.View;
            // Layer for the value labels, created before any object is made.
            Measurement.AnnotationLayer = context.View.AddLiveViewOverlayLayer(1000);

            // Tab for the tool and undo buttons.
            string tab = CustomMeasureTabTabEnabled ? MeasurementTab : "Measurement";
            foreach (var t in ToolButtons)
            {
                if (t.Item1 == ToolType.HardnessData && !HardnessAvailable)
                    continue;
                // Button id is "cmdMeasure" followed by the tool's enum name.
                var btn = context.View.AddMenuButton(tab, "Tools", "cmdMeasure" + t.Item1);
                btn.Text = t.Item2;
                // Check marks are set only by the SelectedToolType setter.
                btn.AutoCheckOnClick = false;
                btn.Checked = t.Item1 == _selectedToolType;
                btn.Tag = t.Item1;
                // The tool is read from the clicked button's Tag.
                btn.Click += (s, e) => SelectedToolType = (ToolType)((IMenuButton)s).Tag;
                _toolButtons[t.Item1] = btn;
            }
            if (InitUndoRedoButtons)
            {
                _undoButton = context.View.AddMenuButton(tab, "Edit", "cmdMeasureUndo");
                _undoButton.Text = "Undo";
                _undoButton.Click += (s, e) => Undo();
                _redoButton = context.View.AddMenuButton(tab, "Edit", "cmdMeasureRedo");
                _redoButton.Text = "Redo";
                _redoButton.Click += (s, e) => Redo();
                // Disables both buttons while the history holds only the empty start.
                UpdateUndoRedoButtons();
            }
            // The calibration panel goes to ConfigTab, which may differ from the tools' tab.
            CreateConfigControls(context.View.AddMenuPanel(ConfigTab, "Calibration", "MeasurementCalibration"));

            // Dispose removes these same handlers.
            context.MouseDown += OnMouseDown;
            context.MouseMove += OnMouseMove;
            context.MouseUp += OnMouseUp;
            context.MouseDoubleClick += OnMouseDoubleClick;
            context.KeyDown += OnKeyDown;
            context.RenderOverlay += OnRenderOverlay;
        }

        /// <summary>
        /// The plug-in's texts are English only; there is nothing to switch.
        /// </summary>
        public void SetLanguage(string lang)
        {
        }

        /// <summary>
        /// Stops following the host's events.
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose again, or before OnLoad, does nothing.
            if (_context == null)
                return;
            _context.MouseDown -= OnMouseDown;
            _context.MouseMove -= OnMouseMove;
            _context.MouseUp -= OnMouseUp;
            _context.MouseDoubleClick -= OnMouseDoubleClick;
            _context.KeyDown -= OnKeyDown;
            _context.RenderOverlay -= OnRenderOverlay;
            _context = null;
        }
        #endregion

        #region Configuration controls
        private void CreateConfigControls(Panel panel)
        {
            // Fixed layout in rows 30 pixels apart. The panel's size is not changed when the
            // magnifications row is added.
            panel.Size = new Size(470, 96);
            int y = 4;
            AddLabel(panel, "Configuration", 4, y);
            _txtName = new TextBox() { Parent = panel, Location = new Point(100, y), Width = 140 };
            AddLabel(panel, "Unit", 250, y);
            // Items are added in enum order, so SelectedIndex equals (int)unit.
            // UpdateConfigControls and OnSaveConfiguration rely on this both ways.
            _cboUnit = new ComboBox() { Parent = panel, Location = new Point(290, y), Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (MeasurementUnit u in Enum.GetValues(typeof(MeasurementUnit)))
            {
                _cboUnit.Items.Add(u.ToFriendlyString());
            }
            y += 30;
            var btnCalib = new Button() { Parent = panel, Location = new Point(4, y), Width = 90, Text = "Calibrate" };
            // Calib has no tool button and is chosen only here. Two clicks then make the
            // calibration line.
            btnCalib.Click += (s, e) => SelectedToolType = ToolType.Calib;
            AddLabel(panel, "Line length", 100, y);
            _txtLength = new TextBox() { Parent = panel, Location = new Point(180, y), Width = 60 };
            var btnSave = new Button() { Parent = panel, Location = new Point(290, y), Width = 80, Text = "Save" };
            btnSave.Click += (s, e) => OnSaveConfiguration();
            if (ShowMagnificationConfigControls)
            {
                y += 30;
                AddLabel(panel, "Magnifications", 4, y);
                _txtZoomFactors = new TextBox() { Parent = panel, Location = new Point(100, y), Width = 270 };
            }
            UpdateConfigControls();
        }

        private static void AddLabel(Panel panel, string text, int x, int y)
        {
            // The label is kept only through Parent. Moving it 3 pixels down lines its text up
            // with the box beside it.
            new Label() { Parent = panel, Text = text, Location = new Point(x, y + 3), AutoSize = true };
        }

        private void UpdateConfigControls()
        {
            // Nothing to fill before CreateConfigControls runs.
            if (_txtName == null)
                return;
            var c = Measurement.Config.SelectedConfiguration;
            _txtName.Text = c.Name;
            // The index equals the enum value because of the item order.
            _cboUnit.SelectedIndex = (int)c.Unit;
            if (_txtZoomFactors != null)
                _txtZoomFactors.Text = string.Join(";", c.ZoomFactors);
        }

        private void OnSaveConfiguration()
        {
            try
            {
                // An empty box gives 0, meaning no calibration. A comma is accepted as the decimal
                // point, and a parse error reaches the catch below.
                float length = 0;
                if (!string.IsNullOrWhiteSpace(_txtLength.Text))
                    length = float.Parse(_txtLength.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                List<string> zoomFactors = null;
                if (_txtZoomFactors != null)
                    zoomFactors = _txtZoomFactors.Text.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // The name is trimmed, so names that differ only in outer spaces are saved as one
                // configuration.
                SaveConfiguration(_txtName.Text.Trim(), (MeasurementUnit)_cboUnit.SelectedIndex, length, zoomFactors);
                // Cleared only after a successful save, so a rejected length stays in the box for
                // correction.
                _txtLength.Text = string.Empty;
            }
            catch (Exception ex)
            {
                // Errors are shown as an information box; no state is changed by a failed save.
                MessageBox.Show(ex.Message, "Calibration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion

        #region Mouse and keys
        private BaseTool CurrentTool
        {
            // Null when ToolEnumerator gives no BaseTool; every caller checks for that.
            get { return ToolEnumerator.GetTool(_selectedToolType) as BaseTool; }
        }

        private int MinimumPoints
        {
            get
            {
                // Two points for the calibration line. Without a tool the value is -1, so
                // OnMouseDown starts no drawing.
                if (_selectedToolType == ToolType.Calib)
                    return 2;
                var tool = CurrentTool;
                return tool != null ? tool.MinimumPoints : -1;
            }
        }

        private bool IsMultiPointTool
        {
            get
            {
                var tool = CurrentTool;
                return tool != null && tool.IsMultiPointTool;
            }
        }

        /// <summary>
        /// The topmost object with a handle (or, with pickLine, its line) at the window point.
        /// </summary>
        private BaseMeasurementObject FindObjectAt(Point p, bool pickLine)
        {
            // The calibration line is tested first and wins over every object.
            if (_calibObject != null && _calibObject.checkMouseOver(p.X, p.Y, pickLine))
                return _calibObject;
            BaseMeasurementObject hit = null;
            // Newest first, so the object drawn last, and shown on top, is the one returned.
            for (int i = Measurement.Objects.Count - 1; i >= 0; i--)
            {
                // Every object is tested so a missed one clears its picked handle.
                if (Measurement.Objects[i].checkMouseOver(p.X, p.Y, pickLine) && hit == null)
                    hit = Measurement.Objects[i];
            }
            return hit;
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button picks, draws or erases.
            if (e.Button != MouseButtons.Left)
                return;
            bool changed = false;
            lock (Measurement.SyncRoot)
            {
                PointF p = Measurement.DataPointFromWindowPoint(e.Location);
                _mouse = p;
                // Before a drawing starts, a press on an object picks or erases it. A new shape
                // can only start on empty space.
                if (_points.Count == 0)
                {
                    // Select and Eraser also hit an object's line; drawing tools hit only its
                    // handles.
                    bool pickTool = _selectedToolType == ToolType.Select || _selectedToolType == ToolType.Eraser;
                    var hit = FindObjectAt(e.Location, pickTool);
                    if (hit != null)
                    {
                        if (_selectedToolType == ToolType.Eraser)
                        {
                            // The eraser cannot remove the calibration line.
                            if (hit != _calibObject)
                            {
                                RemoveObject(hit);
                                changed = true;
                            }
                        }
                        else
                        {
                            // Starts a drag. Outside the Select tool, dragging a handle edits the
                            // object without changing the selection.
                            Measurement.PickedObject = hit;
                            if (_selectedToolType == ToolType.Select)
                            {
                                Measurement.SelectedObjects.Clear();
                                Measurement.SelectedObjects.Add(hit);
                            }
                            _dragging = true;
                            _dragMoved = false;
                            _dragLast = p;
                        }
                    }
                    else if (_selectedToolType == ToolType.Select)
                    {
                        // A click on empty space in Select clears the selection.
                        Measurement.SelectedObjects.Clear();
                    }
                    else if (MinimumPoints > 0)
                    {
                        changed = AddPoint(p, e);
                    }
                }
                else
                {
                    // Once a shape has its first point, every click adds a point, even over
                    // another object.
                    changed = AddPoint(p, e);
                }
            }
            // Commit takes the lock itself, so it runs after this one is released.
            if (changed)
                Commit();
        }

        /// <summary>
        /// Adds a point to the object being drawn and creates the object when it is complete.
        /// Returns whether an object was created.
        /// </summary>
        private bool AddPoint(PointF p, MouseEventArgs e)
        {
            // A multi-point tool sees the press before the point is added. With CustomCloseEnabled
            // and enough points, it finishes without adding this click's point.
            var tool = CurrentTool;
            if (tool != null && tool.IsMultiPointTool)
            {
                tool.MouseMove(e, _points);
                if (tool.CustomCloseEnabled && _points.Count >= tool.MinimumPoints)
                    return Finish();
            }
            _points.Add(p);
            // Single-shape tools finish as soon as the count is reached; the calibration line, for
            // example, is made on the second point.
            if (!IsMultiPointTool && _points.Count >= MinimumPoints)
                return Finish();
            return false;
        }

        /// <summary>
        /// Creates the object from the points drawn. Returns whether a measurement object was
        /// created.
        /// </summary>
        private bool Finish()
        {
            // Copied and cleared first, so the points are gone even when creation fails.
            var points = _points.ToArray();
            _points.Clear();
            if (_selectedToolType == ToolType.Calib)
            {
                // The calibration line is not a measurement. Returning false records no undo step.
                _calibObject = new CalibObject(points[0], points[1]);
                return false;
            }
            var tool = CurrentTool;
            // Counts as created when CreateObject returns an object.
            return tool != null && tool.CreateObject(points) != null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            lock (Measurement.SyncRoot)
            {
                PointF p = Measurement.DataPointFromWindowPoint(e.Location);
                _mouse = p;
                var picked = Measurement.PickedObject;
                // A MOVE_ALL pick shifts the whole object by the step since the last event;
                // otherwise the picked handle goes to the mouse point.
                if (_dragging && picked != null)
                {
                    if (picked.PickedIndex == BaseMeasurementObject.MOVE_ALL)
                        picked.Move(p.X - _dragLast.X, p.Y - _dragLast.Y);
                    else
                        picked.Update(p, Point.Empty);
                    _dragLast = p;
                    _dragMoved = true;
                }
                else if (_points.Count > 0)
                {
                    var tool = CurrentTool;
                    if (tool != null)
                        tool.MouseMove(e, _points);
                }
                else
                {
                    // Hovering re-picks on every move, so PickedObject follows the mouse.
                    bool pickTool = _selectedToolType == ToolType.Select || _selectedToolType == ToolType.Eraser;
                    Measurement.PickedObject = FindObjectAt(e.Location, pickTool);
                }
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            bool changed = false;
            lock (Measurement.SyncRoot)
            {
                // A drag records an undo step only if the object moved and it was not the
                // calibration line.
                if (_dragging)
                {
                    _dragging = false;
                    changed = _dragMoved && Measurement.PickedObject != _calibObject;
                }
                else if (_points.Count > 0 && !IsMultiPointTool)
                {
                    // A drag while drawing sets the next point where the button is released.
                    var last = Measurement.MousePointFromDataPoint(_points[_points.Count - 1]);
                    // The release adds a point only when it is more than 5 window pixels from the
                    // last point. Press at A and release 40 pixels away gives two points, so a
                    // two-point shape can be drawn in one drag.
                    if (last.Distance(e.Location) > 5)
                        changed = AddPoint(Measurement.DataPointFromWindowPoint(e.Location), e);
                }
            }
            if (changed)
                Commit();
        }

        private void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            bool changed = false;
            lock (Measurement.SyncRoot)
            {
                // A double click finishes only multi-point tools.
                if (_points.Count == 0 || !IsMultiPointTool)
                    return;
                // The second click of the double click added the same point again.
                while (_points.Count > 1 && Measurement.MousePointFromDataPoint(_points[_points.Count - 1]).Distance(Measurement.MousePointFromDataPoint(_points[_points.Count - 2])) < 4)
                    _points.RemoveAt(_points.Count - 1);
                // If fewer than the minimum points remain after trimming, the drawing stays open
                // for more clicks.
                if (_points.Count >= MinimumPoints)
                    changed = Finish();
            }
            if (changed)
                Commit();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            bool changed = false;
            lock (Measurement.SyncRoot)
            {
                // Escape drops a half-drawn shape and records no undo step; a drag in progress is
                // not ended.
                if (e.KeyCode == Keys.Escape)
                {
                    _points.Clear();
                }
                else if (e.KeyCode == Keys.Delete && Measurement.SelectedObjects.Count > 0)
                {
                    // Iterates over a copy, because RemoveObject also removes from
                    // SelectedObjects.
                    foreach (var o in Measurement.SelectedObjects.ToList())
                        RemoveObject(o);
                    changed = true;
                }
            }
            if (changed)
                Commit();
        }

        /// <summary>
        /// The caller holds SyncRoot. The object stays in earlier history steps, so Undo can bring
        /// back this same instance.
        /// </summary>
        private void RemoveObject(BaseMeasurementObject obj)
        {
            Measurement.Objects.Remove(obj);
            Measurement.SelectedObjects.Remove(obj);
            if (Measurement.PickedObject == obj)
                Measurement.PickedObject = null;
            // The label lives in the separate annotation layer, so it is hidden here rather than
            // just left undrawn.
            obj.Annotation.Visible = false;
        }
        #endregion

        #region Undo and redo
        /// <summary>
        /// Records the objects as they are now as the newest step; later steps are dropped.
        /// </summary>
        private void Commit()
        {
            lock (Measurement.SyncRoot)
            {
                // Only VerexListObject instances are recorded. Each step keeps the object itself
                // and its SaveState, and Undo puts back these same instances.
                var state = Measurement.Objects.OfType<VerexListObject>().Select(o => Tuple.Create(o, o.SaveState())).ToList();
                // Drops the redo steps. With 4 steps at index 1 after two undos, RemoveRange(2, 2)
                // removes steps 2 and 3, and the new step becomes index 2.
                _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                _history.Add(state);
                _historyIndex = _history.Count - 1;
            }
            UpdateUndoRedoButtons();
            UndoRedoStackChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RestoreHistory()
        {
            lock (Measurement.SyncRoot)
            {
                // Every current label is hidden first, because objects missing from this step
                // would otherwise keep showing theirs.
                var state = _history[_historyIndex];
                foreach (var o in Measurement.Objects)
                {
                    o.Annotation.Visible = false;
                }
                Measurement.Objects.Clear();
                Measurement.PickedObject = null;
                Measurement.SelectedObjects.Clear();
                _points.Clear();
                _dragging = false;
                // After each state is restored, the label positions are recomputed from the live
                // view size.
                var size = Measurement.View.LiveViewSize;
                foreach (var s in state)
                {
                    s.Item1.RestoreState(s.Item2);
                    s.Item1.RestoreFromRelativeLocation(size);
                    Measurement.Objects.Add(s.Item1);
                }
            }
            UpdateUndoRedoButtons();
            UndoRedoStackChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateUndoRedoButtons()
        {
            // Buttons exist only when InitUndoRedoButtons was set at load.
            if (_undoButton != null)
                _undoButton.Enabled = UndoEnabled;
            if (_redoButton != null)
                _redoButton.Enabled = RedoEnabled;
        }
        #endregion

        #region Overlay
        /// <summary>
        /// Shows every object's values again (after the unit or scale changed).
        /// </summary>
        private void UpdateAnnotations()
        {
            // Under the lock, because the overlay reads the same objects on the render thread.
            lock (Measurement.SyncRoot)
            {
                foreach (var o in Measurement.Objects)
                {
                    o.UpdateAnnotationText();
                }
            }
        }

        private void OnRenderOverlay(object sender, RenderOverlayEventArgs e)
        {
            var r = e.Renderer;
            lock (Measurement.SyncRoot)
            {
                // Zoom, pan or rotation moved the objects on screen: their labels follow.
                var w0 = Measurement.RenderPointFromDataPoint(new PointF(0, 0));
                // Two mapped reference points change with zoom, pan or rotation, so comparing them
                // detects any change of view.
                var w1 = Measurement.RenderPointFromDataPoint(new PointF(100, 100));
                // Labels are repositioned only when the mapping changed, not on every frame.
                if (w0 != _lastW0 || w1 != _lastW1)
                {
                    _lastW0 = w0;
                    _lastW1 = w1;
                    var size = Measurement.View.LiveViewSize;
                    foreach (var o in Measurement.Objects)
                    {
                        o.RestoreFromRelativeLocation(size);
                    }
                }

                // Drawing order is objects oldest first, then the calibration line with its
                // handles, then the shape being drawn, then the scale bar on top.
                foreach (var o in Measurement.Objects)
                {
                    o.RenderOverlay(r);
                }
                if (_calibObject != null)
                {
                    _calibObject.RenderOverlay(r);
                    _calibObject.DrawEdges(r);
                }

                // The preview is a yellow polyline through the points, ending at the mouse.
                if (_points.Count > 0)
                {
                    r.LineWidth = 1;
                    r.Color = Color.Yellow;
                    for (int i = 0; i < _points.Count; i++)
                    {
                        var a = Measurement.RenderPointFromDataPoint(_points[i]);
                        var b = Measurement.RenderPointFromDataPoint(i + 1 < _points.Count ? _points[i + 1] : _mouse);
                        r.DrawLine(a, b);
                    }
                    var tool = CurrentTool;
                    if (tool != null)
                        tool.RenderOverlay(r, _points);
                }
                RenderScaleBar(r);
            }
        }

        /// <summary>
        /// A bar of a round length (1, 2 or 5 times a power of ten units, about 120 screen
        /// pixels) in the ScalingAlignment corner of the live view.
        /// </summary>
        private void RenderScaleBar(IRenderer r)
        {
            // Screen pixels per data pixel, taken from how far one data pixel along X lands on
            // screen.
            float zoom = Measurement.RenderPointFromDataPoint(new PointF(0, 0)).Distance(Measurement.RenderPointFromDataPoint(new PointF(1, 0)));
            float pxPerUnit = Measurement.Dpi * zoom;
            // Zero or negative scaling draws no bar, which avoids taking the logarithm of a
            // non-positive value.
            if (pxPerUnit <= 0)
                return;
            // With Dpi 25 and zoom 2, there are 50 screen pixels per unit and units is 2.4. pow is
            // then 1 and m is 2.4, so len is 2 and the bar is 100 pixels long.
            double units = 120.0 / pxPerUnit;
            double pow = Math.Pow(10, Math.Floor(Math.Log10(units)));
            double m = units / pow;
            double len = (m >= 5 ? 5 : m >= 2 ? 2 : 1) * pow;
            float bar = (float)(len * pxPerUnit);
            string text = string.Format("{0} {1}", Measurement.Round((float)len), Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString());

            // The font is reused for the same renderer and loaded again for a new one.
            if (_font == null || _fontRenderer != r)
            {
                _font = r.LoadFont("Arial", 10, FontStyle.Bold);
                _fontRenderer = r;
            }
            var ts = r.MeasureString(text, _font);
            var size = Measurement.View.LiveViewSize;
            var a = ScalingAlignment;
            // A 30-pixel margin from the chosen side; centred bars start half the free width in.
            float x = (a == ContentAlignment.TopLeft || a == ContentAlignment.MiddleLeft || a == ContentAlignment.BottomLeft) ? 30
                : (a == ContentAlignment.TopCenter || a == ContentAlignment.MiddleCenter || a == ContentAlignment.BottomCenter) ? (size.Width - bar) / 2
                : size.Width - 30 - bar;
            // y is the bar's line. Top placements move it down by the text height, so the text
            // above it stays on screen.
            float y = (a == ContentAlignment.TopLeft || a == ContentAlignment.TopCenter || a == ContentAlignment.TopRight) ? 30 + ts.Height
                : (a == ContentAlignment.MiddleLeft || a == ContentAlignment.MiddleCenter || a == ContentAlignment.MiddleRight) ? size.Height / 2
                : size.Height - 30;

            r.Rotation = 0;
            r.Scaling = new SizeF(1, 1);
            r.Alpha = 1;
            r.LineWidth = 3;
            r.Color = Color.Black;
            // A black box behind the text and bar, 4 pixels wider on each side than the longer of
            // the two.
            r.DrawFilledRectangle(x - 4, y - ts.Height - 6, Math.Max(bar, ts.Width) + 8, ts.Height + 14);
            r.Color = Color.White;
            r.DrawLine(x, y, x + bar, y);
            r.DrawLine(x, y - 4, x, y + 4);
            r.DrawLine(x + bar, y - 4, x + bar, y + 4);
            r.DrawText(text, x, y - ts.Height - 4, _font);
            // Restores the line width the objects and the preview expect.
            r.LineWidth = 1;
        }
        #endregion
    }
}
