using System;
using System.ComponentModel;
using System.Windows;

namespace Calnedex
{
    /// <summary>
    /// Edits in place the commissions it is given: the Stocks and Options rows. Closing only
    /// hides it, so it can be shown again.
    /// </summary>
    public partial class CommissionsWindow : Window
    {
        /// <summary>
        /// Raised when the user applies the change.
        /// </summary>
        public event EventHandler updateEvent;

        public bool IsUpdated { get; private set; }

        private Commissions commissions_;

        public Commissions commissions
        {
            get { return commissions_; }
            set
            {
                commissions_ = value;
                IsUpdated = false;
                commissionsGrid.ItemsSource = commissions_;
            }
        }

        public CommissionsWindow()
        {
            InitializeComponent();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            commissionsGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            IsUpdated = true;
            if (updateEvent != null)
            {
                updateEvent(this, EventArgs.Empty);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
