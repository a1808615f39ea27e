/*
 * Builds, once, the main program's fixed command tree: four menus and a toolbar Help button, each
 * an IJalrerelCommand whose Commands hold its items. The static constructor assigns all five
 * properties before any of them is first read. Command makes a plain item, and Menu wraps items
 * under a parent in the order passed. Items that need a shortcut or a check box are written out in
 * full instead of through Command.
 */
using System;
using Jalrerel.PluginSDK;

namespace Jalrerel
{
    /// <summary>
    /// The main program's own menus and toolbar button. MainWindow binds the handlers by command
    /// ID, and plug-ins add their commands to the menus they find by ID.
    /// </summary>
    public static class AppCommands
    {
        /// <summary>
        /// Order matters here: HelpMenu must be complete before its items are added to HelpButton
        /// at the end.
        /// </summary>
        static AppCommands()
        {
            FileMenu = Menu("fileMenu", "_File",
                Command("fileExit", "E_xit", "Close the program."));

            ViewMenu = Menu("viewMenu", "_View",
                new JalrerelCommand { ID = "viewToolbar", Title = "_Toolbar", IsCheckBox = true, Description = "Show or hide the toolbar." },
                new JalrerelCommand { ID = "viewStatusBar", Title = "_Status Bar", IsCheckBox = true, Description = "Show or hide the status bar." });

            // Items appear in the menu in exactly this argument order, separators included.
            ToolsMenu = Menu("toolsMenu", "_Tools",
                Command("toolsWMIExplorer", "_WMI Explorer", "Browse the system's management information."),
                new JalrerelCommand { ID = "toolsOptions", Title = "_Options...", Shortcut = "Ctrl+F1", Description = "Choose the test drive, the number of passes and the test duration." },
                JalrerelCommand.Separator,
                Command("toolsTransfer", "_Transfer...", "Copy the program to another location, such as a USB key."),
                JalrerelCommand.Separator,
                Command("toolsActivate", "_Activate...", "Enter a license code to unlock the full version."),
                Command("toolsDeactivate", "_Deactivate", "Release this copy's activation."),
                Command("toolsOrderOnline", "_Order Online", "Order the full version."));

            HelpMenu = Menu("helpMenu", "_Help",
                new JalrerelCommand { ID = "helpHelpContents", Title = "_Help Contents", Shortcut = "F1", Description = "Open the help." },
                Command("helpOnline", "_Online Community", "Visit the online community."),
                Command("helpSupport", "_Support", "Get support."),
                JalrerelCommand.Separator,
                Command("helpUpdate", "Check for _Updates", "Check for a newer version."),
                JalrerelCommand.Separator,
                Command("helpAbout", "_About", "Version, license and credits."));

            // The toolbar's Help button drops down the Help menu's own commands.
            HelpButton = new JalrerelCommand
            {
                ID = "helpButton",
                Title = "Help",
                ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Help.png"),
                Description = "Help, updates and information about the program."
            };
            // The Help menu's own command objects are added, not copies, so HelpMenu and
            // HelpButton share them, separators included, and the menu keeps its items.
            foreach (IJalrerelCommand cmd in HelpMenu.Commands)
                HelpButton.Commands.Add(cmd);
        }

        /// <summary>
        /// The private setters leave the static constructor as the only place that assigns these
        /// five.
        /// </summary>
        public static IJalrerelCommand FileMenu { get; private set; }
        public static IJalrerelCommand ViewMenu { get; private set; }
        public static IJalrerelCommand ToolsMenu { get; private set; }
        public static IJalrerelCommand HelpMenu { get; private set; }
        public static IJalrerelCommand HelpButton { get; private set; }

        /// <summary>
        /// Leaves ImageSource, Shortcut and IsCheckBox unset, which is why items needing them are
        /// built inline.
        /// </summary>
        private static IJalrerelCommand Command(string id, string title, string description)
        {
            return new JalrerelCommand { ID = id, Title = title, Description = description };
        }

        private static IJalrerelCommand Menu(string id, string title, params IJalrerelCommand[] commands)
        {
            // A menu is itself a command with an empty description, so only its ID and title
            // identify it.
            IJalrerelCommand menu = Command(id, title, "");
            // Items are added in the given order; a call with no items gives a menu with an empty
            // Commands list.
            foreach (IJalrerelCommand cmd in commands)
                menu.Commands.Add(cmd);
            return menu;
        }
    }
}
