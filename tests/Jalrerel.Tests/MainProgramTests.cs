using Jalrerel.PluginSDK;
using NETXPF.Library;
using Xunit;

namespace Jalrerel.Tests
{
    public class MainProgramTests
    {
        static MainProgramTests()
        {
            // WPF registers the pack: scheme of the commands' images; Mono has no WPF.
            if (!System.UriParser.IsKnownScheme("pack"))
                System.UriParser.Register(new System.GenericUriParser(System.GenericUriParserOptions.GenericAuthority), "pack", -1);
        }

        [Fact]
        public void AppCommandsHoldEveryIdTheWindowAndPlugInsLookUp()
        {
            var menus = new ObservableCollection<IJalrerelCommand> { AppCommands.FileMenu, AppCommands.ViewMenu, AppCommands.ToolsMenu, AppCommands.HelpMenu };
            string[] ids =
            {
                "fileExit", "viewToolbar", "viewStatusBar", "helpAbout", "toolsWMIExplorer", "toolsOptions", "helpOnline",
                "helpUpdate", "toolsTransfer", "helpHelpContents", "helpSupport", "toolsActivate", "toolsDeactivate", "toolsOrderOnline",
                "fileMenu", "viewMenu", "toolsMenu"
            };
            foreach (string id in ids)
                Assert.True(JalrerelCommand.Find(menus, id) != null, id);
            Assert.NotNull(AppCommands.ViewMenu.Find("viewToolbar"));
            Assert.True(AppCommands.ViewMenu.Find("viewStatusBar").IsCheckBox);

            // View > Toolbar flips its check and tells the menu item bound to it.
            IJalrerelCommand toolbar = AppCommands.ViewMenu.Find("viewToolbar");
            string changed = null;
            ((System.ComponentModel.INotifyPropertyChanged)toolbar).PropertyChanged += (s, e) => changed = e.PropertyName;
            bool before = toolbar.Checked;
            toolbar.DoExecute();
            Assert.Equal(!before, toolbar.Checked);
            Assert.Equal("Checked", changed);

            // The Advanced plug-in inserts its commands at index 2 of the Tools menu.
            Assert.True(AppCommands.ToolsMenu.Commands.Count >= 2);
            // Every toolbar command needs an image.
            Assert.NotNull(AppCommands.HelpButton.ImageSource);
        }
    }
}
