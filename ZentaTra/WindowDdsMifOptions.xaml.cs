/*
 * A dialog that exposes a field name, a layer name and a season as dependency properties, bound
 * through its own DataContext. OK only closes the window, and the Closing handler trims all three
 * values, so a caller reads trimmed text once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZentaTra
{
    public partial class WindowDdsMifOptions : Window
    {
        public WindowDdsMifOptions()
        {
            InitializeComponent();
            this.DataContext = this;
            // Closing fires on every way of closing, including the title-bar button, so the
            // trimming does not depend on the OK button.
            this.Closing += new CancelEventHandler(WindowDdsMifOptions_Closing);
        }

        private void WindowDdsMifOptions_Closing(object sender, CancelEventArgs e)
        {//trim leading and trailing spaces
            FieldName = FieldName.Trim();
            LayerName = LayerName.Trim();
            Season = Season.Trim();
        }

        #region Dependency Properties

        public static readonly DependencyProperty FieldNameProperty =
                   DependencyProperty.Register("FieldName", typeof(string), typeof(WindowDdsMifOptions),
                   new UIPropertyMetadata(string.Empty));
        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public static readonly DependencyProperty LayerNameProperty =
                    DependencyProperty.Register("LayerName", typeof(string), typeof(WindowDdsMifOptions),
                    new UIPropertyMetadata(string.Empty));
        public string LayerName
        {
            get { return (string)GetValue(LayerNameProperty); }
            set { SetValue(LayerNameProperty, value); }
        }

        /// <summary>
        /// This default is computed once, when the static field is initialized. It therefore holds
        /// the year at which this type was first used in the process, not the year at which each
        /// window was created.
        /// </summary>
        public static readonly DependencyProperty SeasonProperty =
                    DependencyProperty.Register("Season", typeof(string), typeof(WindowDdsMifOptions),
                    new UIPropertyMetadata(DateTime.Now.Year.ToString()));
        public string Season
        {
            get { return (string)GetValue(SeasonProperty); }
            set { SetValue(SeasonProperty, value); }
        }

        #endregion
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
