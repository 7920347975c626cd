using System;
using System.Collections.Generic;
using System.Drawing;

namespace PluginInterface
{
    /// <summary>
    /// The measurement plug-in as the host drives it. The host sets the settings in its
    /// PluginManager.PreloadFilters hook, before the plug-in builds its menus in OnLoad.
    /// </summary>
    public interface IMeasurementController
    {
        /// <summary>
        /// Whether the hardness tool is offered.
        /// </summary>
        bool HardnessAvailable { get; set; }

        /// <summary>
        /// Whether the plug-in adds its own undo and redo buttons.
        /// </summary>
        bool InitUndoRedoButtons { get; set; }

        /// <summary>
        /// Whether the tool buttons go into the host's tab named by MeasurementTab instead of the
        /// plug-in's own tab.
        /// </summary>
        bool CustomMeasureTabTabEnabled { get; set; }

        /// <summary>
        /// Name of the host tab that receives the tool buttons.
        /// </summary>
        string MeasurementTab { get; set; }

        /// <summary>
        /// Name of the host tab that receives the configuration (calibration) controls.
        /// </summary>
        string ConfigTab { get; set; }

        /// <summary>
        /// Whether the configuration controls include the magnification list.
        /// </summary>
        bool ShowMagnificationConfigControls { get; set; }

        /// <summary>
        /// Corner of the live view where the scale bar is drawn.
        /// </summary>
        ContentAlignment ScalingAlignment { get; set; }

        /// <summary>
        /// Whether Undo can go back a step.
        /// </summary>
        bool UndoEnabled { get; }

        /// <summary>
        /// Whether Redo can go forward a step.
        /// </summary>
        bool RedoEnabled { get; }

        /// <summary>
        /// The active tool; setting it raises SelectedToolTypeChanged.
        /// </summary>
        ToolType SelectedToolType { get; set; }

        /// <summary>
        /// The magnifications of the selected configuration, as shown on their buttons.
        /// </summary>
        List<string> ConfigZoomFactors { get; }

        /// <summary>
        /// The selected magnification (one of ConfigZoomFactors).
        /// </summary>
        string SelectedZoomFactor { get; set; }

        /// <summary>
        /// The names of the configurations.
        /// </summary>
        List<string> Configurations { get; }

        /// <summary>
        /// The name of the selected configuration; setting another raises ConfigurationChanged.
        /// </summary>
        string SelectedConfiguration { get; set; }

        /// <summary>
        /// The undo or redo stack changed.
        /// </summary>
        event EventHandler UndoRedoStackChanged;

        /// <summary>
        /// SelectedToolType changed.
        /// </summary>
        event EventHandler SelectedToolTypeChanged;

        /// <summary>
        /// The selected configuration changed, or a configuration was made or changed.
        /// </summary>
        event EventHandler ConfigurationChanged;

        /// <summary>
        /// Goes back one step; returns UndoEnabled afterwards.
        /// </summary>
        bool Undo();

        /// <summary>
        /// Goes forward one step; returns RedoEnabled afterwards.
        /// </summary>
        bool Redo();
    }
}
