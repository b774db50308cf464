/*
 * Drives a headset over Bluetooth LE: scanning, connecting, reading, writing and notifications,
 * plus the hand-off to firmware update mode. InitAdapter must run first, because it wires the
 * adapter's discovery and disconnect events to this class, and the Adapter property throws until
 * then. Connect finds the model's service and caches its characteristics in a dictionary keyed by
 * UUID string. Reads and writes look characteristics up there and run one at a time under a
 * semaphore. Disconnects come in through adapter events and end in OnDeviceDisconnect, which
 * clears that cache; in DFU mode those events are unhooked until ExitDfuMode attaches them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Flow.Maui.Headset
{
	/**
	 * Implementation of BaseHeadset for connectable BLE devices
	 */
	public class CrossHeadset : BaseHeadset
	{
        /// <summary>
        /// Filled by Connect and emptied by OnDeviceDisconnect; the keys are the UUID strings from
        /// the model and device-info tables, and ToFullGuid must produce the same strings for
        /// lookups to succeed.
        /// </summary>
        private readonly Dictionary<string, ICharacteristic> characteristics = new Dictionary<string, ICharacteristic>();
        /// <summary>
        /// Count of one, so at most one read, write or notify change is in progress on the link at
        /// a time.
        /// </summary>
        private readonly SemaphoreSlim readWriteSemaphore = new SemaphoreSlim(1);
        private CancellationTokenSource scanningCancellationTokenSource = new CancellationTokenSource();

        IDevice? connectedDevice = null;

        CrossDfuDevice? dfuDevice = null;

        public CrossHeadset() : base()
        {
        }

        IAdapter? adapter;
        private IAdapter Adapter
        {
            get
            {
                if (adapter == null)
                {
                    throw new Exception("Call InitAdapter first.");
                }
                return adapter;
            }
        }

        /// <summary>
        /// Subscribes only on the first call, so repeated calls do not attach the handlers twice.
        /// </summary>
        public override void InitAdapter()
        {
            if (adapter == null)
            {
                adapter = CrossBluetoothLE.Current.Adapter;

                adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;

                CrossBluetoothLE.Current.StateChanged += Ble_StateChanged;
            }
        }

        private void Ble_StateChanged(object? sender, BluetoothStateChangedArgs e)
        {
            // When Bluetooth starts turning off, the reason is set to ConnectionLost before the
            // disconnect is requested; Adapter_DeviceDisconnected later sets it again from the
            // Bluetooth state.
            if ( e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOff)
            {
                DisconnectReason = HeadsetDisconnectReason.ConnectionLost;
                DisconnectBle();
            }
        }

        public override async Task ScanForPeripherals()
        {
            if (IsConnected || IsConnecting)
            {
                /* Can't scan while connecting. */
                return;
            }

            /* Stop Scanning If Already on */
            if (CrossBluetoothLE.Current.Adapter.IsScanning)
            {
                await StopScanForPeripherals();
            }

            // Clears earlier results and creates a fresh token, since StopScanForPeripherals may
            // have cancelled the old one.
            DiscoveredConnectableDevices.Clear();
            scanningCancellationTokenSource = new CancellationTokenSource();

            // Filtering on both headset services and the secure DFU service also lists headsets
            // already in firmware update mode; results reach Adapter_DeviceDiscovered only after
            // InitAdapter has subscribed it.
            await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(
                new Guid[] { new Guid(HeadsetModel.Fl100.SERVICE_UUID), new Guid(HeadsetModel.Fl200.SERVICE_UUID), CrossDfuDevice.SecureDfuServiceGuid }, 
                allowDuplicatesKey: false,
                cancellationToken: scanningCancellationTokenSource.Token);
        }

        private void Adapter_DeviceDiscovered(object? sender, DeviceEventArgs e)
        {
            /* Process new device. */
            BlePeripheral deviceWrapper = new BlePeripheral(e.Device);

            foreach (var record in e.Device.AdvertisementRecords)
            {
            }

            // Every device is reported, but a device is offered as connectable only when its RSSI
            // is above -90 and no connection attempt is running.
            NotifyDeviceDiscovered(deviceWrapper);

            if (!IsConnecting) // Can't connect while connecting
            {
                if (deviceWrapper.Rssi > -90) /* Close enough */
                {
                    NotifyConnectableDeviceDiscovered(deviceWrapper);
                }
            }
        }

        public override async Task StopScanForPeripherals()
        {
            // Cancelling the token ends the awaited scan before the adapter is told to stop;
            // Adapter throws if InitAdapter has not run.
            await scanningCancellationTokenSource.CancelAsync();
            await Adapter.StopScanningForDevicesAsync();
        }

		public override async Task<bool> SetCharacteristicNotify(string characteristicId, bool notify)
		{
			// Returns false without touching the link when not connected; an unknown id throws
			// KeyNotFoundException from the dictionary lookup, and the semaphore is released on
			// any failure.
			characteristicId = ToFullGuid(characteristicId);

			if (IsPeripheralConnected())
			{
				await readWriteSemaphore.WaitAsync();
				try
				{
					if (notify)
					{
						await characteristics[characteristicId].StartUpdatesAsync();
					}
					else
					{
						await characteristics[characteristicId].StopUpdatesAsync();
					}
				}
				finally
				{
					readWriteSemaphore.Release();
				}
				return true;
			}
			return false;
		}

        public override async Task<IDfuDevice> EnterDfuMode()
        {
            if (dfuDevice != null)
            {
                return dfuDevice;
            }

            // Handlers are detached before the switch so that a disconnect or discovery during it
            // does not reach this class's handlers; ExitDfuMode attaches them again.
            if (adapter != null)
            {
                adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
            }

            dfuDevice = new CrossDfuDevice(connectedDevice);
            // If discovery times out, the exception propagates with dfuDevice still set and the
            // handlers still detached; on success the headset state is cleared through
            // OnDeviceDisconnect, because the disconnect handler is not attached.
            await dfuDevice.EnterDfuMode();
            OnDeviceDisconnect();
            return dfuDevice;
        }

        public override IDfuDevice GetDfuDevice()
        {
            // Null unless EnterDfuMode or Connect has found a device in DFU mode.
            return dfuDevice;
		}

        public override void ExitDfuMode()
        {
            // Returns early when not in DFU mode, which keeps the handlers from being attached a
            // second time.
            if (dfuDevice == null)
            {
                return;
            }

			if (adapter != null)
            {
                adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            }

			dfuDevice = null;
        }

        /// <summary>
        /// Any failure, including an unknown characteristic id, is wrapped in ReadWriteException;
        /// with no connection it throws instead of returning false, so the method can only return
        /// true.
        /// </summary>
        protected override async Task<bool> WriteCharacteristicValue(string characteristic, byte[] value)
        {
            string characteristicId = ToFullGuid(characteristic);

            if (IsPeripheralConnected())
            {
                await readWriteSemaphore.WaitAsync();
                try
                {
                    await characteristics[characteristicId].WriteAsync(value);
                }
                catch (Exception e)
                {
                    throw new ReadWriteException($"Write failed to {characteristic}. {e.Message}", e);
                }
                finally
                {
                    readWriteSemaphore.Release();
                }
                return true;
            } else
            {
                throw new ReadWriteException($"Write to characteristic without connection. Device state {connectedDevice?.State}");
            }
        }

		protected override async Task<byte[]?> ReadCharacteristicValue(string characteristic)
		{
			byte[]? result = null;
			string characteristicId = ToFullGuid(characteristic);

			if (IsPeripheralConnected())
			{
				await readWriteSemaphore.WaitAsync();

				try
				{
					// The first failure is swallowed and the read is repeated once after 100 ms;
					// only a second failure throws ReadWriteException. The read's result code is
					// not checked.
					try
					{
						var (data, resultCode) = await characteristics[characteristicId].ReadAsync();
						result = data;
					}
					catch (Exception e)
					{
						/* Read may fail on first try. Easy way to handle this is to issue another read. */
						await Task.Delay(100);
						try
						{
							var (data, resultCode) = await characteristics[characteristicId].ReadAsync();
							result = data;
						}
						catch (Exception ble_ex)
						{
							throw new ReadWriteException($"Read failed from {characteristic}. {ble_ex.Message}", ble_ex);
						}
					}
				}
				finally
				{
					readWriteSemaphore.Release();
				}

				// Called after the semaphore is released, so handlers that issue another read or
				// write do not wait on a lock this call still holds.
				OnUpdatedCharacteristicValue(characteristicId, result);

				return result;
			}
			else
			{
				throw new ReadWriteException($"Read characteristic without connection. Device state {connectedDevice?.State}"); 
			}
		}

		/* Event listener for any characteristics */
		private void OnCharacteristicValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
        {
            // Notifications are keyed by the uppercased UUID string and forwarded on the main
            // thread.
            MainThread.BeginInvokeOnMainThread(async () => await OnUpdatedCharacteristicValue(e.Characteristic.Id.ToString().ToUpper(), e.Characteristic.Value));
        }

        public override bool IsBluetoothAvailable()
        {
			return CrossBluetoothLE.Current.State == BluetoothState.On;
		}

		protected override bool IsPeripheralConnected()
		{
			// Needs both a device and the Connected state, so a device that is disconnecting does
			// not count.
			return connectedDevice != null && connectedDevice.State == DeviceState.Connected;
		}

		public override async Task<bool> Connect(BasePeripheral basePeripheral)
        {
            var blePeripheral = basePeripheral as BlePeripheral;
            // Returns false for non-BLE peripherals, for Bluetooth off, or when already connected
            // or connecting, before any state changes.
            if (blePeripheral == null)
            {
                return false;
            }

            IDevice device = blePeripheral.Device;

            if (!IsBluetoothAvailable())
            {
                return false;
            }


			if (IsConnected || IsConnecting)
            {
                return false;
            }

            // Until the finally block clears it, IsConnecting blocks scans, new connects and
            // reports of connectable devices.
            IsConnecting = true;

            SetStimulationStatus(HeadsetStimulationStatus.Unknown);

            try
            {
                await Adapter.ConnectToDeviceAsync(device);

				/* Readying characteristics */
				characteristics.Clear();
				var services = await device.GetServicesAsync();
				var fl100Service = services.FirstOrDefault(s => s.Id == new Guid(HeadsetModel.Fl100.SERVICE_UUID));
				var fl200Service = services.FirstOrDefault(s => s.Id == new Guid(HeadsetModel.Fl200.SERVICE_UUID));
				var dfuService = services.FirstOrDefault(s => s.Id == CrossDfuDevice.SecureDfuServiceGuid);

                // A device that offers only the DFU service is treated as already in firmware
                // update mode. It is kept as connectedDevice and wrapped in a CrossDfuDevice, and
                // the handlers are detached as in EnterDfuMode. False is returned, so callers must
                // check GetDfuDevice.
                if ( dfuService != null && fl100Service == null && fl200Service == null)
                {
                    /* Device is in firmware update mode. */
					connectedDevice = device;

					dfuDevice = new CrossDfuDevice(device);
                    dfuDevice.SetDfuMode();

                    if (adapter != null)
					{
						adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
						adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
						adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
					}

					return false;
				}

                // Fl100 is chosen when both services exist; with neither, service is null and the
                // next call throws, which the catch turns into false.
                Model = fl100Service != null ? HeadsetModel.Fl100 : HeadsetModel.Fl200;
                IService service = fl100Service ?? fl200Service;

				foreach (var entry in Model.ServiceCharacteristicUuids)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(new Guid(entry.Value));
                    // Only the model's characteristics get change notifications, not the
                    // device-info ones; Add throws on a duplicate UUID.
                    characteristic.ValueUpdated += OnCharacteristicValueUpdated;
                    characteristics.Add(entry.Value, characteristic);
                }

                IService deviceInfoService = await device.GetServiceAsync(new Guid(DEVICE_INFO_SERVICE_UUID_FULL));
                foreach (var entry in DEVICE_INFO_UUIDS_FULL)
                {
                    ICharacteristic characteristic = await deviceInfoService.GetCharacteristicAsync(new Guid(entry.Value));
                    characteristics.Add(entry.Value, characteristic);
                }

                // Set only after all characteristics are cached, so the catch can tell a failure
                // in OnConnected from one during service discovery.
                connectedDevice = device;
                await OnConnected();

                return IsConnected;
            }
            catch (System.Exception)
            {
                // Couldn't connect to the headset
                if (connectedDevice != null)
                {
                    DisconnectBle();
                }
                else
                {
                    foreach (var entry in characteristics)
                    {
                        entry.Value.ValueUpdated -= OnCharacteristicValueUpdated;
                    }
                    characteristics.Clear();
                    if (device.State == DeviceState.Connected)
                    {
                        Adapter.DisconnectDeviceAsync(device);
                    }
                }
                return false;
            }
            finally
            {
                IsConnecting = false;
            }
        }
        public override void CancelConnect()
        {
        }

		public override int ScanTimeout
        {
            // Falls back to 10000 before InitAdapter has run.
            get => adapter?.ScanTimeout ?? 10000;
		}

		/// <summary>
		/// Detaches notification handlers so stale characteristics no longer call into this class,
		/// then lets the base class run its disconnect handling.
		/// </summary>
		private void OnDeviceDisconnect()
        {
            connectedDevice = null;
            foreach (var entry in characteristics)
            {
                entry.Value.ValueUpdated -= OnCharacteristicValueUpdated;
            }
            characteristics.Clear();
            OnDisconnect();
        }

        protected override void DisconnectBle()
        {
            // Also disconnects a device kept in DFU mode; IsDisconnecting is set before the
            // request, and the cleanup itself happens in the adapter's disconnect handlers.
            if (IsPeripheralConnected() || (IsInDfuMode && connectedDevice != null))
            {
                IsDisconnecting = true;
                Adapter.DisconnectDeviceAsync(connectedDevice);
            }
        }

        private void Adapter_DeviceDisconnected(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
			// A disconnect while Bluetooth is still on is put down to the app, otherwise to a lost
			// connection.
			DisconnectReason = IsBluetoothAvailable() ? HeadsetDisconnectReason.App : HeadsetDisconnectReason.ConnectionLost;
			OnDeviceDisconnect();
		}
        private void Adapter_DeviceConnectionLost(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
        {
            DisconnectReason = HeadsetDisconnectReason.ConnectionLost;
            OnDeviceDisconnect();
        }
    }
}
