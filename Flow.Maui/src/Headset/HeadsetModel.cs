/*
 * Describes a headset model's BLE service and builds its characteristic UUID tables once, at
 * construction. Device-info characteristics take fixed UUIDs from BaseHeadset.DEVICE_INFO_UUIDS.
 * Every other characteristic UUID is formatted from the model's template and is also recorded in
 * ServiceCharacteristicUuids.
 */
using System;
using System.Collections.Generic;

namespace Flow.Maui.Headset;

public class HeadsetModel
{
    public readonly string ModelName;
    public readonly string SERVICE_UUID;
    public readonly string CHARACTERISTIC_ID_FORMAT;

    public readonly Dictionary<HeadsetCharacteristic, string> CharacteristicUuids = new Dictionary<HeadsetCharacteristic, string>();
    public readonly Dictionary<HeadsetCharacteristic, string> ServiceCharacteristicUuids = new Dictionary<HeadsetCharacteristic, string>();

    private HeadsetModel(string modelName, string serviceId, string idFormat)
    {
        ModelName = modelName;
        SERVICE_UUID = serviceId;
        CHARACTERISTIC_ID_FORMAT = idFormat;

        foreach (HeadsetCharacteristic id in Enum.GetValues(typeof(HeadsetCharacteristic)))
        {
            string uuid;
            if (BaseHeadset.DEVICE_INFO_UUIDS.ContainsKey(id))
            {
                uuid = BaseHeadset.DEVICE_INFO_UUIDS[id];
            }
            else
            {
                // {0:X} writes the enum's integer value in hex. For Fl100, the value 10 gives
                // "4C5B000A-C40B-49EE-9427-6E7CC8C388F3". A value above 15 would add a second hex
                // digit and lengthen the first group.
                uuid = string.Format(CHARACTERISTIC_ID_FORMAT, (int)id);
                ServiceCharacteristicUuids.Add(id, uuid);
            }

            CharacteristicUuids.Add(id, uuid);
        }
    }


    public static readonly HeadsetModel Fl100 = new HeadsetModel("Fl-100", "4C5B0001-C40B-49EE-9427-6E7CC8C388F3", "4C5B000{0:X}-C40B-49EE-9427-6E7CC8C388F3");
    public static readonly HeadsetModel Fl200 = new HeadsetModel("Fl-200", "EA8C0001-534B-11EC-BF63-0242AC130002", "EA8C000{0:X}-534B-11EC-BF63-0242AC130002");
}
