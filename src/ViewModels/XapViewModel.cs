/*
 * Owns the observable package collections the UI uses and keeps some of them in step through
 * CollectionChanged handlers. DownloadingXapCol is mirrored fully into OperateXapCol. Removals
 * from DownloadXapCol are also removed from DownloadingXapCol, and removals from InputXapCol are
 * also removed from DeployXapCol. DownloadNextAwaiting limits concurrent downloads to
 * MAX_DOWNLOADS. TryAddXapItem guards insertions so a package whose app GUID or file path is
 * already present is not added twice.
 */
namespace Elvatec.Deploy.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    using Elvatec.Deploy;
    using DrateZo.Tools;
    using DrateZo.WP7Tools.Properties;
    using DrateZo.WP7Tools.XapTools;

    public class XapViewModel : BaseViewModel
    {
        public const string AvailableDownloadsPropertyName = "AvailableDownloads";

        /// <summary>
        /// Upper bound on concurrent downloads; AvailableDownloads is kept within 0..MAX_DOWNLOADS.
        /// </summary>
        public const int MAX_DOWNLOADS = 2;

        private int _AvailableDownloads = MAX_DOWNLOADS;

        private ObservableCollection<EzXap> _deployXapCol;

        private ObservableCollection<EzXap> _downloadingXapCol;

        private ObservableCollection<EzXap> _downloadXapCol;

        private ObservableCollection<EzXap> _inputXapCol;

        private ObservableCollection<EzXap> _operateXapCol;

        private EzXap _selectedLocalXap;

        private Collection<EzXap> _selectedLocalXaps;

        private Collection<EzXap> _selectedVirtualXaps;

        public XapViewModel()
        {
            this.InputXapCol = new ObservableCollection<EzXap>();
            this.OperateXapCol = new ObservableCollection<EzXap>();
            this.DeployXapCol = new ObservableCollection<EzXap>();
            this.DownloadXapCol = new ObservableCollection<EzXap>();
            this.DownloadingXapCol = new ObservableCollection<EzXap>();
            this.SelectedLocalXaps = new Collection<EzXap>();
            this.SelectedVirtualXaps = new Collection<EzXap>();
            // Handlers are attached only to these first instances, so a collection swapped in
            // later through a setter is not synchronised.
            this.DownloadXapCol.CollectionChanged += this.DownloadXapCollection_CollectionChanged;
            this.InputXapCol.CollectionChanged += this.InputXapCollection_CollectionChanged;
            this.DownloadingXapCol.CollectionChanged += this.DownloadingXapCol_CollectionChanged;
        }

        public int AvailableDownloads
        {
            get
            {
                return this._AvailableDownloads;
            }

            set
            {
                if (this._AvailableDownloads != value)
                {
                    // Out-of-range values are clamped before storing, e.g. 3 becomes 2 and -1
                    // becomes 0. The change check above compares the value before clamping.
                    if (value < 0)
                    {
                        value = 0;
                    }

                    if (value > MAX_DOWNLOADS)
                    {
                        value = MAX_DOWNLOADS;
                    }

                    this._AvailableDownloads = value;

                    this.NotifyPropertyChanged(AvailableDownloadsPropertyName);
                }
            }
        }

        public ObservableCollection<EzXap> DeployXapCol
        {
            get
            {
                return this._deployXapCol;
            }

            set
            {
                if (this._deployXapCol != value)
                {
                    this._deployXapCol = value;
                    this.NotifyPropertyChanged("DeployXapCol");
                }
            }
        }
        
        
        public ObservableCollection<EzXap> DownloadingXapCol
        {
            get
            {
                return this._downloadingXapCol;
            }

            set
            {
                if (this._downloadingXapCol != value)
                {
                    this._downloadingXapCol = value;
                    this.NotifyPropertyChanged("DownloadingXapCol");
                }
            }
        }

        public ObservableCollection<EzXap> DownloadXapCol
        {
            get
            {
                return this._downloadXapCol;
            }

            set
            {
                if (this._downloadXapCol != value)
                {
                    this._downloadXapCol = value;
                    this.NotifyPropertyChanged("DownloadXapCol");
                }
            }
        }

        public ObservableCollection<EzXap> InputXapCol
        {
            get
            {
                return this._inputXapCol;
            }

            set
            {
                if (this._inputXapCol != value)
                {
                    this._inputXapCol = value;
                    this.NotifyPropertyChanged("InputXapCol");
                }
            }
        }

        public ObservableCollection<EzXap> OperateXapCol
        {
            get
            {
                return this._operateXapCol;
            }

            set
            {
                if (this._operateXapCol != value)
                {
                    this._operateXapCol = value;
                    this.NotifyPropertyChanged("OperateXapCol");
                }
            }
        }

        public EzXap SelectedLocalXap
        {
            get
            {
                return this._selectedLocalXap;
            }

            set
            {
                if (this._selectedLocalXap != value)
                {
                    this._selectedLocalXap = value;
                    this.NotifyPropertyChanged("SelectedLocalXap");
                }
            }
        }

        public Collection<EzXap> SelectedLocalXaps
        {
            get
            {
                return this._selectedLocalXaps;
            }

            set
            {
                if (this._selectedLocalXaps != value)
                {
                    this._selectedLocalXaps = value;
                    this.NotifyPropertyChanged("SelectedLocalXaps");
                }
            }
        }

        public Collection<EzXap> SelectedVirtualXaps
        {
            get
            {
                return this._selectedVirtualXaps;
            }

            set
            {
                if (this._selectedVirtualXaps != value)
                {
                    this._selectedVirtualXaps = value;
                    this.NotifyPropertyChanged("SelectedVirtualXaps");
                }
            }
        }

        /// <summary>
        /// Returns false for an empty path or a null collection. Otherwise it wraps the path in a
        /// new EzXap and returns whether the duplicate check allowed adding it.
        /// </summary>
        public bool AddXapItem(string filePath, Collection<EzXap> collection)
        {
            if (string.IsNullOrEmpty(filePath) || collection == null)
            {
                return false;
            }

            EzXap newXapItem = new EzXap(filePath);
            return this.TryAddXapItem(newXapItem, collection);
        }

        /// <summary>
        /// Any finished file download rechecks the queue so the freed slot can be filled.
        /// </summary>
        private void DownloadHelper_XapFileDownloadCompleted(object sender, XapFileDownloadCompletedEventArgs e)
        {
            this.DownloadNextAwaiting();
        }

        private void DownloadingXapCol_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncWithCollection(e, this.OperateXapCol, XapViewModel.SyncOption.FullSync);
        }

        /// <summary>
        /// Recounts free slots from scratch: it starts at MAX_DOWNLOADS, subtracts one per package
        /// still downloading, then starts waiting packages in collection order until no slot is
        /// left. For example, with one downloading and three waiting, one slot is free, so only the
        /// first waiting package starts.
        /// </summary>
        public void DownloadNextAwaiting()
        {
            this.AvailableDownloads = MAX_DOWNLOADS;

            foreach (var eachEzXap in this.DownloadingXapCol)
            {
                if (eachEzXap.IsDownloading)
                {
                    --this.AvailableDownloads;

                    if (this.AvailableDownloads == 0)
                    {
                        break;
                    }
                }
            }

            // The break at the end of the loop body means this while runs at most once and acts as
            // an if.
            while (this.AvailableDownloads > 0)
            {
                foreach (var eachEzXap in this.DownloadingXapCol)
                {
                    if (eachEzXap.Status == EzXapOperationStatus.WaitingForDownloading)
                    {
                        string downloadPath =
                            FileOperation.GetCorrectFilePath(
                                DrateZo.WP7Tools.Properties.Settings.Default.DownloadFolder
                                + XapTools.GetRenamedXapFileName(
                                    eachEzXap,
                                    DrateZo.WP7Tools.Properties.Settings.Default.XapNameFormat,
                                    DrateZo.WP7Tools.Properties.Settings.Default.NameWithGuid,
                                    DrateZo.WP7Tools.Properties.Settings.Default.NameAd));

                        eachEzXap.RunFetchAndDownloadAsync(downloadPath);
                        // When this package's file download completes, DownloadNextAwaiting runs
                        // again to fill the freed slot.
                        eachEzXap.DownloadHelper.XapFileDownloadCompleted += this.DownloadHelper_XapFileDownloadCompleted;
                        --this.AvailableDownloads;

                        if (this.AvailableDownloads <= 0)
                        {
                            break;
                        }
                    }
                }

                break;
            }
        }

        private void DownloadXapCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncWithCollection(e, this.DownloadingXapCol, XapViewModel.SyncOption.Remove);
        }

        private void InputXapCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncWithCollection(e, this.DeployXapCol, XapViewModel.SyncOption.Remove);
        }

        /// <summary>
        /// Matches by AppGuid only and stops at the first hit; xap and col must be non-null.
        /// </summary>
        public bool IsXapExistedInCol(EzXap xap, Collection<EzXap> col)
        {
            var result = false;
            foreach (var ezXap in col)
            {
                if (xap.AppGuid == ezXap.AppGuid)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public void SetXapStatusInCollection(EzXapOperationStatus status, ICollection<EzXap> collection)
        {
            foreach (EzXap eachXap in collection)
            {
                eachXap.SetProgress(status);
            }
        }

        /// <summary>
        /// With skipBusyStatus, leaves packages that are in an operation untouched.
        /// </summary>
        public void SetXapStatusInCollection(EzXapOperationStatus status, ICollection<EzXap> collection, bool skipBusyStatus)
        {
            foreach (EzXap eachXap in collection)
            {
                // A busy package is skipped only when skipBusyStatus is true; with false, every
                // package gets the status.
                if (!skipBusyStatus || !eachXap.Status.IsInOperation)
                {
                    eachXap.SetProgress(status);
                }
            }
        }

        /// <summary>
        /// Copies one change from a source collection into col, limited by option. Add and Remove
        /// changes are copied under their own option or FullSync, while Move and Reset are copied
        /// only under FullSync. Only the first item of a multi-item change is handled.
        /// </summary>
        private void SyncWithCollection(NotifyCollectionChangedEventArgs e, ObservableCollection<EzXap> col, SyncOption option)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (option != SyncOption.Add && option != SyncOption.FullSync)
                    {
                        break;
                    }

                    // Goes through TryAddXapItem, so items already in the target are not added
                    // twice. FullSync then moves the item to the source's index, keeping the order.
                    if (this.TryAddXapItem(e.NewItems[0] as EzXap, col) && option == SyncOption.FullSync)
                    {
                        col.Move(col.Count - 1, e.NewStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (option != SyncOption.Remove && option != SyncOption.FullSync)
                    {
                        break;
                    }

                    // If the item is not in col, nothing happens, since Remove just returns false.
                    col.Remove(e.OldItems[0] as EzXap);
                    break;

                case NotifyCollectionChangedAction.Move:
                    if (option != SyncOption.FullSync)
                    {
                        break;
                    }

                    // Source indices are used directly, which relies on col having the source's
                    // order; FullSync keeps that order on adds.
                    col.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    if (option != SyncOption.FullSync)
                    {
                        break;
                    }

                    // A Reset in the source, such as Clear, empties col.
                    col.Clear();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Rejects null inputs, and any package whose AppGuid or non-null FilePath matches an
        /// existing entry. Returns true only when the item was appended; an exception during the
        /// scan or the add also gives false.
        /// </summary>
        public bool TryAddXapItem(EzXap ezXap, Collection<EzXap> collection)
        {
            if (ezXap == null || collection == null)
            {
                return false;
            }

            try
            {
                foreach (var eachOperatedEzXap in collection)
                {
                    // Two packages with different GUIDs but the same path count as duplicates. Two
                    // with null paths are compared by GUID only.
                    if (eachOperatedEzXap.AppGuid == ezXap.AppGuid || (eachOperatedEzXap.FilePath == ezXap.FilePath && eachOperatedEzXap.FilePath != null))
                    {
                        return false;
                    }
                }

                collection.Add(ezXap);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Delegates each item to TryAddXapItem, so duplicates are skipped quietly; a null argument
        /// does nothing.
        /// </summary>
        public void TryAddXapItems(Collection<EzXap> xapItems, Collection<EzXap> collection)
        {
            if (xapItems != null && collection != null)
            {
                foreach (EzXap item in xapItems)
                {
                    this.TryAddXapItem(item, collection);
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this adds with no duplicate check and skips entries that are
        /// not EzXap.
        /// </summary>
        public void TryAddXapItems(IList iList, Collection<EzXap> targetCol)
        {
            foreach (var item in iList)
            {
                var xapItem = item as EzXap;
                if (xapItem != null)
                {
                    targetCol.Add(xapItem);
                }
            }
        }

        /// <summary>
        /// Replaces the first entry with the same AppGuid by removing it and appending ezXap at the
        /// end, so its position changes. If nothing matches, it just appends.
        /// </summary>
        public void TryReAddXapItem(EzXap ezXap, Collection<EzXap> collection)
        {
            if (ezXap != null && collection != null)
            {
                try
                {
                    foreach (var ezXapToRemove in collection)
                    {
                        if (ezXapToRemove.AppGuid == ezXap.AppGuid)
                        {
                            collection.Remove(ezXapToRemove);
                            // Leaving the loop right after Remove stops the enumeration before it
                            // can continue over the changed collection.
                            break;
                        }
                    }

                    collection.Add(ezXap);
                }
                catch (Exception excep)
                {
                    throw excep;
                }
            }
        }

        /// <summary>
        /// Chooses which kinds of change SyncWithCollection copies; FullSync copies all four kinds.
        /// </summary>
        public enum SyncOption
        {
            FullSync,

            Remove,

            Add
        }
    }
}
