using System.Collections.Generic;
using System.Linq;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// The device tab's properties group.
    /// </summary>
    partial class MainViewController
    {
        /// <summary>
        /// Rebuilds the properties group for the open device: the multi-frame output (WDR)
        /// button, the auto focus button and, when PropertyMenuControlsEnabled, one drop-down
        /// page button per property category. The group is cleared first, so buttons and their
        /// click handlers are not added twice.
        /// </summary>
        private void UpdatePropertiesMenu()
        {
            this.View.ClearMenu(MenuIDs.Tab_Device, MenuIDs.Group_Properties);
            this._wdrButton = null;
            if (!this.DeviceValid)
            {
                return;
            }
            this.UpdateWdrMenu();
            this.AddAutoFocusButton();
            if (this.PropertyMenuControlsEnabled)
            {
                // Virtual properties belong to the program, not to the device, and get no page.
                foreach (var category in this.Model.Device.Properties.Select(p => p.Category).Where(c => c != "Virtual").Distinct().ToList())
                {
                    var ids = this.Model.Device.Properties.Where(p => p.Category == category).Select(p => p.ID).ToArray();
                    this.AddGeneicPropertyButton(category, new List<PropertyElementID>(), ids);
                }
            }
        }
    }
}
