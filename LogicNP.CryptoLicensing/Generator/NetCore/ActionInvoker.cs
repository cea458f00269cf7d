/*
 * Subclasses CryptoLicense, forwarding each constructor's arguments to the base class and
 * overriding two internal factory methods to return a SymbolDesigner and a FormOptions, each built
 * around this instance.
 */
namespace LogicNP.CryptoLicensing.Generator.NetCore {
    internal sealed class ActionInvoker : CryptoLicense {
        public ActionInvoker() : base() {
        }
        public ActionInvoker(System.String factoryFlags, System.String privateKeys) : base(factoryFlags, privateKeys) {
        }
        /// <summary>
        /// Passes String.Empty as the storage path to the base constructor, so this matches the
        /// next overload called with an empty path.
        /// </summary>
        public ActionInvoker(LicenseStorageMode storageMode, System.String privateKeys) : base(storageMode, System.String.Empty, privateKeys) {
        }
        public ActionInvoker(LicenseStorageMode storageMode, System.String storagePath, System.String privateKeys) : base(storageMode, storagePath, privateKeys) {
        }
        /// <summary>
        /// Each call creates a new object rather than reusing one.
        /// </summary>
        internal override BookmarkDesigner ResolveOutline() {
            return new SymbolDesigner(this);
        }
        internal override AssemblyStream BatchBuildProcess() {
            return new FormOptions(this);
        }
    }
}
