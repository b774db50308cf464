/*
 * Moves a connected headset into firmware update mode and installs a firmware package on it.
 * EnterDfuMode writes to a characteristic, then scans for devices that advertise the secure DFU
 * service. The discovery handler and InitDevice record the address of the first device with strong
 * enough signal, then release a semaphore that EnterDfuMode awaits. SetDfuMode records the address
 * directly when the device is already in that mode. StartInstallation needs that address, so one
 * of those calls must come first; it raises the installer's progress, error and completion as this
 * class's events on the main thread.
 */
using Zalrevel.Dfu;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Device = Microsoft.Maui.Controls.Device;

namespace Flow.Maui.Headset
{
	/* Device for h/w firmware update. */
    public class CrossDfuDevice : IDfuDevice
    {
        public readonly static Guid SecureDfuServiceGuid = new Guid("0000fe59-0000-1000-8000-00805f9b34fb");
        readonly Guid buttonlessDfuCharacteristicGuid = new Guid("8E400001-F315-4F60-9FB8-838830DAEA50");
        readonly TimeSpan dfuDiscoveryTimeout = TimeSpan.FromMinutes(2);

        readonly IDevice connectedDevice;
        DfuInstallation dfuInstallation;
        string deviceAddress = "";
        /// <summary>
        /// Starts at zero with a maximum of one, so EnterDfuMode blocks until the discovery handler
        /// releases it once.
        /// </summary>
        SemaphoreSlim dfuDiscoveredSemaphore = new SemaphoreSlim(0, 1);


        public CrossDfuDevice(IDevice connectedDevice)
        {
            this.connectedDevice = connectedDevice;

        }

        /* Enter DFU mode, and wait for DFU device to appear */
        public async Task EnterDfuMode()
        {
            if (connectedDevice == null)
                return;

            /* write to buttonlessDfuCharacteristicGuid to enter dfu, and wait for new device to be discovererd */
            IService service = await connectedDevice.GetServiceAsync(buttonlessDfuCharacteristicGuid);
            ICharacteristic dfuCharacteristic = await service.GetCharacteristicAsync(buttonlessDfuCharacteristicGuid);
            await dfuCharacteristic.StartUpdatesAsync();
            await dfuCharacteristic.WriteAsync(new byte[] { 0x01 });

            /* Wait for BLE dfu device to be discovered. */
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            // The handler is attached before scanning starts, so a device found at once is not
            // missed; the filter limits results to the secure DFU service.
            await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(new Guid[] { SecureDfuServiceGuid });
            
            /* wait for device to be discovered */
            bool connected = await dfuDiscoveredSemaphore.WaitAsync(dfuDiscoveryTimeout);
            // The wait ends after dfuDiscoveryTimeout, two minutes. On success InitDevice has
            // already removed the handler and stopped scanning, so only the timeout path does that
            // cleanup here.
            if (!connected) /* Timeout while waiting for connection. */
            {
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
                throw new DfuDeviceNotDiscoveredException("Timeout while discovering Flow DFU device");
            }
        }

        /* If application is already bounded to DFU mode. */
        public void SetDfuMode()
        {
            if (connectedDevice == null)
                return;

            InitDevice(connectedDevice);
        }

        /* Process newly discovered device */
        private void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            InitDevice(e.Device);
            // InitDevice leaves deviceAddress unchanged for a weak device, so only a recorded
            // address releases the semaphore; the CurrentCount check keeps the release from going
            // past the maximum of one, which would throw SemaphoreFullException.
            if (!string.IsNullOrEmpty(deviceAddress) && dfuDiscoveredSemaphore.CurrentCount == 0)
                dfuDiscoveredSemaphore.Release();
        }

        private void InitDevice(IDevice device)
        {
            /* Process new device. */
            BlePeripheral deviceWrapper = new BlePeripheral(device);

            foreach (var record in device.AdvertisementRecords)
            {
            }

            if (deviceWrapper.Rssi > -90) /* Close enough */
            {
				CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
				CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;

				// On iOS the device's GUID string is used as the address; elsewhere the native
				// object's Address property is read by reflection, and a missing property or null
				// value leaves the address empty.
				if (Device.RuntimePlatform == Device.iOS)
				{
					this.deviceAddress = deviceWrapper.Device.Id.ToString();
				}
				else
				{
					var property = deviceWrapper.Device.NativeDevice.GetType().GetProperty("Address");
					string? addr = (string?) property?.GetValue(deviceWrapper.Device.NativeDevice, null);

					this.deviceAddress = addr ?? "";
				}
			}
		}

		public void StartInstallation(string zipFilePath)
        {

            // Uses whatever address EnterDfuMode or SetDfuMode recorded; each call replaces the
            // previous installation, and the handlers are attached before Start so no early event
            // is lost.
            dfuInstallation = new DfuInstallation(deviceAddress, zipFilePath);

            dfuInstallation.DfuProgressChanged += (object o, DfuProgressChangedEventArgs args) => 
            {
                /* Listening for progress events */
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Progress?.Invoke(args.Progress);
                });
            };

            dfuInstallation.DfuErrorReceived += (object o, DfuErrorReceivedEventArgs args) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Error?.Invoke((long) args.Error, args.Message);
                });
            };

            dfuInstallation.DfuStateChanged += (object o, DfuStateChangedEventArgs state) =>
            {
                // Only Completed, Aborted and Error raise Done, with true for Completed and false
                // for the other two; any other state raises nothing.
                if (state.NewState == DfuState.Completed)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Done?.Invoke(true);
                    });
                } else if (state.NewState == DfuState.Aborted || state.NewState == DfuState.Error)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Done?.Invoke(false);
                    });
                }
			};


            DfuConfiguration conf = new DfuConfiguration()
            {
                DisableResume = true,
                DisableNotification = true,
            };

            dfuInstallation.Start(conf);
        }

        public void AbortInstallation()
        {
            // Aborts only the most recent installation and does nothing if StartInstallation was
            // never called.
            dfuInstallation?.Abort();
        }

        /// <summary>
        /// All three events are raised through MainThread.BeginInvokeOnMainThread, so their
        /// handlers run on the UI thread.
        /// </summary>
        public event IDfuDevice.ProgressEventHandler? Progress;
        public event IDfuDevice.ErrorEventHandler? Error;
    	public event IDfuDevice.DoneEventHandler? Done;
	}
}
