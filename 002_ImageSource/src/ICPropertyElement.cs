/*
 * Wraps device property elements, or builds empty ones for virtual properties, and turns each
 * device interface into the matching IC wrapper. IDMap picks the wrapper type by interface kind
 * and CreateItf builds it by reflection; AddInterface attaches interfaces later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICPropertyElement : PropertyElementBase
    {
        #region "BRARERIX.Imaging.PropertyInterface" <==> "ImageSource.PropertyInterface"

        /// <summary>
        /// An interface kind that ICPropertyFactory.InterfaceIDs yields but that has no entry here
        /// causes a KeyNotFoundException in the device constructor.
        /// </summary>
        static Dictionary<PropertyInterfaceID, Type> IDMap = new Dictionary<PropertyInterfaceID, Type>() {
            { PropertyInterfaceID.AbsoluteValue, typeof(ICAbsoluteValueInterface) },
            { PropertyInterfaceID.Button, typeof(ICButtonInterface) },
            { PropertyInterfaceID.MapStrings, typeof(ICListInterface) },
            { PropertyInterfaceID.Range, typeof(ICRangeInterface) },
            { PropertyInterfaceID.Switch, typeof(ICSwitchInterface) }
        };

        static PropertyInterface CreateItf(ICPropertyElement elem, Type type, PropertyInterfaceID id, VCDPropertyInterface vcdItf)
        {
            // Activator chooses the constructor by the runtime types of the three arguments, so
            // vcdItf must be the device type that wrapper takes, such as VCDRangeProperty for
            // ICRangeInterface; otherwise MissingMethodException is thrown.
            return Activator.CreateInstance(type, new object[] { elem, id, vcdItf }) as ICPropertyInterface;
        }

        #endregion

        private static string GetElementName(string key)
        {
            // Example: "Auto Max" becomes the resource key "PropertyElementIDStr_Auto_Max";
            // GetString returns null when no such resource exists, and the caller then uses the
            // raw name.
            string sanKey = key.Replace('-', '_');
            sanKey = sanKey.Replace(' ', '_');
            return Localization.ResourceManager.GetString("PropertyElementIDStr_" + sanKey);
        }

        public ICPropertyElement(Property property, PropertyElementID id, IEnumerable<PropertyInterface> interfaces, Guid guid)
            : base(property, id, guid)
        {
            Name = id.ToString();
            Interfaces = interfaces;
        }

        /// <summary>
        /// Wraps a device element: its ID comes from ICPropertyFactory.ElementIDs and each device
        /// interface with a known kind becomes its wrapper from IDMap. Throws KeyNotFoundException
        /// for an element Guid that has no entry.
        /// </summary>
        public ICPropertyElement(Property property, VCDPropertyElement element)
            : base(property, ICPropertyFactory.ElementIDs[element.ElementGUID], element.ElementGUID)
        {
            Name = GetElementName(element.Name) ?? element.Name;
            // Device interfaces with unknown Guids are skipped; ToList builds the wrappers once,
            // here, instead of on each enumeration.
            Interfaces = (from itf in element.Interfaces
                          where ICPropertyFactory.InterfaceIDs.ContainsKey(itf.InterfaceGUID)
                          let id = ICPropertyFactory.InterfaceIDs[itf.InterfaceGUID]
                          select CreateItf(this, IDMap[id], id, itf)).ToList();
        }

        public ICPropertyElement(Property property, PropertyElementID id)
            : base(property, id, ICPropertyFactory.ElementGuid(id))
        {
            Name = id.ToString();
            Interfaces = new List<PropertyInterface>();
        }

        public void AddInterface(PropertyInterface itf)
        {
            // Copies into a new list and assigns it, so this works whatever collection Interfaces
            // currently holds.
            List<PropertyInterface> interfaces = Interfaces.ToList();
            interfaces.Add(itf);
            Interfaces = interfaces;
        }


    }
}
