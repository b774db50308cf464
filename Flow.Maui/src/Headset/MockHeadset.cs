/*
 * Simulates a BLE headset in memory. Characteristic values live in byte arrays keyed by UUID
 * string. Reads and writes go through those arrays after short random delays. Writing
 * StimulationStatus starts a self-advancing status sequence driven by cancellable delays. After
 * Connect, a 1 s timer pushes the current value of every notify-enabled characteristic except
 * Settings and ErrorCode. The Settings characteristic works as request and reply. EnterDfuMode
 * hands out a MockDfuDevice that stays available until ExitDfuMode clears it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Flow.Maui.Headset;

public class MockHeadset : BaseHeadset
{
    private const string MockDeviceSerialNumber = "000000";
    private const string MockDeviceFirmwareRevision = "20221128105949";

    private CancellationTokenSource stateTransitionCancellationTokenSource;

    private IDisposable notificationsSubscription;

    MockDfuDevice dfuDevice;

    public MockHeadset()
    {
        // Each non-device-info characteristic gets a zeroed buffer sized from CHARATERISTIC_SIZES,
        // with notifications switched off. Device-info characteristics are skipped here and added
        // separately below.
        foreach (HeadsetCharacteristic characteristicId in Enum.GetValues(typeof(HeadsetCharacteristic)))
        {
            if (!DEVICE_INFO_UUIDS.ContainsKey(characteristicId))
            {
                string uuid = String.Format(Model.CHARACTERISTIC_ID_FORMAT, (int)characteristicId);
                int size = CHARATERISTIC_SIZES[characteristicId];
                characteristicBuffers.Add(uuid, new byte[size]);

                notifyCharacteristics.Add(uuid, false);
            }
        }

        // These replace the zeroed buffers. Resistance is stored as the 4 bytes of an int.
        characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]] = new byte[] { 0 };
        characteristicBuffers[C[HeadsetCharacteristic.BatteryLevel]] = new byte[] { 50 };
        characteristicBuffers[C[HeadsetCharacteristic.Resistance]] = BitConverter.GetBytes(4000);

        // Add is used here because the loop above skipped device-info characteristics, so these
        // keys do not exist yet.
        characteristicBuffers.Add(C[HeadsetCharacteristic.SerialNumber], Encoding.UTF8.GetBytes(MockDeviceSerialNumber));
        characteristicBuffers.Add(C[HeadsetCharacteristic.FirmwareRevision], Encoding.UTF8.GetBytes(MockDeviceFirmwareRevision));

        // Every setting starts at 0, and that value is what a one-byte settings read returns until
        // a write changes it.
        foreach (HeadsetSetting setting in Enum.GetValues(typeof(HeadsetSetting)))
        {
            if (!settingsValues.ContainsKey(setting))
                settingsValues.Add(setting, 0);
        }
    }

    /// <summary>
    /// Stores the value as the 2 bytes of a short. There is no getter.
    /// </summary>
    private short MeasuredCurrentBuffer
    {
        set => characteristicBuffers[C[HeadsetCharacteristic.MeasuredCurrent]] = BitConverter.GetBytes(value);
    }

    private readonly Dictionary<string, byte[]> characteristicBuffers = new Dictionary<string, byte[]>();
    private readonly Dictionary<string, bool> notifyCharacteristics = new Dictionary<string, bool>();
    private readonly Dictionary<HeadsetSetting, float> settingsValues = new Dictionary<HeadsetSetting, float>();


    /// <summary>
    /// Notifies the current status, then schedules the next one. WaitForElectrodes moves to
    /// ElectrodesDetected, then to WaitForUser, then to UserDetected, each after 100–299 ms. RampUp
    /// moves to CurrentHold after GetRampUpTime() × 1000 ms. RampDown moves to WaitForUser after 15
    /// s. SelfDiagnostic moves to WaitForElectrodes after 500–1499 ms. CurrentHold and Idle only
    /// set the measured current, and any other status only notifies.
    /// </summary>
    private void ProgressAndNotifyStimulationStatus()
    {
        HeadsetStimulationStatus currentStatus = (HeadsetStimulationStatus)characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]][0];

        OnUpdatedCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus], characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]]);

        switch (currentStatus)
        {
            case HeadsetStimulationStatus.WaitForElectrodes:
            {
                MeasuredCurrentBuffer = 0;

                // Not awaited, so this method returns before the delayed transition runs.
                UpdateStimulationStatus(HeadsetStimulationStatus.ElectrodesDetected, new Random().Next(100, 300));
            }
            break;
            case HeadsetStimulationStatus.ElectrodesDetected:
            {
                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForUser, new Random().Next(100, 300));
            }
            break;
            case HeadsetStimulationStatus.WaitForUser:
            {
                MeasuredCurrentBuffer = 0;

                UpdateStimulationStatus(HeadsetStimulationStatus.UserDetected, new Random().Next(100, 300));
            }
            break;
            case HeadsetStimulationStatus.RampUp:
            {
                UpdateStimulationStatus(HeadsetStimulationStatus.CurrentHold, GetRampUpTime() * 1000);
            }
            break;
            case HeadsetStimulationStatus.RampDown:
            {
                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForUser, 15000);
            }
            break;
            case HeadsetStimulationStatus.SelfDiagnostic:
            {
                // this is only intended to test headset rejection during downloading of large FW images

                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForElectrodes, new Random().Next(500, 1500));
            }
            break;
            case HeadsetStimulationStatus.CurrentHold:
            {
                MeasuredCurrentBuffer = 2000;
            }
            break;
            case HeadsetStimulationStatus.Idle:
            {
                MeasuredCurrentBuffer = 0;
            }
            break;
        }
    }

    /// <summary>
    /// Cancelling the previous source means only the most recently scheduled transition can land.
    /// Writing a new status or disconnecting therefore stops a pending chain.
    /// </summary>
    private async Task UpdateStimulationStatus(HeadsetStimulationStatus status, int delay)
    {
        stateTransitionCancellationTokenSource?.Cancel();
        stateTransitionCancellationTokenSource = new CancellationTokenSource();

        try
        {
            await Task.Delay(delay, stateTransitionCancellationTokenSource.Token);

            characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]][0] = (byte)status;

            ProgressAndNotifyStimulationStatus();
        }
        catch (TaskCanceledException)
        {
            // ignore
        }
    }

    public override void InitAdapter()
    {
    }

    protected override bool IsPeripheralConnected()
    {
        return isPeripheralConnected;
    }

    public override bool IsBluetoothAvailable()
    {
        return true;
    }

    public override Task ScanForPeripherals()
    {
        DiscoveredConnectableDevices.Clear();
        // The peripheral is reported synchronously, so the discovery handlers run before this
        // method returns.
        NotifyConnectableDeviceDiscovered(new BasePeripheral()
        {
            Rssi = -50,
            Id = "ABC",
        });
        return Task.CompletedTask;
    }

    public override Task StopScanForPeripherals()
    {
        return Task.CompletedTask;
    }

    bool isPeripheralConnected = false;

    /// <summary>
    /// Always succeeds after a 1 s delay. Notifications start before OnConnected, so the base class
    /// is notified with the push timer already running.
    /// </summary>
    public override async Task<bool> Connect(BasePeripheral peripheral)
    {
        await Task.Delay(1000);
        isPeripheralConnected = true;
        SendNotifications();
        await OnConnected();
        return true;
    }
    public override void CancelConnect()
    {
        // no op. we connect quite fast
    }

    /// <summary>
    /// Used by the connection helper as the interval between scan retries.
    /// </summary>
    public override int ScanTimeout => 10000;

    /// <summary>
    /// Pending status transitions and notifications are stopped before OnDisconnect, so neither
    /// fires after the disconnect is reported.
    /// </summary>
    protected override void DisconnectBle()
    {
        stateTransitionCancellationTokenSource?.Cancel();

        notificationsSubscription?.Dispose();
        notificationsSubscription = null;

        DiscoveredConnectableDevices.Clear();
        MeasuredCurrentBuffer = 0;
        isPeripheralConnected = false;
        OnDisconnect();
    }

    /// <summary>
    /// Returns false when disconnected. It throws for a characteristic that has no buffer, and
    /// otherwise waits 10–99 ms before applying the write.
    /// </summary>
    protected override async Task<bool> WriteCharacteristicValue(string characteristic, byte[] value)
    {
        if (IsPeripheralConnected())
        {
            if (!characteristicBuffers.ContainsKey(characteristic))
            {
                throw new ReadWriteException("Unknown char " + characteristic);
            }

            await Task.Delay(new Random().Next(10, 100));

            if (characteristic == C[HeadsetCharacteristic.Settings])
            {
                // Byte 0 is the setting id. A one-byte write [id] is a read request, answered with
                // five bytes: id followed by the 4-byte float value. A longer write, such as [id,
                // b1, b2, b3, b4], stores ToSingle of bytes 1–4.
                HeadsetSetting setting = (HeadsetSetting)value[0];
                if (value.Length == 1)
                {
                    var valueBytes = BitConverter.GetBytes(settingsValues[setting]);

                    var bytes = new byte[5];
                    bytes[0] = value[0];
                    Array.Copy(valueBytes, 0, bytes, 1, 4);

                    await Task.Delay(new Random().Next(10, 200));

                    OnUpdatedCharacteristicValue(characteristic, bytes);
                }
                else
                {
                    float settingValue = BitConverter.ToSingle(value, 1);

                    settingsValues[setting] = settingValue;
                }
            }
            else
            {
                // The caller's array becomes the stored buffer. A StimulationStatus write then
                // starts the status sequence from the written value.
                characteristicBuffers[characteristic] = value;

                if (characteristic == C[HeadsetCharacteristic.StimulationStatus])
                {
                    ProgressAndNotifyStimulationStatus();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when disconnected. Otherwise it raises the update as if it were a notification
    /// and returns the stored array.
    /// </summary>
    protected override async Task<byte[]> ReadCharacteristicValue(string characteristic)
    {
        if (IsPeripheralConnected())
        {
            await Task.Delay(new Random().Next(10, 200));

            OnUpdatedCharacteristicValue(characteristic, characteristicBuffers[characteristic]);
            return characteristicBuffers[characteristic];
        }

        return null;
    }

    void SendNotifications()
    {
        notificationsSubscription?.Dispose();
        // The old subscription is disposed first, so reconnecting never leaves two timers pushing
        // values. Each value is delivered on the main thread.
        notificationsSubscription = Observable.Interval(TimeSpan.FromMilliseconds(1000)).Subscribe(
              (b) =>
              {
                  if (isPeripheralConnected)
                  {
                      foreach (KeyValuePair<string, bool> entry in notifyCharacteristics)
                      {
                          if (entry.Key == C[HeadsetCharacteristic.Settings])
                          {
                              // no op
                              continue;
                          }

                          if (entry.Key == C[HeadsetCharacteristic.ErrorCode])
                          {
                              // no op
                              continue;
                          }

                          if (entry.Value)
                          {
                              Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                              {
                                  OnUpdatedCharacteristicValue(entry.Key, characteristicBuffers[entry.Key]);
                              });
                          }
                      }
                  }
              }
        );
    }

    public override Task<bool> SetCharacteristicNotify(string characteristic, bool notify)
    {
        // The indexer also adds a key that did not exist before. The result is always true.
        notifyCharacteristics[characteristic] = notify;
        return Task.FromResult(true);
    }

    /// <summary>
    /// The device is kept so that GetDfuDevice returns it until ExitDfuMode sets it back to null.
    /// </summary>
    public override async Task<IDfuDevice> EnterDfuMode()
    {
        dfuDevice = new MockDfuDevice();
        await dfuDevice.EnterDfuMode();
        return dfuDevice;
    }


    public override IDfuDevice GetDfuDevice()
    {
        return dfuDevice;
    }

    public override void ExitDfuMode()
    {
        dfuDevice = null;
    }
}
