/*
 * Turns a flag-driven binary license layout into fields of the license object, exposes two
 * runtime-license settings, builds a runtime license string and posts queries to a license web
 * service. CleanSymbol reads a 32-bit flag word, then each optional field in a fixed order, giving
 * every absent field a default; a later flag byte controls four more fields. The two properties
 * call SortComponent before reading, and they change bits in namesHandle only while queryAvailable
 * is true. GetRunTimeLicenseCode reads those same bits and the optionsSet bytes. QueryWebService
 * lets OnInitWebRequest subscribers adjust each request, posts form data and unwraps an XML reply.
 */
namespace LogicNP.CryptoLicensing {
    using System;
    using System.IO;
    using System.Xml;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Collections.Generic;
    using LogicNP.CryptoLicensing.Generator.NetCore;

    public partial class CryptoLicense {

		/// <summary>
		/// Add and remove swap the handler chain in currentKeywords with a compare-exchange retry
		/// loop, so two threads subscribing at once cannot overwrite each other's change.
		/// </summary>
		public event InitWebRequestEventHandler OnInitWebRequest {
			add {
				InitWebRequestEventHandler l = this.currentKeywords;
				InitWebRequestEventHandler k;
				do {
					k = l;
					InitWebRequestEventHandler l2 = (InitWebRequestEventHandler) Delegate.Combine ((Delegate) k, (Delegate) value);
					// CompareExchange returns the value it found; if that differs from k, another
					// thread changed the field first, and the loop repeats with that newer chain.
					l = Interlocked.CompareExchange <InitWebRequestEventHandler>(ref this.currentKeywords, l2, k);
				} while (((object) k != (object) l));
			}
			remove {
				InitWebRequestEventHandler l = this.currentKeywords;
				InitWebRequestEventHandler k;
				do {
					k = l;
					InitWebRequestEventHandler l2 = (InitWebRequestEventHandler) Delegate.Remove ((Delegate) k, (Delegate) value);
					l = Interlocked.CompareExchange <InitWebRequestEventHandler>(ref this.currentKeywords, l2, k);
				} while (((object) k != (object) l));
			}
		}

		/// <summary>
		/// QueryWebService calls this after creating each request and before setting its method,
		/// content type and body, so subscribers can adjust the request, but any Method or
		/// ContentType they set is overwritten afterwards.
		/// </summary>
		public virtual void InitWebRequest (HttpWebRequest request) {
			// With no subscribers no event args are created and the request goes out unchanged.
			if ((this.currentKeywords != null)) {
				InitWebRequestEventArgs e = new InitWebRequestEventArgs(request);
				this.currentKeywords(this, e);
			}
		}

		/// <summary>
		/// Throws if no service URL is stored in lastQuery; otherwise it POSTs the ASCII form body,
		/// unwraps the XML reply's root text, and turns a reply starting with "##exception:" into a
		/// LicenseServiceException.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		public string QueryWebService (
				string methodName , 
				string[] paramNames , 
				string[] paramValues) 
		{
			if ((this.lastQuery == null) || (this.lastQuery.Length == 0)) {
				throw new InvalidOperationException("License server URL not specified. " + "Use CryptoLicense.LicenseServiceURL to specify the license server.");
			}
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(MenuSerializer.DeleteDevice(this.lastQuery, methodName));
			this.InitWebRequest(request);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			string variables = MenuSerializer.UpdateProcess(paramNames, paramValues);
			// Encoding.ASCII replaces any character outside ASCII with '?', so the body from
			// UpdateProcess must already be ASCII to arrive unchanged.
			byte[] buf = Encoding.ASCII.GetBytes(variables);
			// ContentLength must be set before the request stream is opened; an empty body sends
			// length 0 and opens no stream at all.
			request.ContentLength = (long) buf.Length;
			if ((buf.Length != 0)) {
				Stream s = request.GetRequestStream();
				s.Write(buf, 0, buf.Length);
				s.Close();
			}
			WebResponse response = null;
			string result = null;
			StreamReader reader = null;
			try {
				// HTTP error statuses throw WebException here; it propagates to the caller after
				// the finally block runs with reader and response still null.
				response = request.GetResponse();
				reader = new StreamReader(response.GetResponseStream());
				result = reader.ReadToEnd();
				// An empty reply skips XML parsing and is returned as an empty string.
				if ((result.Length > 0)) {
					try {
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(result);
						// Only the root element's text is kept, so a reply such as
						// <string>abc</string> yields "abc".
						result = xmlDoc.DocumentElement.InnerText;
					}
					catch {
						// Any parse failure is replaced by this generic exception, and the
						// parser's own error detail is lost.
						throw new Exception("Invalid response");
					}
				}
			}
			finally {
				// Reader and response are closed whether reading succeeded or threw.
				if ((reader != null)) {
					reader.Close();
				}
				if ((response != null)) {
					response.Close();
				}
			}
			// Checked after the streams are closed; a result "##exception:Key not found" raises
			// LicenseServiceException with the text "Key not found".
			if (result.StartsWith("##exception:")) {
				throw new LicenseServiceException(result.Substring("##exception:".Length));
			}
			return result;
		}

		/// <summary>
		/// The getter calls SortComponent first and ignores its result, then tests the optionsSet
		/// bit; CleanSymbol reads the optionsSet bytes only when this bit is set.
		/// </summary>
		public bool HasSeparateRuntimeLicense {
			get {
				bool obj = this.SortComponent();
				return ((this.namesHandle & ProjectStack.optionsSet) != (ProjectStack) 0);
			}
			set {
				// Writes are refused unless queryAvailable is true, with windowList as the
				// exception message.
				if (!this.queryAvailable) {
					throw new InvalidOperationException(windowList);
				}
				if (value) {
					this.namesHandle |= ProjectStack.optionsSet;
				}
				else {
					// The mask lists every named flag except optionsSet, so only that bit is
					// cleared.
					this.namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
				}
			}
		}

		/// <summary>
		/// Fields are read in a fixed order, each only when its flag bit is set, so the order must
		/// match the writer byte for byte; a skipped or reordered read shifts every later field.
		/// Input that is too short makes BitConverter or the copy calls throw.
		/// </summary>
		internal void CleanSymbol (byte[] p_Input) {
			int pos = (int) 0;
			// pos is the running read offset; the flag word takes the first 4 bytes in
			// BitConverter's native byte order.
			this.namesHandle = (ProjectStack) BitConverter.ToUInt32(p_Input , pos);
			pos = pos + 4;
			this.lastHandler = LicenseFeatures.DoesNotMatter;
			if ((this.namesHandle & ProjectStack.optionsHandle) != (ProjectStack) 0) {
				// Example: with the optionsHandle bit set, bytes 4 to 7 hold lastHandler and pos
				// moves to 8.
				this.lastHandler = (LicenseFeatures) ((int) BitConverter.ToUInt32(p_Input , pos));
				pos = pos + 4;
			}
			this.rootAddress = DateTime.MinValue;
			if ((this.namesHandle & ProjectStack.namesHandle) != (ProjectStack) 0) {
				long dateValue = (long) BitConverter.ToInt64(p_Input , pos);
				// The 64-bit value is a Windows file time (100-ns ticks since 1601 UTC), converted
				// to local time; when absent, rootAddress stays MinValue and rootOutput MaxValue.
				this.rootAddress = DateTime.FromFileTime(dateValue);
				pos = pos + 8;
			}
			this.rootOutput = DateTime.MaxValue;
			if ((this.namesHandle & ProjectStack.valuesMap) != (ProjectStack) 0) {
				long dateValue = (long) BitConverter.ToInt64(p_Input , pos);
				this.rootOutput = DateTime.FromFileTime(dateValue);
				pos = pos + 8;
			}
			this.reasonCollection = null;
			if ((this.namesHandle & ProjectStack.handlerSet) != (ProjectStack) 0) {
				// The length is a signed 16-bit value, so a stored length above 32767 becomes
				// negative and the array allocation throws.
				int count = (int) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
				this.reasonCollection = new byte [ count ];
				Buffer.BlockCopy(p_Input , pos , this.reasonCollection , (int) 
						0 , count);
				pos = pos + count;
			}
			// 32767 (short.MaxValue) is the value left in this and each following short field when
			// its flag is clear.
			this.fontCollection = 32767;
			if ((this.namesHandle & ProjectStack.queryAvailable) != (ProjectStack) 0) {
				this.fontCollection = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.parentUrl = 32767;
			if ((this.namesHandle & ProjectStack.windowList) != (ProjectStack) 0) {
				this.parentUrl = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.logAvailable = 32767;
			if ((this.namesHandle & ProjectStack.wrapperCache) != (ProjectStack) 0) {
				this.logAvailable = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.filterInitialized = 32767;
			if ((this.namesHandle & ProjectStack.containerToken) != (ProjectStack) 0) {
				this.filterInitialized = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.containerToken = 32767;
			if ((this.namesHandle & ProjectStack.keywordsInitialized) != (ProjectStack) 0) {
				// Unlike its neighbours, this field takes one byte, so it is limited to 0 to 255.
				this.containerToken = (short) ((int) p_Input[pos]);
				pos++;
			}
			this.lineList = 32767;
			if ((this.namesHandle & ProjectStack.fontCollection) != (ProjectStack) 0) {
				this.lineList = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.keywordsInitialized = 32767;
			if ((this.namesHandle & ProjectStack.parentUrl) != (ProjectStack) 0) {
				this.keywordsInitialized = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.wrapperCache = 32767;
			if ((this.namesHandle & ProjectStack.logAvailable) != (ProjectStack) 0) {
				this.wrapperCache = (short) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
			}
			this.reasonList = String.Empty;
			if ((this.namesHandle & ProjectStack.childVariable) != (ProjectStack) 0) {
				// A zero length consumes just the 2-byte prefix and leaves String.Empty; the
				// XmlFileTable.namesHandle block further down can replace this string.
				int len = (int) BitConverter.ToUInt16(p_Input , pos);
				pos = pos + 2;
				if (len > 0) {
					this.reasonList = Encoding.UTF8.GetString(p_Input , pos , len);
					pos += len;
				}
			}
			// These bytes are read only when optionsSet is set and childContainer is clear; their
			// count is numBits/8, for example 8 bytes when CopyToolbox returns 64.
			this.optionsSet = null;
			if (((this.namesHandle & ProjectStack.optionsSet) != (ProjectStack) 
					0) && 
					((this.namesHandle & ProjectStack.childContainer) == (ProjectStack) 
					0)) {
				var numBits = BuilderStream.CopyToolbox(this.dataHeader);
				this.optionsSet = new byte [ numBits / 8 ];
				Buffer.BlockCopy(p_Input , pos , this.optionsSet , (int) 0 , numBits / 
						8);
				pos += numBits / 8;
			}
			this.windowSet = null;
			if ((this.namesHandle & ProjectStack.lastHandler) != (ProjectStack) 0) {
				this.windowSet = new System.Reflection.AssemblyName();
				// The BinaryReader runs over the rest of the buffer starting at pos, so its
				// position is relative and is added back to pos when the block ends.
				MemoryStream ms = new MemoryStream(p_Input , pos , p_Input.Length - 
						pos , false);
				BinaryReader br = new BinaryReader(ms , Encoding.UTF8);
				// One byte of sub-flags decides which parts of the assembly identity follow.
				this.rootManager = (MemorySerializer) br.ReadByte();
				if ((this.rootManager & MemorySerializer.optionsHandle) != (
						MemorySerializer) 0) {
					// ReadString expects a 7-bit-encoded length prefix followed by UTF-8 bytes, a
					// different format from the 16-bit prefixes used elsewhere.
					this.windowSet.Name = br.ReadString();
				}
				// Version parts not present stay Int32.MaxValue; the Version constructor rejects
				// negative parts but accepts this default.
				int pMajor = Int32.MaxValue;
				int pMinor = Int32.MaxValue;
				int pBuild = Int32.MaxValue;
				int pRevision = Int32.MaxValue;
				if ((this.rootManager & MemorySerializer.userDataPosition) != (
						MemorySerializer) 0) {
					pMajor = br.ReadInt32();
				}
				if ((this.rootManager & MemorySerializer.lastQuery) != (MemorySerializer) 
						0) {
					pMinor = br.ReadInt32();
				}
				if ((this.rootManager & MemorySerializer.dataHeader) != (MemorySerializer) 
						0) {
					pBuild = br.ReadInt32();
				}
				if ((this.rootManager & MemorySerializer.optionsSet) != (MemorySerializer) 
						0) {
					pRevision = br.ReadInt32();
				}
				this.windowSet.Version = new Version(pMajor , pMinor , pBuild , 
						pRevision);
				if ((this.rootManager & MemorySerializer.valuesMap) != (MemorySerializer) 
						0) {
					// The public key token is always read as exactly 8 bytes.
					byte [] token = br.ReadBytes(8);
					if ((token != null)) {
						this.windowSet.SetPublicKeyToken(token);
					}
				}
				pos += (int) ms.Position;
			}
			this.namesInstance = null;
			if ((this.namesHandle & ProjectStack.captionAvailable) != (ProjectStack) 0) {
				int len = (int) BitConverter.ToUInt16(p_Input , pos);
				pos = pos + 2;
				if (len > 0) {
					this.namesInstance = Encoding.UTF8.GetString(p_Input , pos , len);
					pos += len;
				}
			}
			this.nameInitialized = null;
			if ((this.namesHandle & ProjectStack.reasonList) != (ProjectStack) 0) {
				// A one-byte count limits this block to 255 bytes; when the flag word gave no
				// direct lastHandler value, lastHandler is derived from these bytes instead.
				byte count = (byte) p_Input[pos];
				pos++;
				this.nameInitialized = new byte [ count ];
				Array.Copy(p_Input , pos , this.nameInitialized , (int) 0 , count);
				pos = pos + count;
				if ((this.namesHandle & ProjectStack.optionsHandle) == (ProjectStack) 
						0) {
					this.lastHandler = MenuSerializer.GenerateXmlFile(this.nameInitialized);
				}
			}
			else {
				// Without the block, the bytes are rebuilt from a nonzero lastHandler, so value 5
				// becomes {5,0,0,0} on a little-endian machine and both fields stay consistent.
				if (this.lastHandler != (LicenseFeatures) 0) {
					this.nameInitialized = BitConverter.GetBytes((uint) 
							((int) this.lastHandler));
				}
			}
			this.captionAvailable = new TimeSpan(0);
			if ((this.namesHandle & ProjectStack.keywordsSet) != (ProjectStack) 0) {
				// The stored value is raw TimeSpan ticks; when absent the span is zero.
				this.captionAvailable = new TimeSpan(BitConverter.ToInt64(p_Input , 
						pos));
				pos = pos + 8;
			}
			this.firstVariable = null;
			// This string is what ExplicitRunTimeLicenseCode returns, and the same flag stops the
			// optionsSet bytes from being read above.
			if ((this.namesHandle & ProjectStack.childContainer) != (ProjectStack) 0) {
				int len = (int) BitConverter.ToUInt16(p_Input , pos);
				pos = pos + 2;
				if (len > 0) {
					this.firstVariable = Encoding.UTF8.GetString(p_Input , pos , len);
					pos += len;
				}
			}
			this.timerInstance = (int) 0;
			if ((this.namesHandle & ProjectStack.captionID) != (ProjectStack) 0) {
				this.timerInstance = BitConverter.ToInt32(p_Input , pos);
				pos = pos + 4;
			}
			this.valuesMap = TemplateLoader.namesSet;
			if ((this.namesHandle & ProjectStack.lockCollection) != (ProjectStack) 0) {
				// Stored as a single byte; TemplateLoader.namesSet is the default when the flag is
				// clear.
				this.valuesMap = (TemplateLoader) ((int) p_Input[pos]);
				pos++;
			}
			this.handlerSet = XmlFileTable.namesSet;
			if ((this.namesHandle & ProjectStack.windowHeader) != (ProjectStack) 
					0) {
				// handlerSet is a second flag byte that controls the next four fields, separate
				// from the 32-bit namesHandle word.
				this.handlerSet = (XmlFileTable) ((int) p_Input[pos]);
				pos++;
			}
			this.outputHandle = DateTime.MaxValue;
			if ((this.handlerSet & XmlFileTable.userDataPosition) != (XmlFileTable) 
					0) {
				long dateValue = (long) BitConverter.ToInt64(p_Input , pos);
				this.outputHandle = DateTime.FromFileTime(dateValue);
				pos = pos + 8;
			}
			this.addressDisposed = null;
			if ((this.handlerSet & XmlFileTable.lastQuery) != (XmlFileTable) 0) {
				// This length is signed 16-bit and has no zero check, so a zero length gives an
				// empty array rather than null.
				int len = (int) BitConverter.ToInt16(p_Input , pos);
				pos = pos + 2;
				this.addressDisposed = new byte [ len ];
				Buffer.BlockCopy(p_Input , pos , this.addressDisposed , (int) 0 , 
						len);
				pos = pos + len;
			}
			this.lastVersion = null;
			if ((this.handlerSet & XmlFileTable.dataHeader) != (XmlFileTable) 
					0) {
				int len = (int) BitConverter.ToUInt16(p_Input , pos);
				pos = pos + 2;
				if (len > 0) {
					this.lastVersion = Encoding.UTF8.GetString(p_Input , pos , 
							len);
					pos += len;
				}
			}
			if ((this.handlerSet & XmlFileTable.namesHandle) != (XmlFileTable) 
					0) {
				// A 32-bit length prefix; because this is read last, it replaces any reasonList
				// read earlier under childVariable.
				int len = (int) BitConverter.ToUInt32(p_Input , pos);
				pos = pos + 4;
				if (len > 0) {
					this.reasonList = Encoding.UTF8.GetString(p_Input , pos , len);
					pos += len;
				}
			}
			// The whole input is kept, including any bytes beyond the last field read.
			this.cancelInstance = p_Input;
		}

		public string ExplicitRunTimeLicenseCode {
			get {
				// Like the other getter, this calls SortComponent first and discards its result.
				bool obj = this.SortComponent();
				return this.firstVariable;
			}
			set {
				if (!this.queryAvailable) {
					throw new InvalidOperationException(windowList);
				}
				this.firstVariable = value;
				// A non-empty value sets the childContainer flag; an empty string or null clears
				// it but is still stored, so the getter then returns "" or null.
				if ((this.firstVariable != null)) {
					if ((this.firstVariable.Length > 0)) {
						this.namesHandle |= ProjectStack.childContainer;
					}
					else {
						this.namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
					}
				}
				else {
					this.namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
				}
			}
		}
		
		// Generate the license string for the runtime license
		public string GetRunTimeLicenseCode () {
			// An explicit code short-circuits everything; otherwise a string is built only when
			// optionsSet bytes exist, and every other case or failure yields String.Empty.
			bool obj = this.SortComponent();
			try {
				if ((this.namesHandle & ProjectStack.childContainer) != (ProjectStack) 0) {
					// explicit runtime license code
					return this.firstVariable;
				}
				ProjectStack savedState = this.namesHandle;
				try {
					// The mask keeps every listed flag except userDataPosition and optionsSet, so
					// both bits are cleared before lastQuery is set.
					if ((this.optionsSet != null)) {
						// remove some fields
						this.namesHandle &= (ProjectStack.optionsHandle | ProjectStack.lastQuery | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
						this.namesHandle |= ProjectStack.lastQuery;
						// PublishWindow runs while the adjusted flags are in place, and its first
						// four bytes are then replaced with those flags.
						byte [] output = this.PublishWindow();
						// set the new flags value
						BitConverter.GetBytes((int) (uint) this.namesHandle).CopyTo(
								output, (int) 0);
						// A 64-bit width selects BuildStore starting at offset 4; any other width
						// uses AddStore.
						var numBits = BuilderStream.CopyToolbox(this.dataHeader);
						return numBits == 64 ? BuilderStream.BuildStore(output, this.optionsSet, 
								(int) 4 , false) : BuilderStream.AddStore(output, 
								this.optionsSet);
					}
				}
				finally {
					// Restoring in finally leaves namesHandle unchanged after the call, even when
					// PublishWindow or encoding throws.
					this.namesHandle = savedState;
				}
			}
			catch {
			}
			// Reached when optionsSet is null or when any step threw, since the empty catch
			// discards every exception.
			return String.Empty;
		}
    }
}
