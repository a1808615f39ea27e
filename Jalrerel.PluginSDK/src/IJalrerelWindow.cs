/*
 * Lets plugins add menu and toolbar commands, set the client-area content and status text, and
 * handle window closing and key presses.
 */
using System;
using NETXPF.Library;
using System.ComponentModel;

namespace Jalrerel.PluginSDK
{
    public interface IJalrerelWindow
    {
        ObservableCollection<IJalrerelCommand> MenuCommands { get; }
        ObservableCollection<IJalrerelCommand> ToolbarCommands { get; }
        Object ClientAreaControl { get; set; }
        String StatusBarText { get; set; }
        event CancelEventHandler Closing;
        event KeyEventHandler WindowKeyDown;
    }
}
