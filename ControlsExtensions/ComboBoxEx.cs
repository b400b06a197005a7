/*
 * ComboBox whose items are ComboBoxItemEx containers, so the combo box can set item highlighting
 * itself. A default index is updated from each single-item selection. It is highlighted when set
 * and again whenever the mouse leaves the drop-down popup, after which PopupLeave is raised.
 * Hovering an item clears the highlight on every other realized item and raises ItemHover. On
 * load, the popup's mouse handlers and the toggle's border thickness are wired from named template
 * parts.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using GeneralHelpers;

namespace ControlsExtensions
{
    public class ComboBoxEx : ComboBox
    {
        public event EventHandler<System.EventArgs> PopupLeave;
        public event EventHandler<System.EventArgs> ItemHover;

        /// <summary>
        /// Index that is highlighted again when the pointer leaves the popup; it starts at 0 and is
        /// never clamped.
        /// </summary>
        private int defaultIndex_;

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Each container generated here gets the hover handler, so hover handling covers only
            // items realized through this override.
            ComboBoxItemEx comboBoxItem = new ComboBoxItemEx();
            comboBoxItem.MouseMove += new MouseEventHandler(item_MouseMove);
            return comboBoxItem;
        }

        private void item_MouseMove(object sender, MouseEventArgs e)
        {
            ComboBoxItemEx cb = (ComboBoxItemEx)sender;
            foreach (Object o in Items)
            {
                // Containers not yet generated come back null from ContainerFromIndex and are
                // skipped.
                for (int i = 0; i < Items.Count; i++)
                {
                    ComboBoxItemEx cbie = ItemContainerGenerator.ContainerFromIndex(i) as ComboBoxItemEx;

                    if (cbie != null && cb != cbie)
                    {
                        cbie.IsHighlightedPublic = false;
                    }
                }
            }
            if (ItemHover != null)
            {
                // Raised with the hovered container as sender, not the combo box.
                ItemHover(cb, new EventArgs());
            }
        }

        public int defaultIndex
        {
            get { return defaultIndex_; }
            set
            {
                defaultIndex_ = value;

                // Out-of-range values are still stored and only the highlighting is skipped; for
                // example, 5 with three items keeps 5 but highlights nothing.
                if (Items.Count > defaultIndex && defaultIndex >= 0)
                {
                    highLight(defaultIndex);
                 }
            }
        }

        public ComboBoxEx()
        {
            Loaded += new RoutedEventHandler(ComboBoxEx_Loaded);
            SelectionChanged += new SelectionChangedEventHandler(ComboBoxEx_SelectionChanged);
        }

        void ComboBoxEx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a single added item updates the default; clearing the selection adds no items
            // and leaves it unchanged.
            if (e.AddedItems.Count == 1){
                defaultIndex = Items.IndexOf(e.AddedItems[0]);
            }
        }

        private void ComboBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            Popup popup = Template.FindName("PART_Popup", this) as Popup;
            if (popup != null)
            {
                popup.MouseLeave += new MouseEventHandler(popup_MouseLeave);
                popup.MouseEnter += new MouseEventHandler(popup_MouseEnter);
            }

            // The toggle and its inner Border named toggle are both optional; missing parts are
            // skipped.
            ToggleButton toggle = Template.FindName("PART_Toggle", this) as ToggleButton;
            if (toggle != null)
            {
                System.Windows.Controls.Border bd = toggle.Template.FindName("toggle", toggle) as Border;
                if (bd != null)
                {
                    bd.BorderThickness = new Thickness(GeneralHelpers.Crisp.dpiFactor);
                }
            }
        }

        void popup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            highLight(defaultIndex);

            if (PopupLeave != null)
            {
                PopupLeave(this, new EventArgs());
            }
        }

        private void highLight(int idx)
        {
            foreach (Object o in Items)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    ComboBoxItemEx cbie = ItemContainerGenerator.ContainerFromIndex(i) as ComboBoxItemEx;

                    if (cbie != null)
                    {
                        // One realized container, the one at idx, ends highlighted; with idx -1 or
                        // out of range, all are unhighlighted.
                        if (i == idx)
                        {
                            cbie.IsHighlightedPublic = true;
                        }
                        else
                        {
                            cbie.IsHighlightedPublic = false;
                        }
                    }
                }
            }
        }

        void popup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
    }

    public class ComboBoxItemEx : ComboBoxItem
    {
        public ComboBoxItemEx() : base(){
        }

        /// <summary>
        /// Exposes ComboBoxItem's IsHighlighted, whose setter is protected, so ComboBoxEx can drive
        /// highlighting.
        /// </summary>
        public Boolean IsHighlightedPublic
        {
            get
            {
                return IsHighlighted;
            }
            set
            {
                IsHighlighted = value;
            }
        }
    }
}
