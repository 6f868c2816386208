/*
 * Holds three bindable device references: one for a device, one for an emulator, and the one that
 * operations target, which starts as the emulator. Each setter notifies only when the reference
 * actually changes.
 */
namespace Elvatec.Deploy.ViewModels
{
    using DrateZo.WP7Tools.DeviceTools;

    public class DeviceViewModel : BaseViewModel
    {
        private EzDevice _currentEzDevice;

        private EzDevice _currentEzEmulator;

        private EzDevice _currentOperatingEzDevice;

        public DeviceViewModel()
        {
            this.CurrentEzDevice = new EzDevice();
            // Takes entry 0 of the connection manager's device list here and entry 1 for the
            // emulator, so that list needs at least two entries.
            this.CurrentEzDevice.ConnectionManager.CurrentDevice = this.CurrentEzDevice.ConnectionManager.Devices[0];
            this.CurrentEzEmulator = new EzDevice();
            this.CurrentEzEmulator.ConnectionManager.CurrentDevice = this.CurrentEzEmulator.ConnectionManager.Devices[1];
            // Assigns the same object as CurrentEzEmulator, not a new device, so operations go to
            // the emulator until this property is set.
            this.CurrentOperatingEzDevice = this.CurrentEzEmulator;
        }

        public EzDevice CurrentEzDevice
        {
            get
            {
                return this._currentEzDevice;
            }

            set
            {
                if (this._currentEzDevice != value)
                {
                    this._currentEzDevice = value;
                    this.NotifyPropertyChanged("CurrentEzDevice");
                }
            }
        }

        public EzDevice CurrentEzEmulator
        {
            get
            {
                return this._currentEzEmulator;
            }

            set
            {
                if (this._currentEzEmulator != value)
                {
                    this._currentEzEmulator = value;
                    this.NotifyPropertyChanged("CurrentEzEmulator");
                }
            }
        }

        public EzDevice CurrentOperatingEzDevice
        {
            get
            {
                return this._currentOperatingEzDevice;
            }

            set
            {
                if (this._currentOperatingEzDevice != value)
                {
                    // Only this property raises PropertyChanging before the swap, so listeners can
                    // still read the old device.
                    this.NotifyPropertyChanging("CurrentOperatingEzDevice");
                    this._currentOperatingEzDevice = value;
                    this.NotifyPropertyChanged("CurrentOperatingEzDevice");
                }
            }
        }
    }
}
