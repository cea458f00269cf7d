/*
 * Exposes license settings as properties on the partial CryptoLicense class and checks whether the
 * license fits the current machine. Most getters call SortComponent and then read a backing field.
 * Most setters first require queryAvailable and otherwise throw InvalidOperationException carrying
 * windowList. Several setters keep a bit in namesHandle in step with their field, so the Has...
 * properties can test that bit instead of the field. Machine checking runs from IsMachineCodeValid
 * through RegisterProject, comparing Base64 codes stored in the license with GetLocalMachineCode.
 * Subscribers to the two events can replace either side of that comparison.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace LogicNP.CryptoLicensing {
    public partial class CryptoLicense {
        public bool EnableAntiDebuggerProtection {
            get {
                SortComponent();
                // The answer comes from the rootOutput bit of namesHandle, which the setter below
                // maintains. It is not derived from any field value.
                return (namesHandle & Generator.NetCore.ProjectStack.rootOutput) != 0;
            }
            set {
                // The same guard opens most setters in this file, so no value changes unless
                // queryAvailable is true.
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                if (value) {
                    namesHandle |= Generator.NetCore.ProjectStack.rootOutput;
                }
                else {
                    // The mask ORs the listed ProjectStack flags, which leave out rootOutput, so
                    // the AND clears that bit and keeps the bits the listed flags cover. Any bit
                    // no listed flag covers is cleared as well. The masks in the other setters
                    // follow the same pattern, each leaving out the flag its own true branch sets.
                    namesHandle &= Generator.NetCore.ProjectStack.optionsHandle | Generator.NetCore.ProjectStack.userDataPosition |
                           Generator.NetCore.ProjectStack.lastQuery | Generator.NetCore.ProjectStack.optionsSet |
                           Generator.NetCore.ProjectStack.namesHandle | Generator.NetCore.ProjectStack.valuesMap |
                           Generator.NetCore.ProjectStack.handlerSet | Generator.NetCore.ProjectStack.childVariable |
                           Generator.NetCore.ProjectStack.queryAvailable | Generator.NetCore.ProjectStack.windowList |
                           Generator.NetCore.ProjectStack.wrapperCache | Generator.NetCore.ProjectStack.containerToken |
                           Generator.NetCore.ProjectStack.lineList | Generator.NetCore.ProjectStack.keywordsInitialized |
                           Generator.NetCore.ProjectStack.fontCollection | Generator.NetCore.ProjectStack.parentUrl |
                           Generator.NetCore.ProjectStack.logAvailable | Generator.NetCore.ProjectStack.filterInitialized |
                           Generator.NetCore.ProjectStack.nameInitialized | Generator.NetCore.ProjectStack.lastHandler |
                           Generator.NetCore.ProjectStack.rootAddress | Generator.NetCore.ProjectStack.captionAvailable |
                           Generator.NetCore.ProjectStack.reasonList | Generator.NetCore.ProjectStack.reasonCollection |
                           Generator.NetCore.ProjectStack.wrapperSet | Generator.NetCore.ProjectStack.keywordsSet |
                           Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                           Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                           Generator.NetCore.ProjectStack.windowHeader;
                }
            }
        }

        /// <summary>
        /// Returns false and fills error when a required input is missing; otherwise the result is
        /// whatever AttachStream returns. ExtractQueue acts here as the null-or-empty test, as the
        /// messages show.
        /// </summary>
        internal bool UpdateAssembly(ref string error) {
            if (Generator.NetCore.MenuSerializer.ExtractQueue(userDataPosition)) {
                error = "The LicenseCode property is null or empty. Before validating a license, set the LicenseCode property or use the Load method to load a license code.";
                return false;
            }

            // The ValidationKey message covers two fields, so either versionEnabled or dataHeader
            // being empty fails the check. Only dataHeader is passed on to AttachStream.
            if (Generator.NetCore.MenuSerializer.ExtractQueue(versionEnabled) ||
                Generator.NetCore.MenuSerializer.ExtractQueue(dataHeader)) {
                error = "The ValidationKey property is null or empty. Before validating a license, set the ValidationKey property.";
                return false;
            }

            return Generator.NetCore.BuilderStream.AttachStream(this, dataHeader);
        }

        public void Dispose() {
            // Runs the managed teardown and then tells the GC that no finalizer call is needed for
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            try {
                // Teardown only runs for disposing calls and only when managerDisposed differs
                // from LicenseStatus.NotValidated. The steps run in this order, and a throw in one
                // step skips every step after it.
                if (disposing && managerDisposed != LicenseStatus.NotValidated) {
                    disposed = true;
                    ReleaseInstanceSlot(true);
                    StopRunTimeTimer();
                    StopEcTimer();
                    DeactivateWithService();
                    ReduceEditor(true);
                    DeployStub();
                }
            }
            catch (Exception e) {
                // Errors during teardown are not rethrown. The exception is recorded in
                // lockCollection under the Deactivated status, so a later value for that key
                // replaces it.
                lockCollection[LicenseStatus.Deactivated] = e;
            }
        }

        internal byte[] get_UnregisterReference() {
            SortComponent();
            // Returns the stored array itself, so callers share it with this instance.
            return nameInitialized;
        }
        
        internal void set_UnregisterReference(byte[] value) {
            if (!queryAvailable) {
                throw new InvalidOperationException(windowList);
            }

            // A null value passes this check. 255 bytes is accepted and 256 throws; the message
            // counts 8 features per byte, 255 × 8 = 2040.
            if (value!=null && value.Length>255) {
                throw new Exception("A maximum of 2040 features (255 bytes) are supported");
            }

            // The stored array is whatever RemoveResource returns for the input. The flag below
            // follows that result, not the raw value.
            nameInitialized = Generator.NetCore.MenuSerializer.RemoveResource(value);
            if (!Generator.NetCore.MenuSerializer.ExtractQueue(nameInitialized)) {
                // The reasonList bit in namesHandle marks a non-empty feature array. The else
                // branch clears it with a mask that leaves reasonList out.
                namesHandle |= Generator.NetCore.ProjectStack.reasonList;
            }
            else {
                namesHandle &= Generator.NetCore.ProjectStack.optionsHandle | Generator.NetCore.ProjectStack.userDataPosition |
                       Generator.NetCore.ProjectStack.lastQuery | Generator.NetCore.ProjectStack.optionsSet |
                       Generator.NetCore.ProjectStack.namesHandle | Generator.NetCore.ProjectStack.valuesMap |
                       Generator.NetCore.ProjectStack.handlerSet | Generator.NetCore.ProjectStack.childVariable |
                       Generator.NetCore.ProjectStack.queryAvailable | Generator.NetCore.ProjectStack.windowList |
                       Generator.NetCore.ProjectStack.wrapperCache | Generator.NetCore.ProjectStack.containerToken |
                       Generator.NetCore.ProjectStack.lineList | Generator.NetCore.ProjectStack.keywordsInitialized |
                       Generator.NetCore.ProjectStack.fontCollection | Generator.NetCore.ProjectStack.parentUrl |
                       Generator.NetCore.ProjectStack.logAvailable | Generator.NetCore.ProjectStack.filterInitialized |
                       Generator.NetCore.ProjectStack.nameInitialized | Generator.NetCore.ProjectStack.lastHandler |
                       Generator.NetCore.ProjectStack.rootAddress | Generator.NetCore.ProjectStack.rootOutput |
                       Generator.NetCore.ProjectStack.captionAvailable | Generator.NetCore.ProjectStack.reasonCollection |
                       Generator.NetCore.ProjectStack.wrapperSet | Generator.NetCore.ProjectStack.keywordsSet |
                       Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                       Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                       Generator.NetCore.ProjectStack.windowHeader;
            }
        }

        public bool HasFeaturesEx {
            get {
                SortComponent();
                // Tests the array directly rather than a namesHandle bit, so null and zero length
                // both give false.
                return ((nameInitialized != null) && (nameInitialized.Length != 0));
            }
        }
        
        public LicenseFeatures Features {
            get {
                SortComponent();
                return lastHandler;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                this.lastHandler = value;
                // The optionsHandle bit tracks whether any feature is set. LicenseFeatures.None
                // clears it with a mask that starts after optionsHandle.
                if (lastHandler!=LicenseFeatures.None) {
                    namesHandle |= Generator.NetCore.ProjectStack.optionsHandle;
                }
                else {
                    namesHandle &= Generator.NetCore.ProjectStack.userDataPosition | Generator.NetCore.ProjectStack.lastQuery |
                           Generator.NetCore.ProjectStack.optionsSet | Generator.NetCore.ProjectStack.namesHandle |
                           Generator.NetCore.ProjectStack.valuesMap | Generator.NetCore.ProjectStack.handlerSet |
                           Generator.NetCore.ProjectStack.childVariable | Generator.NetCore.ProjectStack.queryAvailable |
                           Generator.NetCore.ProjectStack.windowList | Generator.NetCore.ProjectStack.wrapperCache |
                           Generator.NetCore.ProjectStack.containerToken | Generator.NetCore.ProjectStack.lineList |
                           Generator.NetCore.ProjectStack.keywordsInitialized | Generator.NetCore.ProjectStack.fontCollection |
                           Generator.NetCore.ProjectStack.parentUrl | Generator.NetCore.ProjectStack.logAvailable |
                           Generator.NetCore.ProjectStack.filterInitialized | Generator.NetCore.ProjectStack.nameInitialized |
                           Generator.NetCore.ProjectStack.lastHandler | Generator.NetCore.ProjectStack.rootAddress |
                           Generator.NetCore.ProjectStack.rootOutput | Generator.NetCore.ProjectStack.captionAvailable |
                           Generator.NetCore.ProjectStack.reasonList | Generator.NetCore.ProjectStack.reasonCollection |
                           Generator.NetCore.ProjectStack.wrapperSet | Generator.NetCore.ProjectStack.keywordsSet |
                           Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                           Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                           Generator.NetCore.ProjectStack.windowHeader;
                }
            }
        }

        public bool HasFeatures {
            get {
                SortComponent();
                // Reads the enum field itself, not the optionsHandle bit the Features setter
                // maintains.
                return (lastHandler!=LicenseFeatures.None);
            }
        }

        public DateTime DateGenerated {
            get {
                SortComponent();
                return rootAddress;
            }
        }

        public long ID {
            get {
                SortComponent();
                // MinValue maps to 0 instead of calling ToFileTime, which throws for dates before
                // the file-time epoch. Any other date returns its file-time tick count.
                return (rootAddress!=DateTime.MinValue) ? rootAddress.ToFileTime() : 0;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                // DateTime.FromFileTime converts to local time and throws
                // ArgumentOutOfRangeException for negative input. The ID therefore round-trips
                // through rootAddress, which DateGenerated also exposes.
                rootAddress = DateTime.FromFileTime(value);
            }
        }

        public DateTime DateExpires {
            get {
                SortComponent();
                return rootOutput;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                rootOutput=value;
                // Any date below DateTime.MaxValue counts as an expiry and sets the valuesMap bit
                // that HasDateExpires reads. Assigning MaxValue clears that bit, which means no
                // expiry.
                if (rootOutput<DateTime.MaxValue) {
                    namesHandle |= Generator.NetCore.ProjectStack.valuesMap;
                }
                else {
                    namesHandle &= Generator.NetCore.ProjectStack.optionsHandle | Generator.NetCore.ProjectStack.userDataPosition |
                           Generator.NetCore.ProjectStack.lastQuery | Generator.NetCore.ProjectStack.optionsSet |
                           Generator.NetCore.ProjectStack.namesHandle | Generator.NetCore.ProjectStack.handlerSet |
                           Generator.NetCore.ProjectStack.childVariable | Generator.NetCore.ProjectStack.queryAvailable |
                           Generator.NetCore.ProjectStack.windowList | Generator.NetCore.ProjectStack.wrapperCache |
                           Generator.NetCore.ProjectStack.containerToken | Generator.NetCore.ProjectStack.lineList |
                           Generator.NetCore.ProjectStack.keywordsInitialized | Generator.NetCore.ProjectStack.fontCollection |
                           Generator.NetCore.ProjectStack.parentUrl | Generator.NetCore.ProjectStack.logAvailable |
                           Generator.NetCore.ProjectStack.filterInitialized | Generator.NetCore.ProjectStack.nameInitialized |
                           Generator.NetCore.ProjectStack.lastHandler | Generator.NetCore.ProjectStack.rootAddress |
                           Generator.NetCore.ProjectStack.rootOutput | Generator.NetCore.ProjectStack.captionAvailable |
                           Generator.NetCore.ProjectStack.reasonList | Generator.NetCore.ProjectStack.reasonCollection |
                           Generator.NetCore.ProjectStack.wrapperSet | Generator.NetCore.ProjectStack.keywordsSet |
                           Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                           Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                           Generator.NetCore.ProjectStack.windowHeader;
                }
            }
        }

        public TimeSpan FloatingLeasePeriod {
            get {
                SortComponent();
                return captionAvailable;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }
                this.captionAvailable = value;
                // Only exactly zero ticks clears the keywordsSet bit. Any other span, negative
                // ones included, takes the else branch and sets it.
                if (captionAvailable.Ticks==0) {
                    namesHandle &= Generator.NetCore.ProjectStack.optionsHandle | Generator.NetCore.ProjectStack.userDataPosition |
                           Generator.NetCore.ProjectStack.lastQuery | Generator.NetCore.ProjectStack.optionsSet |
                           Generator.NetCore.ProjectStack.namesHandle | Generator.NetCore.ProjectStack.valuesMap |
                           Generator.NetCore.ProjectStack.handlerSet | Generator.NetCore.ProjectStack.childVariable |
                           Generator.NetCore.ProjectStack.queryAvailable | Generator.NetCore.ProjectStack.windowList |
                           Generator.NetCore.ProjectStack.wrapperCache | Generator.NetCore.ProjectStack.containerToken |
                           Generator.NetCore.ProjectStack.lineList | Generator.NetCore.ProjectStack.keywordsInitialized |
                           Generator.NetCore.ProjectStack.fontCollection | Generator.NetCore.ProjectStack.parentUrl |
                           Generator.NetCore.ProjectStack.logAvailable | Generator.NetCore.ProjectStack.filterInitialized |
                           Generator.NetCore.ProjectStack.nameInitialized | Generator.NetCore.ProjectStack.lastHandler |
                           Generator.NetCore.ProjectStack.rootAddress | Generator.NetCore.ProjectStack.rootOutput |
                           Generator.NetCore.ProjectStack.captionAvailable | Generator.NetCore.ProjectStack.reasonList |
                           Generator.NetCore.ProjectStack.reasonCollection | Generator.NetCore.ProjectStack.wrapperSet |
                           Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                           Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                           Generator.NetCore.ProjectStack.windowHeader;
                }
                else {
                    // This is the keywordsSet bit of namesHandle. It is a different member from
                    // the boolean keywordsSet field behind UseHashedMachineCode.
                    namesHandle |= Generator.NetCore.ProjectStack.keywordsSet;
                }
            }
        }

        public bool HasFloatingLeasePeriod {
            get {
                SortComponent();
                // Reports the namesHandle bit set by the FloatingLeasePeriod setter, so it stays
                // true for any non-zero span.
                return ((namesHandle & Generator.NetCore.ProjectStack.keywordsSet) != 0);
            }
        }

        public DateTime DateLastUsed {
            get {
                SortComponent();
                // The date comes from EvaluationData only while the pathLength bit is set. No
                // setter in this file sets that bit, and the masks here leave it out, so those
                // setters clear it.
                if((namesHandle & Generator.NetCore.ProjectStack.pathLength)!=0) {
                    return (EvaluationData.ToggleAction);
                }

                // DateTime.MinValue stands for no recorded last use.
                return DateTime.MinValue;
            }
        }

        public bool HasDateExpires {
            get {
                SortComponent();
                // Mirrors the valuesMap bit written by the DateExpires setter; it does not compare
                // dates.
                return ((namesHandle & Generator.NetCore.ProjectStack.valuesMap) != 0);
            }
        }

        public string UserData {
            get {
                SortComponent();
                return reasonList;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                // Unlike the other setters, this one keeps no namesHandle bit. HasUserData instead
                // tests the string itself each time.
                reasonList = value;
            }
        }

        public bool HasUserData {
            get {
                SortComponent();
                return !Generator.NetCore.MenuSerializer.ExtractQueue(reasonList);
            }
        }

        public byte[] MachineCode {
            get {
                SortComponent();
                return reasonCollection;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                // Null and zero-length arrays are treated the same: the field becomes null and the
                // handlerSet bit is cleared.
                if (value==null || value.Length == 0) {
                    reasonCollection = null;
                    namesHandle &= Generator.NetCore.ProjectStack.optionsHandle | Generator.NetCore.ProjectStack.userDataPosition |
                           Generator.NetCore.ProjectStack.lastQuery | Generator.NetCore.ProjectStack.optionsSet |
                           Generator.NetCore.ProjectStack.namesHandle | Generator.NetCore.ProjectStack.valuesMap |
                           Generator.NetCore.ProjectStack.childVariable | Generator.NetCore.ProjectStack.queryAvailable |
                           Generator.NetCore.ProjectStack.windowList | Generator.NetCore.ProjectStack.wrapperCache |
                           Generator.NetCore.ProjectStack.containerToken | Generator.NetCore.ProjectStack.lineList |
                           Generator.NetCore.ProjectStack.keywordsInitialized | Generator.NetCore.ProjectStack.fontCollection |
                           Generator.NetCore.ProjectStack.parentUrl | Generator.NetCore.ProjectStack.logAvailable |
                           Generator.NetCore.ProjectStack.filterInitialized | Generator.NetCore.ProjectStack.nameInitialized |
                           Generator.NetCore.ProjectStack.lastHandler | Generator.NetCore.ProjectStack.rootAddress |
                           Generator.NetCore.ProjectStack.rootOutput | Generator.NetCore.ProjectStack.captionAvailable |
                           Generator.NetCore.ProjectStack.reasonList | Generator.NetCore.ProjectStack.reasonCollection |
                           Generator.NetCore.ProjectStack.wrapperSet | Generator.NetCore.ProjectStack.keywordsSet |
                           Generator.NetCore.ProjectStack.childContainer | Generator.NetCore.ProjectStack.lineCount |
                           Generator.NetCore.ProjectStack.captionID | Generator.NetCore.ProjectStack.lockCollection |
                           Generator.NetCore.ProjectStack.windowHeader;
                } else {
                    // Stores the caller's array reference as given, so later changes to that array
                    // show through MachineCode.
                    reasonCollection = value;
                    namesHandle |= Generator.NetCore.ProjectStack.handlerSet;
                }
            }
        }

        public string MachineCodeAsString {
            get {
                SortComponent();
                // Gated on the handlerSet bit; when the bit is clear the result is string.Empty,
                // not null.
                return (HasMachineCode) ? Convert.ToBase64String(reasonCollection) : string.Empty;
            }
            set {
                if (!queryAvailable) {
                    throw new InvalidOperationException(windowList);
                }

                // A null or empty string leaves the current machine code untouched, so clearing
                // has to go through MachineCode with null or an empty array.
                if (value==null || value.Length == 0) {
                    return;
                }

                // Convert.FromBase64String throws FormatException for malformed input, leaving the
                // stored code unchanged. For example, "AQID" decodes to bytes 1, 2, 3 before going
                // through the MachineCode setter.
                byte[] db = Convert.FromBase64String(value);
                MachineCode = db;
            }
        }

        public bool HasMachineCode {
            get {
                SortComponent();
                // Reads the handlerSet bit kept by the MachineCode setter, not the array.
                return ((namesHandle & Generator.NetCore.ProjectStack.handlerSet) != 0);
            }
        }

        public event IsMachineCodeValidEventHandler OnIsMachineCodeValid {
            // Lock-free subscribe: it builds a combined delegate from a snapshot and publishes it
            // only if wrapperSet still holds that snapshot. Otherwise it retries with the value
            // CompareExchange returned, so concurrent adds are not lost.
            add {
                IsMachineCodeValidEventHandler current = wrapperSet;
                IsMachineCodeValidEventHandler prev;
                IsMachineCodeValidEventHandler comp;

                do {
                    prev = current;
                    comp = (IsMachineCodeValidEventHandler)Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref wrapperSet, comp, prev);
                } while (!ReferenceEquals(current, prev));
            }
            // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
            // not subscribed leaves the list as it was.
            remove {
                IsMachineCodeValidEventHandler current = wrapperSet;
                IsMachineCodeValidEventHandler prev;
                IsMachineCodeValidEventHandler comp;
                
                do {
                    prev = current;
                    comp = (IsMachineCodeValidEventHandler)Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref wrapperSet, comp, prev);
                } while (!ReferenceEquals(current, prev));
            }
        }

        /// <summary>
        /// Returns true unless RegisterProject or one of the conversions throws. Any exception is
        /// recorded in lockCollection under MachineCodeInvalid and reported as false.
        /// </summary>
        public virtual bool IsMachineCodeValid() {
            try {
                string localMachineCode = GetLocalMachineCodeAsString();
                // A non-empty ValidMachineCodes user-data field takes priority over the license's
                // own MachineCode. The field is read with "#" as the second argument.
                string validMachineCodes = GetUserDataFieldValue("ValidMachineCodes", "#");

                if (!Generator.NetCore.MenuSerializer.ExtractQueue(validMachineCodes)) {
                    RegisterProject(validMachineCodes, localMachineCode);
                }
                else {
                    // With no ValidMachineCodes list, the single stored code is checked. If that
                    // is empty too, RegisterProject returns at once and the license passes.
                    RegisterProject(MachineCodeAsString, localMachineCode);
                }
            }
            catch (Exception ex) {
                lockCollection[LicenseStatus.MachineCodeInvalid] = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts by returning and rejects by throwing. data is a ';'-separated list of Base64
        /// machine codes. For example, data "AAA=;BBB=" with local "BBB=" and no subscribers fails
        /// on the first entry and returns on the second.
        /// </summary>
        internal void RegisterProject(string data, string localMachineCode) {
            if(Generator.NetCore.MenuSerializer.ExtractQueue(data)) {
                return;
            }

            // The local code is decoded once before the loop, even when no subscriber will use the
            // bytes.
            byte[] localCode = Convert.FromBase64String(localMachineCode);
            
            foreach(string code in data.Split(';')) {
                if(wrapperSet != null) {
                    // Each entry is decoded only when a subscriber exists, so a malformed entry
                    // throws here but is only compared as text otherwise.
                    byte[] machineCode = Convert.FromBase64String(code);

                    IsMachineCodeValidEventArgs argument = new IsMachineCodeValidEventArgs(localCode, machineCode);
                    wrapperSet(this, argument);
                        
                    // lastQuery on the arguments means a subscriber made the decision. namesSet
                    // then either accepts at once or skips to the next entry without the text
                    // comparison below.
                    if(argument.lastQuery) {
                        if(!argument.namesSet) {
                            continue;
                        }

                        return;
                    }
                }
                
                // Without a deciding subscriber, an entry matches only if its Base64 text equals
                // the local string exactly.
                if(code == localMachineCode) {
                    return;
                }
            }

            // Reached when the list has no match; IsMachineCodeValid turns this into false.
            throw new Exception("The license is not valid for this machine");
        }

        #region local

        /// <summary>
        /// Reads and writes a plain field with no SortComponent call and no queryAvailable guard.
        /// GetLocalMachineCode checks it when deciding whether to transform the bytes.
        /// </summary>
        public bool UseHashedMachineCode {
            get {
                return keywordsSet;
            }
            set {
                keywordsSet = value;
            }
        }

        /// <summary>
        /// When true, GetLocalMachineCode appends lineCount's decimal text to the machine name
        /// before encoding.
        /// </summary>
        public bool IncludeProcessIDInMachineCode {
            get {
                return childContainer;
            }
            set {
                childContainer = value;
            }
        }

        #endregion

        public event GetLocalMachineCodeEventHandler OnGetLocalMachineCode {
            // Same compare-and-swap subscription loop as OnIsMachineCodeValid, applied to
            // captionID.
            add {
                GetLocalMachineCodeEventHandler current = captionID;
                GetLocalMachineCodeEventHandler prev;
                GetLocalMachineCodeEventHandler comp;

                do {
                    prev = current;
                    comp = (GetLocalMachineCodeEventHandler)Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref captionID, comp, prev);
                } while (!ReferenceEquals(current, prev));
            }
            remove {
                GetLocalMachineCodeEventHandler current = captionID;
                GetLocalMachineCodeEventHandler prev;
                GetLocalMachineCodeEventHandler comp;

                do {
                    prev = current;
                    comp = (GetLocalMachineCodeEventHandler)Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref captionID, comp, prev);
                } while (!ReferenceEquals(current, prev));
            }
        }

        public virtual byte[] GetLocalMachineCode() {
            // A subscriber can supply the machine code: when optionsHandle is set on the
            // arguments, namesSet is returned as is and the built-in code is skipped.
            if(captionID != null) {
                var argument = new GetLocalMachineCodeEventArgs();
                captionID(this, argument);
                
                if(argument.optionsHandle) {
                    return argument.namesSet;
                }
            }
        
            var machineCode = string.Empty;
            
            try {
                // Environment.MachineName throws InvalidOperationException when the name cannot be
                // read. The empty catch leaves machineCode empty in that case, and it still gets
                // encoded.
                machineCode = Environment.MachineName;
            }
            catch {
                
            }
            
            // For example, a machine named "BUILD01" with childContainer true and lineCount 4120
            // encodes the UTF-8 bytes of "BUILD014120".
            var encoded = Encoding.UTF8.GetBytes(machineCode + (childContainer ? lineCount.ToString() : ""));
            if(keywordsSet) {
                // When UseHashedMachineCode is on, the raw bytes are replaced by DisconnectGroup's
                // result for them with the constant 32771u.
                encoded = Generator.NetCore.BuilderStream.DisconnectGroup(encoded, 32771u);
            }

            return encoded;
        }
        
        [method: MethodImpl(MethodImplOptions.PreserveSig)]
        public string GetLocalMachineCodeAsString() {
            string machineCodeString = string.Empty;

            byte[] machineCode = GetLocalMachineCode();
            // A null or empty code yields string.Empty. RegisterProject decodes that to an empty
            // array and compares it as text.
            if(Generator.NetCore.MenuSerializer.ExtractQueue(machineCode)) {
                return machineCodeString;
            }
                
            // Base64 text is the form RegisterProject compares against the license's ';'-separated
            // entries.
            machineCodeString = Convert.ToBase64String(machineCode);
            return machineCodeString;
        }

        /// <summary>
        /// The base implementation always returns true; derived classes in this assembly can
        /// override it.
        /// </summary>
        internal virtual bool OrderNetwork() {
            return true;
        }

        /// <summary>
        /// Like OrderNetwork, the base version always returns true and exists for overriding.
        /// </summary>
        internal virtual bool SelectConnection() {  
            return true;
        }
    }
}
