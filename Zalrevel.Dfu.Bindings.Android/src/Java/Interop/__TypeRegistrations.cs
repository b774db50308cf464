/*
 * Maps Java class names in six JNI packages to managed binding types, so the Android runtime can
 * find the managed wrapper for a Java object. RegisterPackages hands the runtime two parallel
 * arrays, package prefixes and lookup delegates, paired by position. When the runtime needs a
 * class from one of those packages, it calls the matching delegate. That delegate builds its
 * package's table on first use and passes it to Lookup. Each table entry is a JNI name, a colon,
 * then a managed type name; Lookup asks TypeManager for the entry and resolves the name with
 * Type.GetType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {

		/// <summary>
		/// The trimming warning is silenced because Type.GetType receives a name known only at run
		/// time, so the trimmer cannot see which type it must keep.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2057")]
		static Type? Lookup (string[] array, string javaType)
		{
			// A null result means the table holds no name for javaType; the method then returns
			// null without calling Type.GetType.
			var asm = TypeManager.LookupTypeMapping (array, javaType);
			// Type.GetType returns null rather than throwing when the named type is not found, so
			// callers get null both for an unlisted class and for an unresolvable name.
			return asm is null ? null : Type.GetType(asm);
		}

		/// <summary>
		/// Each table stays null until its lookup method first runs, so a package that is never
		/// queried allocates nothing; once built, the same array serves every later call.
		/// </summary>
		static string[]? package_no_nordicsemi_android_dfu_mappings;
		static string[]? package_no_nordicsemi_android_dfu_internal_mappings;
		static string[]? package_no_nordicsemi_android_dfu_internal_exception_mappings;
		static string[]? package_no_nordicsemi_android_dfu_internal_manifest_mappings;
		static string[]? package_no_nordicsemi_android_dfu_internal_scanner_mappings;
		static string[]? package_no_nordicsemi_android_error_mappings;

		/// <summary>
		/// Serves the top-level package; klass is the slash-separated JNI name that must match the
		/// text before a colon, so the DfuServiceInitiator entry resolves its JNI name to the
		/// managed DfuServiceInitiator class.
		/// </summary>
		static Type? lookup_no_nordicsemi_android_dfu_package (string klass)
		{
			// The null check is the only guard, so two threads arriving together may each build a
			// table, and one assignment replaces the other with identical contents.
			if (package_no_nordicsemi_android_dfu_mappings == null) {
				package_no_nordicsemi_android_dfu_mappings = new string[] {
					"no/nordicsemi/android/dfu/BuildConfig:Zalrevel.Dfu.Bindings.Android.BuildConfig",
					"no/nordicsemi/android/dfu/DfuBaseService:Zalrevel.Dfu.Bindings.Android.DfuBaseService",
					"no/nordicsemi/android/dfu/DfuProgressListenerAdapter:Zalrevel.Dfu.Bindings.Android.DfuProgressListenerAdapter",
					"no/nordicsemi/android/dfu/DfuServiceController:Zalrevel.Dfu.Bindings.Android.DfuServiceController",
					"no/nordicsemi/android/dfu/DfuServiceInitiator:Zalrevel.Dfu.Bindings.Android.DfuServiceInitiator",
					"no/nordicsemi/android/dfu/DfuServiceListenerHelper:Zalrevel.Dfu.Bindings.Android.DfuServiceListenerHelper",
				};
			}
			return Lookup (package_no_nordicsemi_android_dfu_mappings, klass);
		}

		static Type? lookup_no_nordicsemi_android_dfu_internal_package (string klass)
		{
			if (package_no_nordicsemi_android_dfu_internal_mappings == null) {
				package_no_nordicsemi_android_dfu_internal_mappings = new string[] {
					"no/nordicsemi/android/dfu/internal/ArchiveInputStream:Zalrevel.Dfu.Bindings.Android.Internal.ArchiveInputStream",
					"no/nordicsemi/android/dfu/internal/HexInputStream:Zalrevel.Dfu.Bindings.Android.Internal.HexInputStream",
				};
			}
			return Lookup (package_no_nordicsemi_android_dfu_internal_mappings, klass);
		}

		static Type? lookup_no_nordicsemi_android_dfu_internal_exception_package (string klass)
		{
			if (package_no_nordicsemi_android_dfu_internal_exception_mappings == null) {
				package_no_nordicsemi_android_dfu_internal_exception_mappings = new string[] {
					"no/nordicsemi/android/dfu/internal/exception/DeviceDisconnectedException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.DeviceDisconnectedException",
					"no/nordicsemi/android/dfu/internal/exception/DfuException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.DfuException",
					"no/nordicsemi/android/dfu/internal/exception/HexFileValidationException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.HexFileValidationException",
					"no/nordicsemi/android/dfu/internal/exception/RemoteDfuException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.RemoteDfuException",
					"no/nordicsemi/android/dfu/internal/exception/RemoteDfuExtendedErrorException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.RemoteDfuExtendedErrorException",
					"no/nordicsemi/android/dfu/internal/exception/SizeValidationException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.SizeValidationException",
					"no/nordicsemi/android/dfu/internal/exception/UnknownResponseException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.UnknownResponseException",
					"no/nordicsemi/android/dfu/internal/exception/UploadAbortedException:Zalrevel.Dfu.Bindings.Android.Internal.Exception.UploadAbortedException",
				};
			}
			return Lookup (package_no_nordicsemi_android_dfu_internal_exception_mappings, klass);
		}

		/// <summary>
		/// The managed names here sit directly in the Internal namespace rather than a manifest
		/// sub-namespace, so the managed layout does not mirror the Java package path.
		/// </summary>
		static Type? lookup_no_nordicsemi_android_dfu_internal_manifest_package (string klass)
		{
			if (package_no_nordicsemi_android_dfu_internal_manifest_mappings == null) {
				package_no_nordicsemi_android_dfu_internal_manifest_mappings = new string[] {
					"no/nordicsemi/android/dfu/internal/manifest/FileInfo:Zalrevel.Dfu.Bindings.Android.Internal.FileInfo",
					"no/nordicsemi/android/dfu/internal/manifest/Manifest:Zalrevel.Dfu.Bindings.Android.Internal.Manifest",
					"no/nordicsemi/android/dfu/internal/manifest/ManifestFile:Zalrevel.Dfu.Bindings.Android.Internal.ManifestFile",
					"no/nordicsemi/android/dfu/internal/manifest/SoftDeviceBootloaderFileInfo:Zalrevel.Dfu.Bindings.Android.Internal.SoftDeviceBootloaderFileInfo",
				};
			}
			return Lookup (package_no_nordicsemi_android_dfu_internal_manifest_mappings, klass);
		}

		static Type? lookup_no_nordicsemi_android_dfu_internal_scanner_package (string klass)
		{
			if (package_no_nordicsemi_android_dfu_internal_scanner_mappings == null) {
				package_no_nordicsemi_android_dfu_internal_scanner_mappings = new string[] {
					"no/nordicsemi/android/dfu/internal/scanner/BootloaderScannerFactory:Zalrevel.Dfu.Bindings.Android.Internal.Scanner.BootloaderScannerFactory",
					"no/nordicsemi/android/dfu/internal/scanner/BootloaderScannerJB:Zalrevel.Dfu.Bindings.Android.Internal.Scanner.BootloaderScannerJB",
				};
			}
			return Lookup (package_no_nordicsemi_android_dfu_internal_scanner_mappings, klass);
		}

		/// <summary>
		/// This Java package lies outside the dfu tree, yet its types map into the managed
		/// Internal.Error namespace.
		/// </summary>
		static Type? lookup_no_nordicsemi_android_error_package (string klass)
		{
			if (package_no_nordicsemi_android_error_mappings == null) {
				package_no_nordicsemi_android_error_mappings = new string[] {
					"no/nordicsemi/android/error/GattError:Zalrevel.Dfu.Bindings.Android.Internal.Error.GattError",
					"no/nordicsemi/android/error/LegacyDfuError:Zalrevel.Dfu.Bindings.Android.Internal.Error.LegacyDfuError",
					"no/nordicsemi/android/error/SecureDfuError:Zalrevel.Dfu.Bindings.Android.Internal.Error.SecureDfuError",
				};
			}
			return Lookup (package_no_nordicsemi_android_error_mappings, klass);
		}

		/// <summary>
		/// Package i is served by delegate i, so a new package needs its name and its lookup method
		/// at the same index in both arrays; a mismatch would send queries to the wrong table and
		/// return wrong or null types.
		/// </summary>
		public static void RegisterPackages () {
			TypeManager.RegisterPackages (
				new [] {
					"no/nordicsemi/android/dfu",
					"no/nordicsemi/android/dfu/internal",
					"no/nordicsemi/android/dfu/internal/exception",
					"no/nordicsemi/android/dfu/internal/manifest",
					"no/nordicsemi/android/dfu/internal/scanner",
					"no/nordicsemi/android/error",
				},
				new Converter<string, Type> [] {
					lookup_no_nordicsemi_android_dfu_package,
					lookup_no_nordicsemi_android_dfu_internal_package,
					lookup_no_nordicsemi_android_dfu_internal_exception_package,
					lookup_no_nordicsemi_android_dfu_internal_manifest_package,
					lookup_no_nordicsemi_android_dfu_internal_scanner_package,
					lookup_no_nordicsemi_android_error_package,
				});
		}
	}
}
