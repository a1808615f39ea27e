using System;
using System.ComponentModel;
using System.Collections.Specialized;

using NETXPF.Library;
using Jalrerel.PluginSDK.Diagnostics;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Default IJalrerelCommand. Only Title, ImageSource, Checked, Enabled, Visible and the child
    /// list raise PropertyChanged; the other properties are plain auto-properties and change
    /// silently.
    /// </summary>
    public class JalrerelCommand : IJalrerelCommand
    {
        private String title;
        private Boolean enabled;
        private Boolean visible;
        private Boolean isChecked;

        private System.Uri imageSource;
        private ObservableCollection<IJalrerelCommand> commands;
        private EventHandler executeEvent;
        private PropertyChangedEventHandler propertyChangedEvent;
        /// <summary>
        /// Creates a toolbar separator, pretty useful actually
        /// </summary>
        public static JalrerelCommand Separator
        {
            // Builds a new command on every read, so each separator is a distinct object; all of
            // them share the default ID.
            get { return new JalrerelCommand() { IsSeparator = true } ; }
        }

        /// <summary>
        /// Construct, with good defaults
        /// </summary>
        public JalrerelCommand()
        {
            commands = new ObservableCollection<IJalrerelCommand>();
            // The collection is never replaced, so this single hook makes every add or remove of a
            // child raise PropertyChanged for Commands.
            commands.CollectionChanged += new NotifyCollectionChangedEventHandler(commands_CollectionChanged);

            // Every command left at this default shares one ID, so Find returns whichever such
            // command comes first.
            ID = Guid.Empty.ToString();
            // Setters raise PropertyChanged here, but no handler can be attached yet, so nothing
            // fires during construction.
            this.Title = this.Description = String.Empty;

            this.ImageSource = null;
            this.IsCheckBox = false;
            this.IsRadio = false;

            this.IsSeparator = false;
            this.ShowLabel = false;

            this.Checked = false;
            this.Enabled = true;
            this.Visible = true;
            this.Shortcut = "";
        }

        // notify listeners whenever the child commands change
        private void commands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (propertyChangedEvent != null)
                propertyChangedEvent(this, new PropertyChangedEventArgs("Commands"));
        }


        /// <summary>
        /// Searchs for the collection that holds a command
        /// </summary>
        public static ObservableCollection<IJalrerelCommand> FindParentCollection(ObservableCollection<IJalrerelCommand> col, String id)
        {
            // Depth-first, each command before its children. Returns the collection that directly
            // holds the first match, or null if none matches. Every ID and every Commands list in
            // the tree must be non-null, or this throws.
            foreach (IJalrerelCommand c in col)
            {
                if (c.ID.Equals(id))
                    return col;
                else
                {
                    ObservableCollection<IJalrerelCommand> got = FindParentCollection(c.Commands, id);
                    if (got != null)
                        return got;
                }
            }
            return null;
        }


        /// <summary>
        /// Searches within all the collection and it's children commands
        /// </summary>
        public static IJalrerelCommand Find(ObservableCollection<IJalrerelCommand> col, String id)
        {
            // Same order as FindParentCollection; the first command whose ID matches wins.
            foreach (IJalrerelCommand c in col)
            {
                if (c.ID.Equals(id))
                    return c;
                else
                {
                    IJalrerelCommand got = Find(c.Commands, id);
                    if (got != null)
                        return got;
                }
            }
            return null;
        }


        /// <summary>
        /// Searches the children only; this command's own ID is never matched.
        /// </summary>
        public IJalrerelCommand Find(String id)
        {
            return Find(commands, id);
        }


        #region IJalrerelCommand Members

        // internal ID used to track this command, most of the time this will be some GUID
        public String ID { get; set; }

        // Additional object included in this command
        public Object Tag { get; set; }

        /// <summary>
        /// The short text that shows this commands function, 
        /// this is the only property of this command that's required
        /// </summary>
        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                if (propertyChangedEvent != null)
                    propertyChangedEvent(this, new PropertyChangedEventArgs("Title"));
            }
        }

        public String Shortcut { get; set; }
        public Boolean IsSeparator { get; set; }
        public Boolean ShowLabel { get; set; }


        /// <summary>
        /// Additional text shown if this command is expanded
        /// </summary>
        public String Description { get; set; }


        public System.Uri ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                if (propertyChangedEvent != null)
                    propertyChangedEvent(this, new PropertyChangedEventArgs("ImageSource"));
            }
        }


        /// <summary>
        /// Whether to show a checkbox next to this command
        /// </summary>
        public Boolean IsCheckBox { get; set; }

        /// <summary>
        /// Whether to show a radio button next to this button
        /// </summary>
        public Boolean IsRadio { get; set; }
        public Boolean Checked
        {
            get { return isChecked; }
            set {
                isChecked = value;                 
                if( propertyChangedEvent != null )
                    propertyChangedEvent(this, new PropertyChangedEventArgs("Checked"));
            }
        }

        public Boolean Enabled
        {
            get { return enabled; }
            set {
                enabled = value;
                if (propertyChangedEvent != null)
                    propertyChangedEvent(this, new PropertyChangedEventArgs("Enabled"));
            }
        }


        public Boolean Visible
        {
            get { return visible; }
            set {
                visible = value;
                if (propertyChangedEvent != null)
                    propertyChangedEvent(this, new PropertyChangedEventArgs("Visible"));
            }
        }

        public ObservableCollection<IJalrerelCommand> Commands
        {
            get { return commands; }
        }


        /// <summary>
        /// The toggle comes before the handlers run, so they read the new Checked value. It goes
        /// through the property, so PropertyChanged is raised for it. Radio commands are not
        /// toggled here.
        /// </summary>
        public void DoExecute()
        {
            if (IsCheckBox)
                Checked = !Checked;
            if (executeEvent != null)
                executeEvent(this, EventArgs.Empty);
        }



        /// <summary>
        /// Explicit accessors over the fields let the class raise these events itself.
        /// </summary>
        public event EventHandler Execute
        {
            add { executeEvent += value; }
            remove { executeEvent -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChangedEvent += value; }
            remove { this.propertyChangedEvent -= value; }
        }


        #endregion


    }

}
