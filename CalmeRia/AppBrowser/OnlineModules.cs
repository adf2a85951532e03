/*
 * Holds five lists of module descriptions, one each for basic, agronomy, landforming, irrigation
 * and other modules, as WPF dependency properties that XAML bindings can observe. Each property
 * pairs a static registered key with a CLR wrapper whose getter and setter only call GetValue and
 * SetValue. All five default to null, so readers must handle a list that was never assigned.
 * Bindings see a change only when a different list is assigned, because adding items to an
 * existing List raises no change events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolneNex;

namespace CalmeRia.AppBrowser
{
    /// <summary>
    /// The 5 collections of modules that may be available from the server...
    /// </summary>

    public class OnlineModules : DependencyObject
    {
        // Add sections for each of the module types...

        #region ListOfBasicModules

        public static readonly DependencyProperty ListOfBasicModulesProperty = DependencyProperty.Register("ListOfBasicModules",
                                                        typeof(List<ModuleDescription>), typeof(WindowAppBrowser), new UIPropertyMetadata(null));

        /// <summary>
        /// Assign a fresh list rather than editing the current one in place, so that bound controls
        /// refresh.
        /// </summary>
        public List<ModuleDescription> ListOfBasicModules
        {
            // Returns null until a list is assigned, because the registered default is null.
            get { return (List<ModuleDescription>)GetValue(ListOfBasicModulesProperty); }
            set
            {
                // Setting the same list instance again raises no property change, since the
                // property system finds the old and new values equal.
                SetValue(ListOfBasicModulesProperty, value);
            }
        }
        #endregion

        #region ListOfAgronomyModules

        /// <summary>
        /// Register runs once in the static initializer, and the name string is the key the
        /// property system stores the value under.
        /// </summary>
        public static readonly DependencyProperty ListOfAgronomyModulesProperty = DependencyProperty.Register("ListOfAgronomyModules",
                                                        typeof(List<ModuleDescription>), typeof(WindowAppBrowser), new UIPropertyMetadata(null));

        public List<ModuleDescription> ListOfAgronomyModules
        {
            // The cast holds because Register limits the stored value to List<ModuleDescription>
            // or null.
            get { return (List<ModuleDescription>)GetValue(ListOfAgronomyModulesProperty); }
            set
            {
                SetValue(ListOfAgronomyModulesProperty, value);
            }
        }
        #endregion

        #region ListOfLandformingModules

        /// <summary>
        /// As with the other lists, the default is null and the property is read and written only
        /// through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ListOfLandformingModulesProperty = DependencyProperty.Register("ListOfLandformingModules",
                                                        typeof(List<ModuleDescription>), typeof(WindowAppBrowser), new UIPropertyMetadata(null));

        public List<ModuleDescription> ListOfLandformingModules
        {
            get { return (List<ModuleDescription>)GetValue(ListOfLandformingModulesProperty); }
            set
            {
                SetValue(ListOfLandformingModulesProperty, value);
            }
        }
        #endregion

        #region ListOfIrrigationModules

        /// <summary>
        /// Registered the same way as the other lists, so irrigation modules are also null until a
        /// list is assigned.
        /// </summary>
        public static readonly DependencyProperty ListOfIrrigationModulesProperty = DependencyProperty.Register("ListOfIrrigationModules",
                                                        typeof(List<ModuleDescription>), typeof(WindowAppBrowser), new UIPropertyMetadata(null));

        public List<ModuleDescription> ListOfIrrigationModules
        {
            get { return (List<ModuleDescription>)GetValue(ListOfIrrigationModulesProperty); }
            set
            {
                SetValue(ListOfIrrigationModulesProperty, value);
            }
        }
        #endregion

        #region ListOfOtherModules

        /// <summary>
        /// Modules that fit none of the other four categories go in this list.
        /// </summary>
        public static readonly DependencyProperty ListOfOtherModulesProperty = DependencyProperty.Register("ListOfOtherModules",
                                                        typeof(List<ModuleDescription>), typeof(WindowAppBrowser), new UIPropertyMetadata(null));

        public List<ModuleDescription> ListOfOtherModules
        {
            get { return (List<ModuleDescription>)GetValue(ListOfOtherModulesProperty); }
            set
            {
                // Like the other setters, this line is the only way the wrapper changes the value.
                SetValue(ListOfOtherModulesProperty, value);
            }
        }
        #endregion

    }
}
