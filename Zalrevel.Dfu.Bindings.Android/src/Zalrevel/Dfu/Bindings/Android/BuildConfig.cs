/*
 * Exposes the Java BuildConfig class to managed code through a JNI peer descriptor tied to the
 * Java class name, two constructors, and five constants. Because the constants are C# const
 * fields, their values are copied at compile time into any assembly that reads them. A change here
 * therefore has no effect in those assemblies until they are rebuilt.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Zalrevel.Dfu.Bindings.Android
{
	// Metadata.xml XPath class reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']"
	[global::Android.Runtime.Register ("no/nordicsemi/android/dfu/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object
	{
		/// <summary>
		/// Returns the JNI handle of the Java class, the same handle ThresholdClass returns; it is
		/// resolved through _members rather than stored.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}
		
		/// <summary>
		/// Created once for the type; every member below routes its JNI class lookups and calls
		/// through this descriptor.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("no/nordicsemi/android/dfu/BuildConfig", typeof (BuildConfig));
		
		/// <summary>
		/// Wraps a Java object that already exists; transfer decides whether this wrapper takes
		/// ownership of the javaReference handle.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "Constructor requires unreferenced code but invoked via JNI")]
		internal unsafe BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "Constructor requires unreferenced code but invoked via JNI")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle here means the peer was already bound to a Java object before this
			// body ran, so creating a second Java instance is skipped.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				// The returned local reference goes to SetHandle with TransferLocalRef, so this
				// wrapper owns it; FinishCreateInstance runs only after the handle is set, with
				// the same no-argument signature.
				JniObjectReference o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				((global::Java.Lang.Object) this).SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		[System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and the managed type this wrapper
		/// was bound for; the runtime compares against them when choosing how to dispatch calls.
		/// </summary>
		[System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/field[@name='BUILD_TYPE']"
		[Register ("BUILD_TYPE")]
		public const string BuildType = "release";

		// Metadata.xml XPath field reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/field[@name='DEBUG']"
		[Register ("DEBUG")]
		public const bool Debug = (bool) false;

		// Metadata.xml XPath field reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/field[@name='LIBRARY_PACKAGE_NAME']"
		[Register ("LIBRARY_PACKAGE_NAME")]
		public const string LibraryPackageName = "no.nordicsemi.android.dfu";

		// Metadata.xml XPath field reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/field[@name='VERSION_CODE']"
		[Register ("VERSION_CODE")]
		public const string VersionCode = "46";

		// Metadata.xml XPath field reference: path="/api/package[@name='no.nordicsemi.android.dfu']/class[@name='BuildConfig']/field[@name='VERSION_NAME']"
		[Register ("VERSION_NAME")]
		public const string VersionName = "2.3.0";
	}
}
