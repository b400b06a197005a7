/*
 * Adds to the partial DragDropToolboxHandlers class a handler with the standard sender and
 * MouseEventArgs signature.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calnedex
{
    /// <summary>
    /// Interaction logic for ComboBoxDates.xaml
    /// </summary>
    
    public partial class DragDropToolboxHandlers
    {

        public void itemHover(object sender, MouseEventArgs e)
        {
        }
    }

}
