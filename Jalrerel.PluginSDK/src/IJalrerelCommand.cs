/*
 * Declares a command for the window's menu and toolbar lists, with display text, image, shortcut,
 * state flags and child commands; INotifyPropertyChanged lets views follow changes.
 */
using System;
using System.ComponentModel;

using NETXPF.Library;

namespace Jalrerel.PluginSDK
{
    public interface IJalrerelCommand : INotifyPropertyChanged
    {
        String ID { get; set; }
        String Title { get; set; }
        String Description { get; set; }
        String Shortcut { get; set; }
        Object Tag { get; set; }

        System.Uri ImageSource { get; set; }
        Boolean IsCheckBox { get; set; }
        Boolean IsRadio { get; set; }
        Boolean Checked { get; set; }
        Boolean Enabled { get; set; }
        Boolean Visible { get; set; }
        Boolean IsSeparator { get; set; }
        Boolean ShowLabel { get; set; }

        ObservableCollection<IJalrerelCommand> Commands { get; }

        event EventHandler Execute;
        void DoExecute();
        /// <summary>
        /// JalrerelCommand searches only the descendants, depth-first, and returns the first
        /// command whose ID matches, or null.
        /// </summary>
        IJalrerelCommand Find(String id);
    }

}
