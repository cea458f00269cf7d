/*
 * Declares native Windows entry points and algorithm constants in one holder class. The class
 * keeps no instance state, and its only non-constant static field is a pointer-sized value set to
 * zero when the type initializes.
 */
namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	using System;
	using System.Runtime.InteropServices;

    internal sealed class ProcessList
    {
        internal static nint namesSet;
        internal const uint optionsHandle = 32u;
        internal const int ALG_CLASS_HASH = 32768;
        internal const int ALG_CLASS_DATA_ENCRYPT = 24576;
        internal const int ALG_TYPE_ANY = 0;
        internal const int ALG_TYPE_STREAM = 2048;
        internal const int ALG_SID_MD5 = 3;
        internal const int ALG_SID_SHA1 = 4;
        internal const int ALG_SID_RC4 = 1;
        /// <summary>
        /// Each algorithm id adds class, type and id: 32768 + 0 + 3 = 32771 for MD5, and 32768 + 0
        /// + 4 = 32772 for SHA1.
        /// </summary>
        internal const int CALG_MD5 = 32771;
        internal const int CALG_SHA1 = 32772;
        /// <summary>
        /// 24576 + 2048 + 1 = 26625.
        /// </summary>
        internal const int CALG_RC4 = 26625;
        internal const int SHCNE_ASSOCCHANGED = 134217728;

        /// <summary>
        /// FreePackage binds to the user32 GetSystemMetrics export and returns the metric for the
        /// given index.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "GetSystemMetrics")]
        public static extern int FreePackage(int index);
        /// <summary>
        /// ResolveToolbar binds to StrongNameSignatureVerificationEx, and the call writes its
        /// result back through wasVerified.
        /// </summary>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode, EntryPoint = "StrongNameSignatureVerificationEx")]
        internal static extern bool ResolveToolbar([MarshalAs(UnmanagedType.LPWStr)] string filePath, bool forceVerification, ref bool wasVerified);
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        internal static extern void SHChangeNotify(int eventId, int flags, nint item1, nint item2);

        static ProcessList()
        {

            // Zero is also the default value for an nint field.
            namesSet = 0;

        }

        public ProcessList()
        {
        }
    }
}
