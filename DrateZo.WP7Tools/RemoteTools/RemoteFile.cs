namespace DrateZo.WP7Tools.RemoteTools
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Microsoft.SmartDevice.Connectivity;

    /// <summary>
    /// A file or directory in an app's isolated store; a null info stands for the store's root.
    /// </summary>
    public class RemoteFile : INotifyPropertyChanged
    {
        private object content;

        public RemoteFile(RemoteFileInfo remoteFileInfo)
        {
            this.RemoteFileInfo = remoteFileInfo;
            this.Children = new ObservableCollection<RemoteFile>();
            this.SelectedFiles = new ObservableCollection<RemoteFile>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RemoteFileInfo RemoteFileInfo { get; private set; }

        public string Name
        {
            get { return this.RemoteFileInfo == null ? "IsolatedStore" : this.RemoteFileInfo.Name; }
        }

        /// <summary>
        /// The device path, "" for the root.
        /// </summary>
        public string Path
        {
            get { return this.RemoteFileInfo == null ? string.Empty : this.RemoteFileInfo.Path; }
        }

        public bool IsDirectory
        {
            get { return this.RemoteFileInfo == null || this.RemoteFileInfo.IsDirectory(); }
        }

        public long Size
        {
            get { return this.RemoteFileInfo == null ? 0 : this.RemoteFileInfo.Length; }
        }

        public RemoteFile Parent { get; set; }

        public ObservableCollection<RemoteFile> Children { get; private set; }

        public ObservableCollection<RemoteFile> SelectedFiles { get; private set; }

        /// <summary>
        /// The preview a plug-in made of the file.
        /// </summary>
        public object Content
        {
            get
            {
                return this.content;
            }

            set
            {
                this.content = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Content"));
                }
            }
        }

        public bool IsContentLoaded { get; set; }
    }
}
