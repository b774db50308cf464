/*
 * Exposes the Java DFU base service to C# as an abstract IntentService subclass whose members all
 * forward to the Java class of the same name over JNI. The constants copy that Java class's static
 * fields: intent actions and extra keys, broadcast names, error codes and bit masks, progress,
 * state, file type and log-level values. As C# const values they are compiled into every caller,
 * so a change here reaches other assemblies only when those are rebuilt. The error codes from 4096
 * to 4111 are ErrorMask plus a value below 16, for example ErrorCrcError 4109 = 4096 + 13, while
 * the other masks and remote types are separate single bits. Calls from C# go through the shared
 * static _members table, which finds each Java method by name and JNI descriptor; Java calls into
 * a managed subclass arrive at a static n_ method, reached through a cached delegate that is named
 * in the member's Register attribute.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;
using AndroidX.Core.App;
using Android.Bluetooth;
using Android.Content;
using Android.App;

#pragma warning disable 1591

namespace Zalrevel.Dfu.Bindings.Android
{
	// Metadata.xml XPath class reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']"
	[global::Android.Runtime.Register("no/nordicsemi/android/dfu/DfuBaseService", DoNotGenerateAcw=true)]
	public abstract class DfuBaseService : global::Android.App.IntentService
	{
		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ACTION_ABORT']"
		[global::Android.Runtime.Register ("ACTION_ABORT")]
		public const int ActionAbort = (int) 2;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ACTION_PAUSE']"
		[global::Android.Runtime.Register ("ACTION_PAUSE")]
		public const int ActionPause = (int) 0;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ACTION_RESUME']"
		[global::Android.Runtime.Register ("ACTION_RESUME")]
		public const int ActionResume = (int) 1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='BROADCAST_ACTION']"
		[global::Android.Runtime.Register ("BROADCAST_ACTION")]
		public const string BroadcastAction = "no.nordicsemi.android.dfu.broadcast.BROADCAST_ACTION";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='BROADCAST_ERROR']"
		[global::Android.Runtime.Register ("BROADCAST_ERROR")]
		public const string BroadcastError = "no.nordicsemi.android.dfu.broadcast.BROADCAST_ERROR";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='BROADCAST_LOG']"
		[global::Android.Runtime.Register ("BROADCAST_LOG")]
		public const string BroadcastLog = "no.nordicsemi.android.dfu.broadcast.BROADCAST_LOG";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='BROADCAST_PROGRESS']"
		[global::Android.Runtime.Register ("BROADCAST_PROGRESS")]
		public const string BroadcastProgress = "no.nordicsemi.android.dfu.broadcast.BROADCAST_PROGRESS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_BLUETOOTH_DISABLED']"
		[global::Android.Runtime.Register ("ERROR_BLUETOOTH_DISABLED")]
		public const int ErrorBluetoothDisabled = (int) 4106;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_CONNECTION_MASK']"
		[global::Android.Runtime.Register ("ERROR_CONNECTION_MASK")]
		public const int ErrorConnectionMask = (int) 16384;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_CONNECTION_STATE_MASK']"
		[global::Android.Runtime.Register ("ERROR_CONNECTION_STATE_MASK")]
		public const int ErrorConnectionStateMask = (int) 32768;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_CRC_ERROR']"
		[global::Android.Runtime.Register ("ERROR_CRC_ERROR")]
		public const int ErrorCrcError = (int) 4109;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_DEVICE_DISCONNECTED']"
		[global::Android.Runtime.Register ("ERROR_DEVICE_DISCONNECTED")]
		public const int ErrorDeviceDisconnected = (int) 4096;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_DEVICE_NOT_BONDED']"
		[global::Android.Runtime.Register ("ERROR_DEVICE_NOT_BONDED")]
		public const int ErrorDeviceNotBonded = (int) 4110;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_ERROR']"
		[global::Android.Runtime.Register ("ERROR_FILE_ERROR")]
		public const int ErrorFileError = (int) 4098;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_INVALID']"
		[global::Android.Runtime.Register ("ERROR_FILE_INVALID")]
		public const int ErrorFileInvalid = (int) 4099;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_IO_EXCEPTION']"
		[global::Android.Runtime.Register ("ERROR_FILE_IO_EXCEPTION")]
		public const int ErrorFileIoException = (int) 4100;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_NOT_FOUND']"
		[global::Android.Runtime.Register ("ERROR_FILE_NOT_FOUND")]
		public const int ErrorFileNotFound = (int) 4097;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_SIZE_INVALID']"
		[global::Android.Runtime.Register ("ERROR_FILE_SIZE_INVALID")]
		public const int ErrorFileSizeInvalid = (int) 4108;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_FILE_TYPE_UNSUPPORTED']"
		[global::Android.Runtime.Register ("ERROR_FILE_TYPE_UNSUPPORTED")]
		public const int ErrorFileTypeUnsupported = (int) 4105;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_INIT_PACKET_REQUIRED']"
		[global::Android.Runtime.Register ("ERROR_INIT_PACKET_REQUIRED")]
		public const int ErrorInitPacketRequired = (int) 4107;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_INVALID_RESPONSE']"
		[global::Android.Runtime.Register ("ERROR_INVALID_RESPONSE")]
		public const int ErrorInvalidResponse = (int) 4104;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_MASK']"
		[global::Android.Runtime.Register ("ERROR_MASK")]
		public const int ErrorMask = (int) 4096;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_PROGRESS_LOST']"
		[global::Android.Runtime.Register ("ERROR_PROGRESS_LOST")]
		public const int ErrorProgressLost = (int) 4111;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_REMOTE_MASK']"
		[global::Android.Runtime.Register ("ERROR_REMOTE_MASK")]
		public const int ErrorRemoteMask = (int) 8192;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_REMOTE_TYPE_LEGACY']"
		[global::Android.Runtime.Register ("ERROR_REMOTE_TYPE_LEGACY")]
		public const int ErrorRemoteTypeLegacy = (int) 256;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_REMOTE_TYPE_SECURE']"
		[global::Android.Runtime.Register ("ERROR_REMOTE_TYPE_SECURE")]
		public const int ErrorRemoteTypeSecure = (int) 512;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_REMOTE_TYPE_SECURE_BUTTONLESS']"
		[global::Android.Runtime.Register ("ERROR_REMOTE_TYPE_SECURE_BUTTONLESS")]
		public const int ErrorRemoteTypeSecureButtonless = (int) 2048;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_REMOTE_TYPE_SECURE_EXTENDED']"
		[global::Android.Runtime.Register ("ERROR_REMOTE_TYPE_SECURE_EXTENDED")]
		public const int ErrorRemoteTypeSecureExtended = (int) 1024;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_SERVICE_DISCOVERY_NOT_STARTED']"
		[global::Android.Runtime.Register ("ERROR_SERVICE_DISCOVERY_NOT_STARTED")]
		public const int ErrorServiceDiscoveryNotStarted = (int) 4101;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_SERVICE_NOT_FOUND']"
		[global::Android.Runtime.Register ("ERROR_SERVICE_NOT_FOUND")]
		public const int ErrorServiceNotFound = (int) 4102;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_TYPE_COMMUNICATION']"
		[global::Android.Runtime.Register ("ERROR_TYPE_COMMUNICATION")]
		public const int ErrorTypeCommunication = (int) 2;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_TYPE_COMMUNICATION_STATE']"
		[global::Android.Runtime.Register ("ERROR_TYPE_COMMUNICATION_STATE")]
		public const int ErrorTypeCommunicationState = (int) 1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_TYPE_DFU_REMOTE']"
		[global::Android.Runtime.Register ("ERROR_TYPE_DFU_REMOTE")]
		public const int ErrorTypeDfuRemote = (int) 3;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='ERROR_TYPE_OTHER']"
		[global::Android.Runtime.Register ("ERROR_TYPE_OTHER")]
		public const int ErrorTypeOther = (int) 0;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_ACTION']"
		[global::Android.Runtime.Register ("EXTRA_ACTION")]
		public const string ExtraAction = "no.nordicsemi.android.dfu.extra.EXTRA_ACTION";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_AVG_SPEED_B_PER_MS']"
		[global::Android.Runtime.Register ("EXTRA_AVG_SPEED_B_PER_MS")]
		public const string ExtraAvgSpeedBPerMs = "no.nordicsemi.android.dfu.extra.EXTRA_AVG_SPEED_B_PER_MS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CURRENT_MTU']"
		[global::Android.Runtime.Register ("EXTRA_CURRENT_MTU")]
		public const string ExtraCurrentMtu = "no.nordicsemi.android.dfu.extra.EXTRA_CURRENT_MTU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITHOUT_BOND_SHARING']"
		[global::Android.Runtime.Register ("EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITHOUT_BOND_SHARING")]
		public const string ExtraCustomUuidsForButtonlessDfuWithoutBondSharing = "no.nordicsemi.android.dfu.extra.EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITHOUT_BOND_SHARING";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITH_BOND_SHARING']"
		[global::Android.Runtime.Register ("EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITH_BOND_SHARING")]
		public const string ExtraCustomUuidsForButtonlessDfuWithBondSharing = "no.nordicsemi.android.dfu.extra.EXTRA_CUSTOM_UUIDS_FOR_BUTTONLESS_DFU_WITH_BOND_SHARING";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CUSTOM_UUIDS_FOR_EXPERIMENTAL_BUTTONLESS_DFU']"
		[global::Android.Runtime.Register ("EXTRA_CUSTOM_UUIDS_FOR_EXPERIMENTAL_BUTTONLESS_DFU")]
		public const string ExtraCustomUuidsForExperimentalButtonlessDfu = "no.nordicsemi.android.dfu.extra.EXTRA_CUSTOM_UUIDS_FOR_EXPERIMENTAL_BUTTONLESS_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CUSTOM_UUIDS_FOR_LEGACY_DFU']"
		[global::Android.Runtime.Register ("EXTRA_CUSTOM_UUIDS_FOR_LEGACY_DFU")]
		public const string ExtraCustomUuidsForLegacyDfu = "no.nordicsemi.android.dfu.extra.EXTRA_CUSTOM_UUIDS_FOR_LEGACY_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_CUSTOM_UUIDS_FOR_SECURE_DFU']"
		[global::Android.Runtime.Register ("EXTRA_CUSTOM_UUIDS_FOR_SECURE_DFU")]
		public const string ExtraCustomUuidsForSecureDfu = "no.nordicsemi.android.dfu.extra.EXTRA_CUSTOM_UUIDS_FOR_SECURE_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DATA']"
		[global::Android.Runtime.Register ("EXTRA_DATA")]
		public const string ExtraData = "no.nordicsemi.android.dfu.extra.EXTRA_DATA";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DATA_OBJECT_DELAY']"
		[global::Android.Runtime.Register ("EXTRA_DATA_OBJECT_DELAY")]
		public const string ExtraDataObjectDelay = "no.nordicsemi.android.dfu.extra.EXTRA_DATA_OBJECT_DELAY";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DEVICE_ADDRESS']"
		[global::Android.Runtime.Register ("EXTRA_DEVICE_ADDRESS")]
		public const string ExtraDeviceAddress = "no.nordicsemi.android.dfu.extra.EXTRA_DEVICE_ADDRESS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DEVICE_NAME']"
		[global::Android.Runtime.Register ("EXTRA_DEVICE_NAME")]
		public const string ExtraDeviceName = "no.nordicsemi.android.dfu.extra.EXTRA_DEVICE_NAME";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DISABLE_NOTIFICATION']"
		[global::Android.Runtime.Register ("EXTRA_DISABLE_NOTIFICATION")]
		public const string ExtraDisableNotification = "no.nordicsemi.android.dfu.extra.EXTRA_DISABLE_NOTIFICATION";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_DISABLE_RESUME']"
		[global::Android.Runtime.Register ("EXTRA_DISABLE_RESUME")]
		public const string ExtraDisableResume = "no.nordicsemi.android.dfu.extra.EXTRA_DISABLE_RESUME";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_ERROR_TYPE']"
		[global::Android.Runtime.Register ("EXTRA_ERROR_TYPE")]
		public const string ExtraErrorType = "no.nordicsemi.android.dfu.extra.EXTRA_ERROR_TYPE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FILE_MIME_TYPE']"
		[global::Android.Runtime.Register ("EXTRA_FILE_MIME_TYPE")]
		public const string ExtraFileMimeType = "no.nordicsemi.android.dfu.extra.EXTRA_MIME_TYPE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FILE_PATH']"
		[global::Android.Runtime.Register ("EXTRA_FILE_PATH")]
		public const string ExtraFilePath = "no.nordicsemi.android.dfu.extra.EXTRA_FILE_PATH";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FILE_RES_ID']"
		[global::Android.Runtime.Register ("EXTRA_FILE_RES_ID")]
		public const string ExtraFileResId = "no.nordicsemi.android.dfu.extra.EXTRA_FILE_RES_ID";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FILE_TYPE']"
		[global::Android.Runtime.Register ("EXTRA_FILE_TYPE")]
		public const string ExtraFileType = "no.nordicsemi.android.dfu.extra.EXTRA_FILE_TYPE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FILE_URI']"
		[global::Android.Runtime.Register ("EXTRA_FILE_URI")]
		public const string ExtraFileUri = "no.nordicsemi.android.dfu.extra.EXTRA_FILE_URI";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FORCE_DFU']"
		[global::Android.Runtime.Register ("EXTRA_FORCE_DFU")]
		public const string ExtraForceDfu = "no.nordicsemi.android.dfu.extra.EXTRA_FORCE_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FORCE_SCANNING_FOR_BOOTLOADER_IN_LEGACY_DFU']"
		[global::Android.Runtime.Register ("EXTRA_FORCE_SCANNING_FOR_BOOTLOADER_IN_LEGACY_DFU")]
		public const string ExtraForceScanningForBootloaderInLegacyDfu = "no.nordicsemi.android.dfu.extra.EXTRA_FORCE_SCANNING_FOR_BOOTLOADER_IN_LEGACY_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_FOREGROUND_SERVICE']"
		[global::Android.Runtime.Register ("EXTRA_FOREGROUND_SERVICE")]
		public const string ExtraForegroundService = "no.nordicsemi.android.dfu.extra.EXTRA_FOREGROUND_SERVICE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_INIT_FILE_PATH']"
		[global::Android.Runtime.Register ("EXTRA_INIT_FILE_PATH")]
		public const string ExtraInitFilePath = "no.nordicsemi.android.dfu.extra.EXTRA_INIT_FILE_PATH";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_INIT_FILE_RES_ID']"
		[global::Android.Runtime.Register ("EXTRA_INIT_FILE_RES_ID")]
		public const string ExtraInitFileResId = "no.nordicsemi.android.dfu.extra.EXTRA_INIT_FILE_RES_ID";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_INIT_FILE_URI']"
		[global::Android.Runtime.Register ("EXTRA_INIT_FILE_URI")]
		public const string ExtraInitFileUri = "no.nordicsemi.android.dfu.extra.EXTRA_INIT_FILE_URI";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_KEEP_BOND']"
		[global::Android.Runtime.Register ("EXTRA_KEEP_BOND")]
		public const string ExtraKeepBond = "no.nordicsemi.android.dfu.extra.EXTRA_KEEP_BOND";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_LOG_LEVEL']"
		[global::Android.Runtime.Register ("EXTRA_LOG_LEVEL")]
		public const string ExtraLogLevel = "no.nordicsemi.android.dfu.extra.EXTRA_LOG_LEVEL";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_LOG_MESSAGE']"
		[global::Android.Runtime.Register ("EXTRA_LOG_MESSAGE")]
		public const string ExtraLogMessage = "no.nordicsemi.android.dfu.extra.EXTRA_LOG_INFO";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_MAX_DFU_ATTEMPTS']"
		[global::Android.Runtime.Register ("EXTRA_MAX_DFU_ATTEMPTS")]
		public const string ExtraMaxDfuAttempts = "no.nordicsemi.android.dfu.extra.EXTRA_MAX_DFU_ATTEMPTS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_MBR_SIZE']"
		[global::Android.Runtime.Register ("EXTRA_MBR_SIZE")]
		public const string ExtraMbrSize = "no.nordicsemi.android.dfu.extra.EXTRA_MBR_SIZE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_MTU']"
		[global::Android.Runtime.Register ("EXTRA_MTU")]
		public const string ExtraMtu = "no.nordicsemi.android.dfu.extra.EXTRA_MTU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_PACKET_RECEIPT_NOTIFICATIONS_ENABLED']"
		[global::Android.Runtime.Register ("EXTRA_PACKET_RECEIPT_NOTIFICATIONS_ENABLED")]
		public const string ExtraPacketReceiptNotificationsEnabled = "no.nordicsemi.android.dfu.extra.EXTRA_PRN_ENABLED";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_PACKET_RECEIPT_NOTIFICATIONS_VALUE']"
		[global::Android.Runtime.Register ("EXTRA_PACKET_RECEIPT_NOTIFICATIONS_VALUE")]
		public const string ExtraPacketReceiptNotificationsValue = "no.nordicsemi.android.dfu.extra.EXTRA_PRN_VALUE";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_PARTS_TOTAL']"
		[global::Android.Runtime.Register ("EXTRA_PARTS_TOTAL")]
		public const string ExtraPartsTotal = "no.nordicsemi.android.dfu.extra.EXTRA_PARTS_TOTAL";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_PART_CURRENT']"
		[global::Android.Runtime.Register ("EXTRA_PART_CURRENT")]
		public const string ExtraPartCurrent = "no.nordicsemi.android.dfu.extra.EXTRA_PART_CURRENT";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_PROGRESS']"
		[global::Android.Runtime.Register ("EXTRA_PROGRESS")]
		public const string ExtraProgress = "no.nordicsemi.android.dfu.extra.EXTRA_PROGRESS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_RESTORE_BOND']"
		[global::Android.Runtime.Register ("EXTRA_RESTORE_BOND")]
		public const string ExtraRestoreBond = "no.nordicsemi.android.dfu.extra.EXTRA_RESTORE_BOND";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_SCAN_DELAY']"
		[global::Android.Runtime.Register ("EXTRA_SCAN_DELAY")]
		public const string ExtraScanDelay = "no.nordicsemi.android.dfu.extra.EXTRA_SCAN_DELAY";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_SCAN_TIMEOUT']"
		[global::Android.Runtime.Register ("EXTRA_SCAN_TIMEOUT")]
		public const string ExtraScanTimeout = "no.nordicsemi.android.dfu.extra.EXTRA_SCAN_TIMEOUT";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_SPEED_B_PER_MS']"
		[global::Android.Runtime.Register ("EXTRA_SPEED_B_PER_MS")]
		public const string ExtraSpeedBPerMs = "no.nordicsemi.android.dfu.extra.EXTRA_SPEED_B_PER_MS";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='EXTRA_UNSAFE_EXPERIMENTAL_BUTTONLESS_DFU']"
		[global::Android.Runtime.Register ("EXTRA_UNSAFE_EXPERIMENTAL_BUTTONLESS_DFU")]
		public const string ExtraUnsafeExperimentalButtonlessDfu = "no.nordicsemi.android.dfu.extra.EXTRA_UNSAFE_EXPERIMENTAL_BUTTONLESS_DFU";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_APPLICATION']"
		[global::Android.Runtime.Register ("LOG_LEVEL_APPLICATION")]
		public const int LogLevelApplication = (int) 10;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_DEBUG']"
		[global::Android.Runtime.Register ("LOG_LEVEL_DEBUG")]
		public const int LogLevelDebug = (int) 0;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_ERROR']"
		[global::Android.Runtime.Register ("LOG_LEVEL_ERROR")]
		public const int LogLevelError = (int) 20;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_INFO']"
		[global::Android.Runtime.Register ("LOG_LEVEL_INFO")]
		public const int LogLevelInfo = (int) 5;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_VERBOSE']"
		[global::Android.Runtime.Register ("LOG_LEVEL_VERBOSE")]
		public const int LogLevelVerbose = (int) 1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='LOG_LEVEL_WARNING']"
		[global::Android.Runtime.Register ("LOG_LEVEL_WARNING")]
		public const int LogLevelWarning = (int) 15;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='MIME_TYPE_OCTET_STREAM']"
		[global::Android.Runtime.Register ("MIME_TYPE_OCTET_STREAM")]
		public const string MimeTypeOctetStream = "application/octet-stream";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='MIME_TYPE_ZIP']"
		[global::Android.Runtime.Register ("MIME_TYPE_ZIP")]
		public const string MimeTypeZip = "application/zip";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='NOTIFICATION_CHANNEL_DFU']"
		[global::Android.Runtime.Register ("NOTIFICATION_CHANNEL_DFU")]
		public const string NotificationChannelDfu = "dfu";

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='NOTIFICATION_ID']"
		[global::Android.Runtime.Register ("NOTIFICATION_ID")]
		public const int NotificationId = (int) 283;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_ABORTED']"
		[global::Android.Runtime.Register ("PROGRESS_ABORTED")]
		public const int ProgressAborted = (int) -7;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_COMPLETED']"
		[global::Android.Runtime.Register ("PROGRESS_COMPLETED")]
		public const int ProgressCompleted = (int) -6;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_CONNECTING']"
		[global::Android.Runtime.Register ("PROGRESS_CONNECTING")]
		public const int ProgressConnecting = (int) -1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_DISCONNECTING']"
		[global::Android.Runtime.Register ("PROGRESS_DISCONNECTING")]
		public const int ProgressDisconnecting = (int) -5;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_ENABLING_DFU_MODE']"
		[global::Android.Runtime.Register ("PROGRESS_ENABLING_DFU_MODE")]
		public const int ProgressEnablingDfuMode = (int) -3;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_STARTING']"
		[global::Android.Runtime.Register ("PROGRESS_STARTING")]
		public const int ProgressStarting = (int) -2;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='PROGRESS_VALIDATING']"
		[global::Android.Runtime.Register ("PROGRESS_VALIDATING")]
		public const int ProgressValidating = (int) -4;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_CLOSED']"
		[global::Android.Runtime.Register ("STATE_CLOSED")]
		protected const int StateClosed = (int) -5;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_CONNECTED']"
		[global::Android.Runtime.Register ("STATE_CONNECTED")]
		protected const int StateConnected = (int) -2;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_CONNECTED_AND_READY']"
		[global::Android.Runtime.Register ("STATE_CONNECTED_AND_READY")]
		protected const int StateConnectedAndReady = (int) -3;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_CONNECTING']"
		[global::Android.Runtime.Register ("STATE_CONNECTING")]
		protected const int StateConnecting = (int) -1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_DISCONNECTED']"
		[global::Android.Runtime.Register ("STATE_DISCONNECTED")]
		protected const int StateDisconnected = (int) 0;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='STATE_DISCONNECTING']"
		[global::Android.Runtime.Register ("STATE_DISCONNECTING")]
		protected const int StateDisconnecting = (int) -4;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='TYPE_APPLICATION']"
		[global::Android.Runtime.Register ("TYPE_APPLICATION")]
		public const int TypeApplication = (int) 4;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='TYPE_AUTO']"
		[global::Android.Runtime.Register ("TYPE_AUTO")]
		public const int TypeAuto = (int) 0;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='TYPE_BOOTLOADER']"
		[global::Android.Runtime.Register ("TYPE_BOOTLOADER")]
		public const int TypeBootloader = (int) 2;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='TYPE_SOFT_DEVICE']"
		[global::Android.Runtime.Register ("TYPE_SOFT_DEVICE")]
		public const int TypeSoftDevice = (int) 1;

		// Metadata.xml XPath field reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/field[@name='mConnectionState']"
		[global::Android.Runtime.Register ("mConnectionState")]
		protected int MConnectionState {
			// Reads the Java instance field over JNI on every access; nothing is cached on the
			// managed side, so the value is whatever Java code last stored.
			get {
				int __ret = _members.InstanceFields.GetInt32Value ("mConnectionState.I", this);
				return __ret;
			}
			// Writes straight into the Java field, so Java methods that read it see the new value
			// at once. Like the State constants, it is protected and visible only to subclasses.
			set {
				// The finally block is empty, so an exception raised by the write reaches the
				// caller unchanged.
				try {
					// Uses the same name and type key as the getter, so the two keys must always
					// change together.
					_members.InstanceFields.SetValue ("mConnectionState.I", this, value);
				} finally {
				}
			}
		}

		/// <summary>
		/// Per-class table that looks up and caches the JNI IDs of this class's fields, methods and
		/// constructors; every accessor and wrapper below goes through it. Because it is static
		/// readonly, it is built once when the type initializes and then shared by all instances.
		/// The JNI class name uses slashes instead of dots and must match the Java class exactly,
		/// and typeof(DfuBaseService) registers this binding as the managed type for that class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("no/nordicsemi/android/dfu/DfuBaseService", typeof (DfuBaseService));

		/// <summary>
		/// Raw JNI handle of the Java class, taken from the peer table. The table owns this
		/// reference, so code using the handle must not delete it.
		/// </summary>
		internal static IntPtr class_ref {
			// No new reference is created here; each read returns the handle the peer table
			// already holds.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hidden from debugger views and editor completion. Each bound class in a hierarchy
		/// overrides this to return its own table, so the interop layer uses DfuBaseService's
		/// members when it works on the Java side of this type.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and the managed type that this
		/// binding stands for. When the instance is really a managed subclass, the runtime compares
		/// against them and sends a call to a base member to this Java class's implementation,
		/// instead of back into the subclass override.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Reuses the class handle from the peer table, so no extra JNI class lookup happens
			// here.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists. The transfer value says whether the new wrapper
		/// takes over the incoming reference or leaves it to the caller; no Java constructor runs
		/// on this path.
		/// </summary>
		protected DfuBaseService (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/constructor[@name='DfuBaseService' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe DfuBaseService () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base constructor gets no handle. When Java itself constructs a managed subclass,
			// the runtime attaches the Java object before this body runs, and returning here stops
			// a second Java instance from being created and bound to the same managed object.
			if (Handle != IntPtr.Zero)
				return;

			// Otherwise the Java object is made in three steps whose order matters: allocate it,
			// bind its handle to this managed object, then run the Java constructor. The finally
			// block is empty, so a failure in any step propagates.
			try {
				// Passes the runtime type, which is always a subclass because DfuBaseService is
				// abstract. The Java class created is therefore the subclass's own Java
				// counterpart, allocated here before any Java constructor runs.
				JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", (this.GetType ()), null);
				// The handle is bound before the Java constructor runs, so any overridden method
				// the constructor calls can already find this managed object. TransferLocalRef
				// lets the wrapper take over the local reference and release it once it holds its
				// own.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the parameterless Java constructor on the object allocated above. It must
				// name the same ()V descriptor as StartCreateInstance, or the two steps refer to
				// different constructors.
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		/// <summary>
		/// Cached callback delegates, one per overridable Java method, each built on first use by
		/// its Get...Handler connector. A static field holds each one for the life of the process,
		/// so a delegate registered as a native JNI method is never collected while Java can still
		/// call it.
		/// </summary>
		static Delegate cb_getDeviceSelector;
		static Delegate cb_isDebug;
		static Delegate cb_getNotificationTarget;
		/// <summary>
		/// Each field name is the Java method name plus its JNI parameter types, which keeps
		/// overloads apart and shows which descriptor the delegate serves.
		/// </summary>
		static Delegate cb_close_Landroid_bluetooth_BluetoothGatt_;
		static Delegate cb_connect_Ljava_lang_String_;
		static Delegate cb_disconnect_Landroid_bluetooth_BluetoothGatt_;
		static Delegate cb_onHandleIntent_Landroid_content_Intent_;
		static Delegate cb_refreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z;
		static Delegate cb_terminateConnection_Landroid_bluetooth_BluetoothGatt_I;
		/// <summary>
		/// The builder parameter type is AndroidX's NotificationCompat.Builder, a nested Java
		/// class, written with a $ in JNI descriptors.
		/// </summary>
		static Delegate cb_updateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_;
		static Delegate cb_updateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_;
		static Delegate cb_updateProgressNotification;
		/// <summary>
		/// This field and the one above serve two Java overloads, ()V and
		/// (NotificationCompat$Builder;I)V; each overload has its own connector, callback and
		/// delegate shape.
		/// </summary>
		static Delegate cb_updateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I;
		/// <summary>
		/// J is the JNI code for a Java long, matching the millis parameter of waitFor.
		/// </summary>
		static Delegate cb_waitFor_J;
		/// <summary>
		/// All of these start null. Each is created only when the runtime asks its connector, which
		/// happens when native methods are registered for a managed subclass that overrides that
		/// Java method.
		/// </summary>
		static Delegate cb_waitUntilDisconnected;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the third argument of the DeviceSelector getter's Register attribute.
		/// The runtime finds it by that name, not through any C# call, so renaming it without
		/// updating the attribute still compiles but breaks the link when the subclass is
		/// registered.
		/// </summary>
		static Delegate GetGetDeviceSelectorHandler ()
		{
			// Lazy null check with no lock. Two threads racing on the first call may each build a
			// delegate, and the last assignment is kept; both wrap the same static method.
			if (cb_getDeviceSelector == null)
				cb_getDeviceSelector = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDeviceSelector);
			// The same delegate object is returned on every later call.
			return cb_getDeviceSelector;
		}

		/// <summary>
		/// Entry point for Java calls to getDeviceSelector on a managed subclass instance. jnienv
		/// is the calling thread's JNI environment and native__this is the Java object whose method
		/// was called.
		/// </summary>
		static IntPtr n_GetDeviceSelector (IntPtr jnienv, IntPtr native__this)
		{
			// Finds the managed object already bound to this Java reference, or creates one.
			// DoNotTransfer is used because the reference belongs to the JNI call, and Java frees
			// it when the call returns.
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the C# virtual property, so a subclass override runs, then gives Java a new
			// local reference to the result; a null result becomes IntPtr.Zero, which Java sees as
			// null.
			return JNIEnv.ToLocalJniHandle (__this.DeviceSelector);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='getDeviceSelector' and count(parameter)=0]"
		protected virtual unsafe IDfuDeviceSelector DeviceSelector {
			// Registering the getter under the Java name and descriptor links Java's
			// getDeviceSelector to this property and to its connector. The descriptor's return
			// type must match the Java declaration exactly.
			[global::Android.Runtime.Register ("getDeviceSelector", "()Lno/nordicsemi/android/dfu/DfuDeviceSelector;", "GetGetDeviceSelectorHandler")]
			get {
				try {
					// Calls the Java implementation. When a subclass overrides this property and
					// calls base, the call goes to the Java base method rather than back into the
					// override.
					JniObjectReference __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("getDeviceSelector.()Lno/nordicsemi/android/dfu/DfuDeviceSelector;", this, null);
					// TransferLocalRef makes the wrapper own the returned local reference and
					// release it; a null Java result gives null.
					return global::Java.Lang.Object.GetObject<IDfuDeviceSelector> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Same lazy connector shape as above, for isDebug; here the delegate returns a JNI boolean
		/// instead of an object handle.
		/// </summary>
		static Delegate GetIsDebugHandler ()
		{
			if (cb_isDebug == null)
				cb_isDebug = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsDebug);
			return cb_isDebug;
		}

		/// <summary>
		/// Java's boolean result is marshalled as a C# bool, so the IsDebug value, from an override
		/// or from the Java default, goes back to Java with no references to manage.
		/// </summary>
		static bool n_IsDebug (IntPtr jnienv, IntPtr native__this)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the virtual property, so a subclass override takes part when Java asks.
			return __this.IsDebug;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='isDebug' and count(parameter)=0]"
		protected virtual unsafe bool IsDebug {
			[global::Android.Runtime.Register ("isDebug", "()Z", "GetIsDebugHandler")]
			get {
				try {
					// The boolean comes back by value and there is no reference to release, which
					// is why the finally block is empty.
					bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod ("isDebug.()Z", this, null);
					return __rm;
				} finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getNotificationTarget, named by the Register attribute on the abstract
		/// getter below.
		/// </summary>
		static Delegate GetGetNotificationTargetHandler ()
		{
			if (cb_getNotificationTarget == null)
				cb_getNotificationTarget = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetNotificationTarget);
			return cb_getNotificationTarget;
		}

		/// <summary>
		/// NotificationTarget is abstract, so every Java call to getNotificationTarget on a managed
		/// subclass ends up in that subclass's C# implementation.
		/// </summary>
		static IntPtr n_GetNotificationTarget (IntPtr jnienv, IntPtr native__this)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java Class returned by the subclass goes back as a new local reference;
			// returning null gives Java a null.
			return JNIEnv.ToLocalJniHandle (__this.NotificationTarget);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='getNotificationTarget' and count(parameter)=0]"
		protected abstract global::Java.Lang.Class NotificationTarget {
			// Has no body, and C# has no Java base call to fall back on, so every concrete
			// subclass must supply a Java Class here. The Register attribute on the accessor ties
			// Java's getNotificationTarget to it.
			[global::Android.Runtime.Register ("getNotificationTarget", "()Ljava/lang/Class;", "GetGetNotificationTargetHandler")]
			get;
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for close(BluetoothGatt), cached the same way as the others.
		/// </summary>
		static Delegate GetClose_Landroid_bluetooth_BluetoothGatt_Handler ()
		{
			if (cb_close_Landroid_bluetooth_BluetoothGatt_ == null)
				cb_close_Landroid_bluetooth_BluetoothGatt_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Close_Landroid_bluetooth_BluetoothGatt_);
			return cb_close_Landroid_bluetooth_BluetoothGatt_;
		}

		/// <summary>
		/// Java passes gatt as a local reference owned by the call, so both it and the service are
		/// wrapped without taking ownership.
		/// </summary>
		static void n_Close_Landroid_bluetooth_BluetoothGatt_ (IntPtr jnienv, IntPtr native__this, IntPtr native_gatt)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Bluetooth.BluetoothGatt gatt = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGatt> (native_gatt, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual Close, so a subclass override runs in place of the Java default
			// whenever Java calls close.
			__this.Close (gatt);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='close' and count(parameter)=1 and parameter[1][@type='android.bluetooth.BluetoothGatt']]"
		[global::Android.Runtime.Register ("close", "(Landroid/bluetooth/BluetoothGatt;)V", "GetClose_Landroid_bluetooth_BluetoothGatt_Handler")]
		protected virtual unsafe void Close (global::Android.Bluetooth.BluetoothGatt gatt)
		{
			try {
				// One argument slot on the stack, sized to the single parameter in the descriptor.
				// Slot order must follow the descriptor's parameter order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null gatt is passed to Java as a null reference, IntPtr.Zero, instead of
				// failing here; what happens with null is decided on the Java side.
				__args [0] = new JniArgumentValue ((gatt == null) ? IntPtr.Zero : ((global::Java.Lang.Object) gatt).Handle);
				// The method name and descriptor together select the Java overload, so both must
				// match the Java declaration exactly.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("close.(Landroid/bluetooth/BluetoothGatt;)V", this, __args);
			} finally {
				// Keeps the gatt wrapper reachable until the Java call has returned. Without it,
				// the collector could finalize the wrapper and release its handle while Java is
				// still using the raw pointer taken from it.
				GC.KeepAlive (gatt);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for connect(String); its delegate returns a handle because the Java method
		/// returns a BluetoothGatt.
		/// </summary>
		static Delegate GetConnect_Ljava_lang_String_Handler ()
		{
			if (cb_connect_Ljava_lang_String_ == null)
				cb_connect_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Connect_Ljava_lang_String_);
			return cb_connect_Ljava_lang_String_;
		}

		/// <summary>
		/// Unlike the void callbacks, this returns a JNI object handle that Java receives as the
		/// BluetoothGatt result.
		/// </summary>
		static IntPtr n_Connect_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_address)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the Java string to a .NET string without taking over the reference; a null
			// Java string arrives as null.
			string address = JNIEnv.GetString (native_address, JniHandleOwnership.DoNotTransfer);
			// The gatt returned by the C# method goes back as a new local reference; a null result
			// reaches Java as null.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Connect (address));
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='connect' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("connect", "(Ljava/lang/String;)Landroid/bluetooth/BluetoothGatt;", "GetConnect_Ljava_lang_String_Handler")]
		protected virtual unsafe global::Android.Bluetooth.BluetoothGatt Connect (string address)
		{
			// Creates a Java string holding the address. This allocates a JNI local reference,
			// which the finally block releases.
			IntPtr native_address = JNIEnv.NewString (address);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_address);
				// The descriptor's return type is BluetoothGatt, so this returns a reference to
				// whatever object the Java connect gives back.
				JniObjectReference __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("connect.(Ljava/lang/String;)Landroid/bluetooth/BluetoothGatt;", this, __args);
				// Wraps the returned reference and takes ownership of it; if Java returned null,
				// the caller gets null.
				return global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGatt> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deletes the string's local reference even when the call throws. Local references
				// otherwise last until the current native frame returns, so repeated calls from
				// one managed loop would keep piling them up.
				JNIEnv.DeleteLocalRef (native_address);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for disconnect(BluetoothGatt), same shape as the close connector.
		/// </summary>
		static Delegate GetDisconnect_Landroid_bluetooth_BluetoothGatt_Handler ()
		{
			if (cb_disconnect_Landroid_bluetooth_BluetoothGatt_ == null)
				cb_disconnect_Landroid_bluetooth_BluetoothGatt_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Disconnect_Landroid_bluetooth_BluetoothGatt_);
			return cb_disconnect_Landroid_bluetooth_BluetoothGatt_;
		}

		/// <summary>
		/// Entry point for Java calls to disconnect on a managed subclass; both references stay
		/// owned by the JNI call.
		/// </summary>
		static void n_Disconnect_Landroid_bluetooth_BluetoothGatt_ (IntPtr jnienv, IntPtr native__this, IntPtr native_gatt)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Bluetooth.BluetoothGatt gatt = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGatt> (native_gatt, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual Disconnect, so a subclass override replaces the Java behaviour
			// for Java callers too.
			__this.Disconnect (gatt);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='disconnect' and count(parameter)=1 and parameter[1][@type='android.bluetooth.BluetoothGatt']]"
		[global::Android.Runtime.Register ("disconnect", "(Landroid/bluetooth/BluetoothGatt;)V", "GetDisconnect_Landroid_bluetooth_BluetoothGatt_Handler")]
		protected virtual unsafe void Disconnect (global::Android.Bluetooth.BluetoothGatt gatt)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// As in Close, a null gatt becomes a Java null reference.
				__args [0] = new JniArgumentValue ((gatt == null) ? IntPtr.Zero : ((global::Java.Lang.Object) gatt).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("disconnect.(Landroid/bluetooth/BluetoothGatt;)V", this, __args);
			} finally {
				// Keeps gatt alive until the Java disconnect has returned, for the same reason as
				// in Close.
				GC.KeepAlive (gatt);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for onHandleIntent(Intent), which lets Java reach a managed override of the
		/// service's intent handling.
		/// </summary>
		static Delegate GetOnHandleIntent_Landroid_content_Intent_Handler ()
		{
			if (cb_onHandleIntent_Landroid_content_Intent_ == null)
				cb_onHandleIntent_Landroid_content_Intent_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnHandleIntent_Landroid_content_Intent_);
			return cb_onHandleIntent_Landroid_content_Intent_;
		}

		/// <summary>
		/// IntentService delivers intents one at a time on its worker thread, so this callback runs
		/// off the main thread. The intent is wrapped without taking ownership.
		/// </summary>
		static void n_OnHandleIntent_Landroid_content_Intent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_intent)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Intent intent = global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (native_intent, JniHandleOwnership.DoNotTransfer);
			// Calls the C# override chain; a subclass override that calls base ends in the Java
			// onHandleIntent below.
			__this.OnHandleIntent (intent);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='onHandleIntent' and count(parameter)=1 and parameter[1][@type='android.content.Intent']]"
		[global::Android.Runtime.Register ("onHandleIntent", "(Landroid/content/Intent;)V", "GetOnHandleIntent_Landroid_content_Intent_Handler")]
		protected override unsafe void OnHandleIntent (global::Android.Content.Intent intent)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null intent is passed on to Java as a null reference, not rejected here.
				__args [0] = new JniArgumentValue ((intent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) intent).Handle);
				// Overrides IntentService's managed member, so a call through an IntentService
				// reference also reaches this Java implementation.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("onHandleIntent.(Landroid/content/Intent;)V", this, __args);
			} finally {
				// Keeps the intent wrapper alive until the Java call returns.
				GC.KeepAlive (intent);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for refreshDeviceCache(BluetoothGatt, boolean); the delegate's last parameter
		/// is the JNI boolean.
		/// </summary>
		static Delegate GetRefreshDeviceCache_Landroid_bluetooth_BluetoothGatt_ZHandler ()
		{
			if (cb_refreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z == null)
				cb_refreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool>) n_RefreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z);
			return cb_refreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z;
		}

		/// <summary>
		/// The Java boolean force arrives as a C# bool and is passed on unchanged.
		/// </summary>
		static void n_RefreshDeviceCache_Landroid_bluetooth_BluetoothGatt_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_gatt, bool force)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Bluetooth.BluetoothGatt gatt = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGatt> (native_gatt, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual method, so an override sees the same gatt and force values Java
			// supplied.
			__this.RefreshDeviceCache (gatt, force);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='refreshDeviceCache' and count(parameter)=2 and parameter[1][@type='android.bluetooth.BluetoothGatt'] and parameter[2][@type='boolean']]"
		[global::Android.Runtime.Register ("refreshDeviceCache", "(Landroid/bluetooth/BluetoothGatt;Z)V", "GetRefreshDeviceCache_Landroid_bluetooth_BluetoothGatt_ZHandler")]
		protected virtual unsafe void RefreshDeviceCache (global::Android.Bluetooth.BluetoothGatt gatt, bool force)
		{
			try {
				// Two slots, gatt then force, in the order of the (BluetoothGatt;Z) descriptor,
				// where Z is the JNI code for a Java boolean.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((gatt == null) ? IntPtr.Zero : ((global::Java.Lang.Object) gatt).Handle);
				// A bool is stored by value, so only gatt needs the keep-alive in the finally
				// block.
				__args [1] = new JniArgumentValue (force);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("refreshDeviceCache.(Landroid/bluetooth/BluetoothGatt;Z)V", this, __args);
			} finally {
				GC.KeepAlive (gatt);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for terminateConnection(BluetoothGatt, int).
		/// </summary>
		static Delegate GetTerminateConnection_Landroid_bluetooth_BluetoothGatt_IHandler ()
		{
			if (cb_terminateConnection_Landroid_bluetooth_BluetoothGatt_I == null)
				cb_terminateConnection_Landroid_bluetooth_BluetoothGatt_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_TerminateConnection_Landroid_bluetooth_BluetoothGatt_I);
			return cb_terminateConnection_Landroid_bluetooth_BluetoothGatt_I;
		}

		/// <summary>
		/// error is a plain Java int passed through unchanged; nothing here checks it against the
		/// Error constants.
		/// </summary>
		static void n_TerminateConnection_Landroid_bluetooth_BluetoothGatt_I (IntPtr jnienv, IntPtr native__this, IntPtr native_gatt, int error)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Bluetooth.BluetoothGatt gatt = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGatt> (native_gatt, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual method with the same gatt and error values.
			__this.TerminateConnection (gatt, error);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='terminateConnection' and count(parameter)=2 and parameter[1][@type='android.bluetooth.BluetoothGatt'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("terminateConnection", "(Landroid/bluetooth/BluetoothGatt;I)V", "GetTerminateConnection_Landroid_bluetooth_BluetoothGatt_IHandler")]
		protected virtual unsafe void TerminateConnection (global::Android.Bluetooth.BluetoothGatt gatt, int error)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((gatt == null) ? IntPtr.Zero : ((global::Java.Lang.Object) gatt).Handle);
				__args [1] = new JniArgumentValue (error);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("terminateConnection.(Landroid/bluetooth/BluetoothGatt;I)V", this, __args);
			} finally {
				// Only gatt needs to be kept alive across the call.
				GC.KeepAlive (gatt);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for updateErrorNotification(NotificationCompat.Builder).
		/// </summary>
		static Delegate GetUpdateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_Handler ()
		{
			if (cb_updateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_ == null)
				cb_updateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_UpdateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_);
			return cb_updateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_;
		}

		/// <summary>
		/// Java passes in the builder it will use. The wrapper refers to that same Java object, so
		/// changes an override makes to it in C# are seen by Java after the call returns.
		/// </summary>
		static void n_UpdateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_ (IntPtr jnienv, IntPtr native__this, IntPtr native_builder)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::AndroidX.Core.App.NotificationCompat.Builder builder = global::Java.Lang.Object.GetObject<global::AndroidX.Core.App.NotificationCompat.Builder> (native_builder, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual method, so a subclass can adjust the error notification before
			// Java uses the builder.
			__this.UpdateErrorNotification (builder);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='updateErrorNotification' and count(parameter)=1 and parameter[1][@type='androidx.core.app.NotificationCompat.Builder']]"
		[global::Android.Runtime.Register ("updateErrorNotification", "(Landroidx/core/app/NotificationCompat$Builder;)V", "GetUpdateErrorNotification_Landroidx_core_app_NotificationCompat_Builder_Handler")]
		protected virtual unsafe void UpdateErrorNotification (AndroidX.Core.App.NotificationCompat.Builder builder)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((builder == null) ? IntPtr.Zero : ((global::Java.Lang.Object) builder).Handle);
				// The descriptor uses NotificationCompat$Builder because the builder is a nested
				// Java class; writing it with a dot would fail the method lookup.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("updateErrorNotification.(Landroidx/core/app/NotificationCompat$Builder;)V", this, __args);
			} finally {
				// Keeps the builder wrapper alive until the Java call returns.
				GC.KeepAlive (builder);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for updateForegroundNotification(NotificationCompat.Builder), same shape as
		/// the error-notification connector.
		/// </summary>
		static Delegate GetUpdateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_Handler ()
		{
			if (cb_updateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_ == null)
				cb_updateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_UpdateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_);
			return cb_updateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_;
		}

		/// <summary>
		/// As with the error notification, an override receives the same Java builder object that
		/// Java will go on using.
		/// </summary>
		static void n_UpdateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_ (IntPtr jnienv, IntPtr native__this, IntPtr native_builder)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::AndroidX.Core.App.NotificationCompat.Builder builder = global::Java.Lang.Object.GetObject<global::AndroidX.Core.App.NotificationCompat.Builder> (native_builder, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual method with the wrapped builder.
			__this.UpdateForegroundNotification (builder);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='updateForegroundNotification' and count(parameter)=1 and parameter[1][@type='androidx.core.app.NotificationCompat.Builder']]"
		[global::Android.Runtime.Register ("updateForegroundNotification", "(Landroidx/core/app/NotificationCompat$Builder;)V", "GetUpdateForegroundNotification_Landroidx_core_app_NotificationCompat_Builder_Handler")]
		protected virtual unsafe void UpdateForegroundNotification (AndroidX.Core.App.NotificationCompat.Builder builder)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((builder == null) ? IntPtr.Zero : ((global::Java.Lang.Object) builder).Handle);
				// A null builder becomes a Java null reference; the descriptor must keep the $
				// form of the nested class name.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("updateForegroundNotification.(Landroidx/core/app/NotificationCompat$Builder;)V", this, __args);
			} finally {
				// Keeps the builder wrapper alive until Java returns.
				GC.KeepAlive (builder);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for the parameterless updateProgressNotification overload; its delegate type
		/// has only the environment and instance pointers.
		/// </summary>
		static Delegate GetUpdateProgressNotificationHandler ()
		{
			if (cb_updateProgressNotification == null)
				cb_updateProgressNotification = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UpdateProgressNotification);
			return cb_updateProgressNotification;
		}

		/// <summary>
		/// Java passes only the instance, so there is nothing to unwrap but the service itself.
		/// </summary>
		static void n_UpdateProgressNotification (IntPtr jnienv, IntPtr native__this)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the public C# method, so a subclass override runs when Java refreshes the
			// progress notification.
			__this.UpdateProgressNotification ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='updateProgressNotification' and count(parameter)=0]"
		[global::Android.Runtime.Register ("updateProgressNotification", "()V", "GetUpdateProgressNotificationHandler")]
		public virtual unsafe void UpdateProgressNotification ()
		{
			try {
				// Unlike the other wrapped methods it is public. It passes a null argument array
				// because the ()V descriptor declares no parameters.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("updateProgressNotification.()V", this, null);
			} finally {
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for the two-argument updateProgressNotification overload, kept apart from the
		/// parameterless one by its descriptor suffix.
		/// </summary>
		static Delegate GetUpdateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_IHandler ()
		{
			if (cb_updateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I == null)
				cb_updateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_UpdateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I);
			return cb_updateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I;
		}

		/// <summary>
		/// progress arrives as a Java int and the builder as a reference owned by the JNI call.
		/// </summary>
		static void n_UpdateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_I (IntPtr jnienv, IntPtr native__this, IntPtr native_builder, int progress)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::AndroidX.Core.App.NotificationCompat.Builder builder = global::Java.Lang.Object.GetObject<global::AndroidX.Core.App.NotificationCompat.Builder> (native_builder, JniHandleOwnership.DoNotTransfer);
			// C# overload resolution picks the two-argument method, matching the Java overload
			// that was called.
			__this.UpdateProgressNotification (builder, progress);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='updateProgressNotification' and count(parameter)=2 and parameter[1][@type='androidx.core.app.NotificationCompat.Builder'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("updateProgressNotification", "(Landroidx/core/app/NotificationCompat$Builder;I)V", "GetUpdateProgressNotification_Landroidx_core_app_NotificationCompat_Builder_IHandler")]
		protected virtual unsafe void UpdateProgressNotification (AndroidX.Core.App.NotificationCompat.Builder builder, int progress)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// Builder in the first slot, with null passed as a Java null.
				__args [0] = new JniArgumentValue ((builder == null) ? IntPtr.Zero : ((global::Java.Lang.Object) builder).Handle);
				// progress goes in the second slot as a Java int with no range check here, so
				// negative values such as the Progress constants reach Java unchanged.
				__args [1] = new JniArgumentValue (progress);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("updateProgressNotification.(Landroidx/core/app/NotificationCompat$Builder;I)V", this, __args);
			} finally {
				// Only the builder needs the keep-alive; progress is a value.
				GC.KeepAlive (builder);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for waitFor(long); the delegate takes the long as its third parameter.
		/// </summary>
		static Delegate GetWaitFor_JHandler ()
		{
			if (cb_waitFor_J == null)
				cb_waitFor_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_WaitFor_J);
			return cb_waitFor_J;
		}

		/// <summary>
		/// millis arrives as a Java long, matching the J in the descriptor.
		/// </summary>
		static void n_WaitFor_J (IntPtr jnienv, IntPtr native__this, long millis)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual WaitFor, so a subclass can replace the Java waiting behaviour
			// for Java callers.
			__this.WaitFor (millis);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='waitFor' and count(parameter)=1 and parameter[1][@type='long']]"
		[global::Android.Runtime.Register ("waitFor", "(J)V", "GetWaitFor_JHandler")]
		protected virtual unsafe void WaitFor (long millis)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Packs millis into the single J slot; zero or negative values are passed to Java
				// as they are.
				__args [0] = new JniArgumentValue (millis);
				// The call returns only when the Java method returns, so any waiting it does
				// happens on the calling thread.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("waitFor.(J)V", this, __args);
			} finally {
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for waitUntilDisconnected, which takes no arguments.
		/// </summary>
		static Delegate GetWaitUntilDisconnectedHandler ()
		{
			if (cb_waitUntilDisconnected == null)
				cb_waitUntilDisconnected = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_WaitUntilDisconnected);
			return cb_waitUntilDisconnected;
		}

		/// <summary>
		/// Only the instance is passed, as with the parameterless progress callback.
		/// </summary>
		static void n_WaitUntilDisconnected (IntPtr jnienv, IntPtr native__this)
		{
			DfuBaseService __this = global::Java.Lang.Object.GetObject<DfuBaseService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the C# virtual method, so an override runs when Java waits for the disconnect.
			__this.WaitUntilDisconnected ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/domain/package[@name='no.nordicsemi.android.dfu']/class[@name='DfuBaseService']/method[@name='waitUntilDisconnected' and count(parameter)=0]"
		[global::Android.Runtime.Register ("waitUntilDisconnected", "()V", "GetWaitUntilDisconnectedHandler")]
		protected virtual unsafe void WaitUntilDisconnected ()
		{
			try {
				// Passes a null argument array for the ()V descriptor. Control comes back only
				// when the Java method returns, so any waiting it does blocks the calling thread.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("waitUntilDisconnected.()V", this, null);
			} finally {
			}
		}

	}
}
