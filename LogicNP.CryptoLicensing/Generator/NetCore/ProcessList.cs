namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	using System;
	using System.Runtime.InteropServices;

    internal sealed class ProcessList
    {
        internal static nint namesSet;
        internal const uint optionsHandle = 32u;
        internal const int userDataPosition = 32768;
        internal const int lastQuery = 24576;
        internal const int dataHeader = 0;
        internal const int optionsSet = 2048;
        internal const int namesHandle = 3;
        internal const int valuesMap = 4;
        internal const int handlerSet = 1;
        internal const int childVariable = 32771;
        internal const int queryAvailable = 32772;
        internal const int windowList = 26625;
        internal const int wrapperCache = 134217728;

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "GetSystemMetrics")]
        public static extern int FreePackage(int index);
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode, EntryPoint = "StrongNameSignatureVerificationEx")]
        internal static extern bool ResolveToolbar([MarshalAs(UnmanagedType.LPWStr)] string filePath, bool forceVerification, ref bool wasVerified);
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        internal static extern void ToggleAction(int eventId, int flags, nint item1, nint item2);

        static ProcessList()
        {

            nint nullPtr = (nint)0;
            namesSet = nullPtr;

        }

        public ProcessList()
        {
        }
    }
}
