/*
 * Wraps a device property item, or creates a virtual one, as an ICProperty tied to its image
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICProperty : PropertyBase
    {
        public ImageSource Source { get; protected set; }

        static ICProperty()
        {
            // The static constructor sets the localization resource once, before the first
            // ICProperty is created.
            Util.LocalizationManager.Resource = Localization.ResourceManager;
        }

        public ICProperty(ICImageSource source, VCDPropertyItem item) : base(ICPropertyFactory.PropertyIDs[item.ItemGUID], item.ItemGUID, "Virtual")
        {
            Source = source;
            // Category is the key of the first category-map entry whose ID list holds this item's
            // Guid; with no match, the default entry's Key is taken.
            Category = source.IC.VCDPropertyItems.CategoryMap.ItemIDs.FirstOrDefault(i => i.Value.Any(v => v == item.ItemGUID)).Key;

            List<ICPropertyElement> elements = new List<ICPropertyElement>();
            foreach (VCDPropertyElement element in item.Elements)
            {
                elements.Add(new ICPropertyElement(this, element));
            }

            Elements = elements;
        }

        public ICProperty(ICImageSource source, PropertyID id, Guid guid, string category = "Virtual") : base(id, guid, category)
        {
            Source = source;
            Name = ID.ToFriendlyString();
        }
    }
}
