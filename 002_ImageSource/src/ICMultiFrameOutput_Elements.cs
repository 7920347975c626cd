/*
 * Adds two extra switch elements, Auto and Stacking, to an existing multi-frame output property.
 * Init creates each element around an empty interface list, builds that element's switch wrapper
 * and puts it in the list, then attaches both elements to the property in one call. Each wrapper
 * finds the property's Value element and its Switch interface when it is built, and reads that
 * switch on every Available check, so both new switches are offered only while the mode switch is
 * on. Their own on/off state is kept in the wrapper's field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    public static class ICMultiFrameOutput_Elements
    {
        /// <summary>
        /// Fixed identity Guids for the two added elements and their interfaces; the Stacking
        /// element's Guid is internal and so visible across the assembly, while the rest are
        /// private.
        /// </summary>
        private static Guid ICMultiFrameOutputAutoElement = Guid.Parse("{ec1b57e6-2592-4a35-85d8-f6932b4eac6f}");
        internal static Guid ICMultiFrameOutputStackingElement = Guid.Parse("{eaa69b63-1876-4408-80d9-e69407a9df07}");

        private static Guid ICMultiFrameOutputAutoInterface = Guid.Parse("{2bdba8e8-b58a-48d1-b25f-106b2d9b0bf9}");
        private static Guid ICMultiFrameOutputStackingInterface = Guid.Parse("{4416774f-343a-4024-9929-7fb30a5e0ea7}");

        /// <summary>
        /// Holds the Auto flag in memory; Default is always false, so Reset switches it off.
        /// </summary>
        private class ICMultiFrameOutputAutoItf : ICPropertyInterface, SwitchInterface
        {
            private ICImageSource _source = null;

            private bool _value = false;
            private bool _default = false;

            /// <summary>
            /// The Switch interface of the property's Value element, looked up once in the
            /// constructor; Available reads its current state on each call rather than keeping a
            /// copy.
            /// </summary>
            SwitchInterface _multiFrameOutputModeSwitch = null;

            public override bool Available
            {
                get
                {
                    return _multiFrameOutputModeSwitch.Switch;
                }
            }

            public override bool ReadOnly
            {
                get
                {
                    return false;
                }
            }

            public ICMultiFrameOutputAutoItf(Property multiFrameOutputPtroperty, ICPropertyElement element, Guid guid) : base(element, PropertyInterfaceID.Switch)
            {
                Guid = guid;
                element.Name = "Auto";
                _source = (element.Property as ICProperty).Source as ICImageSource;

                // First throws InvalidOperationException if the property has no Value element or
                // that element has no Switch interface, and the cast throws if the match is not a
                // SwitchInterface, so Init must run on a property that already has them.
                _multiFrameOutputModeSwitch = (SwitchInterface)multiFrameOutputPtroperty.Elements.First(e => e.ID == PropertyElementID.Value)
                                                                                        .Interfaces.First(i => i.ID == PropertyInterfaceID.Switch);


                Update();
            }

            public bool Switch
            {
                get
                {
                    return _value;
                }
                set
                {
                    // Listeners are asked first, and a cancelled change leaves _value as it was;
                    // there is no equality check, so setting the same value again still raises
                    // both events.
                    if (OnPropertyChange().Cancel)
                        return;
                    _value = value;

                    OnPropertyChanged();
                }
            }

            public bool Default
            {
                get
                {
                    return _default;
                }
            }

            public override void Update()
            {

            }

            public override void Reset()
            {
                Switch = Default;
            }

        }

        /// <summary>
        /// Same behaviour as the Auto wrapper, for the element named Stacking.
        /// </summary>
        private class ICMultiFrameOutputStackingItf : ICPropertyInterface, SwitchInterface
        {
            private ICImageSource _source = null;

            private bool _value = false;
            private bool _default = false;

            SwitchInterface _multiFrameOutputModeSwitch = null;

            public override bool Available
            {
                get
                {
                    return _multiFrameOutputModeSwitch.Switch;
                }
            }

            public override bool ReadOnly
            {
                get
                {
                    return false;
                }
            }

            public ICMultiFrameOutputStackingItf(Property multiFrameOutputPtroperty, ICPropertyElement element, Guid guid) : base(element, PropertyInterfaceID.Switch)
            {
                Guid = guid;
                element.Name = "Stacking";
                _source = (element.Property as ICProperty).Source as ICImageSource;

                _multiFrameOutputModeSwitch = (SwitchInterface)multiFrameOutputPtroperty.Elements.First(e => e.ID == PropertyElementID.Value)
                                                                                                .Interfaces.First(i => i.ID == PropertyInterfaceID.Switch);



                Update();
            }

            public bool Switch
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (OnPropertyChange().Cancel)
                        return;
                    _value = value;

                    OnPropertyChanged();
                }
            }

            public bool Default
            {
                get
                {
                    return _default;
                }
            }

            public override void Update()
            {

            }

            public override void Reset()
            {
                Switch = Default;
            }

        }


        public static void Init(Property multiFrameOutputPtroperty)
        {
            List<PropertyInterface> autoItf = new List<PropertyInterface>();
            // Each element gets its fixed Guid from above and its own list, which is still empty
            // at this point.
            var autoElement = new ICPropertyElement(multiFrameOutputPtroperty, PropertyElementID.Auto, autoItf, ICMultiFrameOutputAutoElement);

            
            List<PropertyInterface> stackingItf = new List<PropertyInterface>();

            var stackingElement = new ICPropertyElement(multiFrameOutputPtroperty, PropertyElementID.Stacking, stackingItf, ICMultiFrameOutputStackingElement);

            // The wrappers are added only after their elements exist, because each wrapper's
            // constructor needs its element to set the name and find the source; both lists are
            // filled before the elements are attached, and that final cast requires an ICProperty.
            autoItf.Add(new ICMultiFrameOutputAutoItf(multiFrameOutputPtroperty, autoElement, ICMultiFrameOutputAutoInterface));
            stackingItf.Add(new ICMultiFrameOutputStackingItf(multiFrameOutputPtroperty, stackingElement, ICMultiFrameOutputStackingInterface));


            ((ICProperty)multiFrameOutputPtroperty).AddElements(new List<PropertyElement>() { autoElement, stackingElement });

        }


    }
}
