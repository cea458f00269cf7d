/*
 * Generates license codes and serial codes from a project made of RSA keys, profiles, feature
 * names and plugins, and saves and loads that project as XML, either plain or wrapped in an
 * encrypted stream. A project comes from one of three constructors: an empty object, a fresh key
 * with a fixed set of built-in plugins and default profiles, or a project file. LoadProjectFromXml
 * rebuilds keys, plugins, profiles and license management settings in that order, then applies the
 * first profile. Generate checks the process-wide session license (activeSession) for edition
 * limits, then fills licenseCodes, serialCodes, ids and their processed forms for each requested
 * code, letting every plugin rewrite the codes and run hooks before and after. The placeholder
 * delegates set up in RegisterPlaceholders read those same arrays through currentCodeIndex, so
 * they give per-code values only while that index points into a filled batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel; 
using System.Globalization; 
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices; 
using System.Text;
using System.Threading;
using System.Xml;
using System.Diagnostics;  

using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// Exposed to COM with an auto-dual class interface. Members used here but not declared here,
	/// such as dataHeader, nameInitialized, rootAddress, rootOutput, reasonList and optionsHandle,
	/// come from CryptoLicense, so generation reads and writes the same settings fields that a
	/// license object carries.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("502CCBD9-11E3-4073-9009-FEC981D8F925")]
	[ComVisible(true)]
	public class CryptoLicenseGenerator : CryptoLicense
	{
		internal const int cancelID = 3 ;
		internal const int urlInitialized = 3 ;
		/// <summary>
		/// Most codes one Generate call may produce when the session license lacks
		/// ServerSite.optionsHandle, the feature ReduceMenuItem reports as Professional; compared
		/// with captionHeader.
		/// </summary>
		internal const int activeTimer = 20 ;
		/// <summary>
		/// Most codes one Generate call may produce when the session license lacks
		/// ServerSite.userDataPosition, the feature ReduceMenuItem reports as Enterprise.
		/// </summary>
		internal const int uriAvailable = 200 ;
		internal const int rootUri = 30000 ;
        /// <summary>
        /// Largest feature-flag value, read as an unsigned number, that AllocateAssembly allows
        /// without the Professional-level feature.
        /// </summary>
        internal const UInt32 filterAvailable = 15 ;
        /// <summary>
        /// Largest feature-flag value, read as an unsigned number, that AllocateAssembly allows
        /// without the Enterprise-level feature.
        /// </summary>
        internal const UInt32 childVersion = 1023 ;
        /// <summary>
        /// Highest bit number SetFeature accepts. Bits are numbered from 1, so 2040 bits fill
        /// exactly 255 bytes, the size of the buffer SetFeaturesEx(BitArray) allocates.
        /// </summary>
        internal const int MaxFeatureBit = 2040;
        internal const int containerHandle = 4;
        /// <summary>
        /// Number of hash bytes a serial carries after its 8 date bytes and 1 profile-id byte;
        /// ValidateSerial compares exactly this many bytes starting at offset 9.
        /// </summary>
        internal const int SerialHashLength = 10;

		/// <summary>
		/// Written only through SD. While it still holds the enum's default value, Generate demands
		/// the Enterprise-level feature before producing codes.
		/// </summary>
		internal AssistantScope lineSet;

        /// <summary>
		///  Project file version
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public const float CurrentProjectFileVersion = 3.7f ;

        internal const string DefaultProjectName = "LicenseProject";

		/// <summary>
		/// Collects non-fatal errors, such as plugins that fail to load, during LoadProjectFromXml.
		/// A new list is created at the start of each load and drained by GetAndClearLoadErrors.
		/// </summary>
		internal List<Exception> loadErrors ;
		/// <summary>
		/// When true, SaveProject writes plain XML instead of the encrypted stream. LoadProject
		/// sets it when a file or stream could only be read as plain XML, so a later save keeps
		/// that format.
		/// </summary>
		internal bool saveInXmlFormat ;

		/// <summary>
		/// Dictionary variants that LoadKeyFromNode tries, in this order, when a stored key's hash
		/// does not match the current optionsHandle variant.
		/// </summary>
		private static FileDictionary[] queryEnabled =
			{
                FileDictionary.namesSet,
                FileDictionary.optionsHandle,
                FileDictionary.userDataPosition
			} ;

		/// <summary>
		/// Per-variant prefix bytes that are hashed together with key data when keys are saved and
		/// checked; ToggleProject picks one of these three arrays.
		/// </summary>
		private static byte[] activeHandler = { 0x00, 0x00, 0x00, 0x00 } ;
		private static byte[] outputDisposed = { 0x00, 0x00, 0x00, 0x00 } ;
		private static byte[] logLength = { 0x00, 0x00, 0x00, 0x00 } ;
		/// <summary>
		/// Largest key size in bits allowed under an evaluation license; GenerateKeyData refuses
		/// anything above it in that case.
		/// </summary>
		internal const int rootWindow = 384 ;
		/// <summary>
		/// True when the current UserData was taken from the active user data plugin. Generate uses
		/// it to clear UserData between codes so that InitUserData asks the plugin again for each
		/// code.
		/// </summary>
		private bool userDataFromPlugin ;
        /// <summary>
        /// Public key token that PublishPackage compares against both this assembly and the entry
        /// assembly.
        /// </summary>
        internal static byte[] lastLog =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00
        };
        /// <summary>
        /// urlMap records that ProcessDatabase has already run in this process; childHandler keeps
        /// its result. Evaluate reads both so the check runs at most once.
        /// </summary>
        internal static bool urlMap;
        internal static bool childHandler;

		/// <summary>
		/// State of the code currently being generated. The processed forms start as copies of the
		/// raw codes and can be replaced by plugins in Generate or through
		/// NotifyProcessedLicenseCodeChanged and NotifyProcessedSerialCodeChanged.
		/// </summary>
		private string currentLicenseCode ;

		private string currentProcessedLicenseCode ;
		private string currentSerialCode ;
		private string currentProcessedSerialCode ;

		/// <summary>
		/// File-time form of rootAddress for the code being generated; set once per code in
		/// Generate.
		/// </summary>
		private long currentId ;

		/// <summary>
		/// Backing field of FailInTrialMode.
		/// </summary>
		private bool activeUrl ;
		/// <summary>
		/// Static switch read by Generate before running after-generate hooks and by CloneBookmark
		/// before loading a stored session license; it starts true.
		/// </summary>
		private static bool rootFilter = true;
		/// <summary>
		/// PluginInfo entries in the order Generate calls them. The active-role fields below point
		/// at plugins taken from this list.
		/// </summary>
		internal ArrayList plugins = new ArrayList();
		/// <summary>
		/// Paths saved with the project. projectFilePath also anchors relative plugin codebases
		/// when loading and saving.
		/// </summary>
		internal string hostAssemblyPath = String.Empty;
		internal string projectName = DefaultProjectName;

		internal float    projectFileVersion   = 1.0f ;
		internal string   licenseServiceFolderPath = String.Empty;
		internal string   projectFilePath = String.Empty;

		/// <summary>
		/// Index of the code being generated or expanded, -1 before any Generate. Placeholder
		/// delegates index the code arrays with it, and ExpandPlaceholderList moves it temporarily.
		/// </summary>
		internal int currentCodeIndex = -1 ;
		/// <summary>
		/// Position in nextAddress of the profile last applied by ApplyProfile; -1 means none, in
		/// which case GenerateSerialCode uses the first profile.
		/// </summary>
		internal int activeProfileIndex    = -1;
		/// <summary>
		/// Passed to serial and grouped license code formatting. New projects use true, but a
		/// loaded project without the attribute gets false.
		/// </summary>
		internal bool addPaddingToSerial = true;

		/// <summary>
		/// All keys of the project. Only the one selected by ActiveKeyIndex is copied into
		/// dataHeader and used for codes.
		/// </summary>
		internal RSAKeyList keys ;

        private int activeKeyIndex;

		/// <summary>
		/// Group size used when inserting dashes into serials and grouped license codes. New
		/// projects use 4; a loaded project without the attribute gets 5.
		/// </summary>
		internal int serialGroupingCount = 4 ;
		/// <summary>
		/// Number of codes one Generate call produces; changed through CodesToGenerate, which
		/// ignores values below 1.
		/// </summary>
		internal int captionHeader  = 1 ;

		/// <summary>
		/// Feature names by 1-based feature number. They are saved as one comma-joined attribute
		/// and split on commas when loading.
		/// </summary>
		internal StringCollection featureNames = new StringCollection();
		/// <summary>
		/// Profiles of the project. Each has an id that serials embed as one byte, so lookups from
		/// a serial go by id, not by list position.
		/// </summary>
		internal List<Profile> nextAddress = new List<Profile>();
		/// <summary>
		/// Per-code results of the last Generate, one slot per code. They are replaced by empty
		/// arrays on reset and when a critical plugin fails after generation.
		/// </summary>
		internal long[] ids = null;
		internal string[] licenseCodes = null;
		internal string[] processedLicenseCodes = null;
		internal string[] serialCodes = null;
		internal string[] processedSerialCodes = null;
		/// <summary>
		/// Plugin chosen for each role. Loading a project restores each by its saved name, or falls
		/// back to the first plugin of that type when no name was saved.
		/// </summary>
		internal CryptoLicenseGeneratorUserDataPlugin activeUserDataPlugin  = null;
		internal CryptoLicenseGeneratorSettingsPlugin activePostProcessorPlugin = null;
		internal MachineCodePlugin activeMachineCodePlugin = null;
		internal CryptoLicenseGeneratorDBWorkerPlugin activeDBWorkerPlugin = null;

		/// <summary>
		/// Maps placeholder keywords to delegates that produce their text; filled by
		/// RegisterPlaceholders.
		/// </summary>
		private StringReplacements placeholderReplacements = new StringReplacements();

		/// <summary>
		/// Database settings for recording generated licenses; replaced when a loaded project has a
		/// LicMgmt element.
		/// </summary>
		internal LicenseManagement licenseManagement ;

		/// <summary>
		/// When false, NotifySettingsChanged raises nothing.
		/// </summary>
		internal bool honorSettingsChangedNotifications = true ;
		internal List<Assembly> pluginSearchAssemblies = new List<Assembly>();

        /// <summary>
        /// Key in the session license user data that holds the subscription end date, parsed by
        /// CloseLine in dd-MMM-yyyy form.
        /// </summary>
        internal static readonly String versionToken = "SubscriptionValidTill";

        /// <summary>
        /// Process-wide license of the generator itself. Every edition, evaluation and subscription
        /// check in this class queries it; CloneBookmark creates it, first from the static
        /// constructor.
        /// </summary>
        internal static ActionInvoker activeSession;

        /// <summary>
        /// Backing field of the CreateLicenseInstance event; NewLicenseInstance calls it when set.
        /// </summary>
        private CreateLicenseInstanceHandler createLicenseInstanceHandler = null ;
        private PropertiesPlugin propertiesPlugin = null ;
        private EventHandler settingsChanged = null ;

        private EventHandler syncUI = null ;
        
		/// <summary>
		/// Builds an object with an empty key list, no plugins and no profiles, and empty code
		/// arrays; it is filled later by LoadProject or by the caller.
		/// </summary>
		public CryptoLicenseGenerator()
		{
			InitObject() ;
			ResetCodesAndPlaceholders();
		}

		/// <summary>
		/// Creates a new project: one freshly generated key made active, the built-in plugins in a
		/// fixed order, profiles depending on edition, and three feature names.
		/// </summary>
		public CryptoLicenseGenerator(int keyStrength)
		{
            InitObject();

			// Checked before any key is generated, so the Sales edition never pays for key
			// creation.
			if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

			// CreateKey only appends the key; setting ActiveKeyIndex copies its data into
			// dataHeader, which the null check below then reads.
			CreateKey( keyStrength, projectName );
			ActiveKeyIndex = 0 ;

			if ( dataHeader == null )
			{
				throw new Exception( "Cannot create key" );
			}

            // The order of these Add calls is the order plugins are called in Generate. Each
            // active-role field takes the plugin that was just added, read back from the last list
            // slot.
            plugins.Add(new PluginInfo(String.Empty, "BasicSettingsPlugin", this));
            activePostProcessorPlugin = ((PluginInfo)plugins[plugins.Count - 1]).GetPlugin() as CryptoLicenseGeneratorSettingsPlugin;

            plugins.Add(new PluginInfo(String.Empty, "BasicUserDataPlugin", this));
            activeUserDataPlugin = ((PluginInfo)plugins[plugins.Count - 1]).GetPlugin() as CryptoLicenseGeneratorUserDataPlugin;

            plugins.Add(new PluginInfo(String.Empty, "GenerateFilePlugin", this));
			// ArrayList.Add returns the index of the new item, used directly to fetch this plugin.
			int PropertiesPluginIndex = plugins.Add( new PluginInfo(String.Empty, "PropertiesPlugin", this));
			propertiesPlugin = ((PluginInfo)plugins[PropertiesPluginIndex]).GetPlugin() as PropertiesPlugin;
			plugins.Add(new PluginInfo(String.Empty, "ExternalProgramsPlugin", this));
			plugins.Add(new PluginInfo(String.Empty, "LocalMachineCodePlugin", this));
            activeMachineCodePlugin = ((PluginInfo)plugins[plugins.Count - 1]).GetPlugin() as MachineCodePlugin;

			plugins.Add(new PluginInfo(String.Empty, "ExplicitMachineCodePlugin", this));
			plugins.Add(new PluginInfo(String.Empty, "TestModeMachineCodePlugin", this));

			plugins.Add(new PluginInfo(String.Empty, "HttpPostPlugin", this));

			plugins.Add(new PluginInfo(String.Empty, "SQLDBWorker", this));
            activeDBWorkerPlugin = ((PluginInfo)plugins[plugins.Count - 1]).GetPlugin() as CryptoLicenseGeneratorDBWorkerPlugin;

            plugins.Add(new PluginInfo(String.Empty, "OLEDBWorker", this));
			plugins.Add(new PluginInfo(String.Empty, "UpdateLicenseDatabasePlugin", this));
			
			// With the Professional-level feature the project gets two profiles, the second
			// limited to 30 usage days; otherwise only one. Ids equal list positions here, so they
			// are 0 and 1.
			if ( IncreaseFeature( ServerSite.optionsHandle ) )
			{
				Profile defaultProfile = new Profile("Normal License");
				defaultProfile.id = nextAddress.Count ;
				nextAddress.Add( defaultProfile ) ;
				
				Profile evalProfile = new Profile("30-Day Evaluation License");
				evalProfile.licenseSettings.MaxUsageDays = 30;				
				evalProfile.id = nextAddress.Count ;
				nextAddress.Add( evalProfile ) ;
			}
			else
			{
				Profile defaultProfile = new Profile( "Default License (Standard edition)");
				defaultProfile.id = nextAddress.Count ;
				nextAddress.Add( defaultProfile ) ;
			}
            
			// Feature names 1 to 3; GetFeatureName(1) returns the first of these.
			featureNames.Add("Standard");
			featureNames.Add("Professional");
			featureNames.Add("Enterprise");

			// No profile is applied, so the profiles' settings are not copied into this object
			// yet.
			activeProfileIndex    = -1 ;

			// Empties the code arrays and registers the placeholder keywords.
			ResetCodesAndPlaceholders();
		}

		/// <summary>
		/// Loads a project file; exceptions from LoadProject reach the caller.
		/// </summary>
		public CryptoLicenseGenerator( string filepath )
		{
			InitObject() ;
			LoadProject( filepath );
		}

        /// <summary>
        /// Stores value into lineSet by a plain cast, with no range check.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void SD(Int32 value) 
		{ 
			lineSet = (AssistantScope) value; 
		}

		/// <summary>
		/// Creates activeSession before any instance method or static check can use it. Passing
		/// null means the stored license is loaded, or a placeholder code is used when that fails.
		/// </summary>
		static CryptoLicenseGenerator()
		{
			CloneBookmark(null);
		}

		/// <summary>
		/// Returns the live list, so changes by the caller affect this project.
		/// </summary>
		internal ArrayList GetPlugins()
		{
			return plugins;
		}

		/// <summary>
		/// Returns the first user data plugin whose GetName equals name exactly (case-sensitive),
		/// or null. An exception from any plugin ends the whole search with null.
		/// </summary>
		public CryptoLicenseGeneratorUserDataPlugin GetUserDataPluginFromName( string name )
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
					if ( pluginInfo.GetPlugin() is CryptoLicenseGeneratorUserDataPlugin )
					{
						if ( name == pluginInfo.GetPlugin().GetName() )
						{
							return pluginInfo.GetPlugin() as CryptoLicenseGeneratorUserDataPlugin ;
						}
					}
				}
			}
			catch { }
			return null ;
		}

		/// <summary>
		/// Unlike the typed lookups, a plugin that throws is skipped and the search goes on to the
		/// next one.
		/// </summary>
		public CryptoLicenseGeneratorPlugin GetPluginFromName( string name )
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
					try
					{
						if ( name == pluginInfo.GetPlugin().GetName() )
						{
							return pluginInfo.GetPlugin() ;
						}
					}
					catch { }
				}
			}
			catch { }
			
			return null ;
		}

		/// <summary>
		/// Same search limited to settings plugins; an exception ends it with null.
		/// </summary>
		internal CryptoLicenseGeneratorSettingsPlugin GetSettingsPluginFromName(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
					if ( pluginInfo.GetPlugin() is CryptoLicenseGeneratorSettingsPlugin )
					{
						if ( name == pluginInfo.GetPlugin().GetName() )
						{
							return pluginInfo.GetPlugin() as CryptoLicenseGeneratorSettingsPlugin ;
						}
					}
				}
			}
			catch { }
			
			return null ;
		}

        /// <summary>
        /// Same search limited to machine code plugins; an exception ends it with null.
        /// </summary>
        internal MachineCodePlugin GetMachineCodePluginFromName(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
                    if (pluginInfo.GetPlugin() is MachineCodePlugin)
					{
						if ( name == pluginInfo.GetPlugin().GetName() )
						{
                            return pluginInfo.GetPlugin() as MachineCodePlugin;
						}
					}
				}
			}
			catch { }

			return null ;
		}

		/// <summary>
		/// Same search limited to DB worker plugins; an exception ends it with null.
		/// </summary>
		internal CryptoLicenseGeneratorDBWorkerPlugin GetDBWorkerPluginFromName(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
					if ( pluginInfo.GetPlugin() is CryptoLicenseGeneratorDBWorkerPlugin )
					{
						if ( name == pluginInfo.GetPlugin().GetName() )
						{
							return pluginInfo.GetPlugin() as CryptoLicenseGeneratorDBWorkerPlugin ;
						}
					}
				}
			}
			catch { }

			return null ;
		}

		/// <summary>
		/// Returns the first plugin in list order that is an A, or null. Used as the fallback when
		/// a loaded project names no active plugin for a role.
		/// </summary>
		internal A GetPluginOfType<A>() where A : class
		{
			try
			{
				foreach ( PluginInfo pluginInfo in plugins )
				{
					if ( pluginInfo.GetPlugin() is A )
					{
						return pluginInfo.GetPlugin() as A ;
					}
				}
			}
			catch { }

			return null ;
		}

		/// <summary>
		/// Disables only the first plugin of type A; any others of that type stay enabled. Failures
		/// are ignored.
		/// </summary>
		internal void DisablePlugin<A>() where A : CryptoLicenseGeneratorPlugin
		{
			try
			{
				A Plugin = GetPluginOfType<A>() ;
				if ( Plugin != null )
				{
					Plugin.enabled = false ;
				}
			}
			catch { }
		}

		/// <summary>
		/// Accepts 64 to 3072 bits in steps of 8, and refuses anything above rootWindow under an
		/// evaluation license. E.g. 512 passes the range check but fails under evaluation; 384
		/// passes both.
		/// </summary>
		internal byte[] GenerateKeyData( int keyStrength )
		{
			if ( ( keyStrength < 64 ) || ( keyStrength > 3072 ) || ( keyStrength % 8 != 0 ) )
			{
				throw new Exception( "Key strength should be greater than 383, less than 3073 and a multiple of 8" );
			}

			if (keyStrength > rootWindow)
			{
				if (IsEvaluation())
				{
					throw new Exception("Only 384-bit or lesser keys are supported in the evaluation version");
				}
			}

            // The serialized key pair bytes become the key data stored in the project and later
            // copied into dataHeader.
            return ((RSAKeyPair)RSAKeyGenerator.Create(keyStrength).GenerateKey()).GetBytes();
		}

		/// <summary>
		/// Appends a new named key to keys but does not make it active; the caller sets
		/// ActiveKeyIndex when needed.
		/// </summary>
		internal RSAKey CreateKey(int keyStrength, String name)
		{
			RSAKey key = new RSAKey();
			
			key.Name = name;
			
			key.keyData = GenerateKeyData(keyStrength);
			
			keys.keys.Add(key);

			return key ;
		}

		/// <summary>
		/// Shared by all constructors: a fresh key list and license management bound to this
		/// object.
		/// </summary>
		private void InitObject()
		{
			queryAvailable = true;
			this.keys = new RSAKeyList(this) ;

			this.licenseManagement = new LicenseManagement(this) ;
		}

		/// <summary>
		/// The setter ignores null or empty names, so Name cannot be cleared through it.
		/// </summary>
		public String Name
		{
			set	
			{
				if ((value==null)||(value.Length==0)) return;
				projectName = value;
			}
			get	
			{ 
				return projectName; 
			}
		}

		/// <summary>
		/// Concatenates messages each preceded by a newline, so two errors A and B give a newline,
		/// A, a newline, B. The list is cleared in the finally block even if reading a message
		/// throws.
		/// </summary>
		internal String GetAndClearLoadErrors()
		{
			String vector = String.Empty ;

			try
			{
				foreach ( Exception myApplicationException in loadErrors )
				{
					vector += "\n" + myApplicationException.Message ;
				}
			}
			finally
			{
				loadErrors.Clear();
			}

			return vector ;
		}

		public bool SaveInXmlFormat
		{
			set
			{
				saveInXmlFormat = value ;
			}
			get
			{
				return saveInXmlFormat ;
			}
		}

		/// <summary>
		/// Tries the encrypted format first. Any failure there, including a missing file, falls
		/// through to reading the path as plain XML, and exceptions from that second read reach the
		/// caller.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public bool LoadProject( String filepath )
		{
			// The Load method is designed to parse the whole XML document 
			// before returning, so the caller can safely open and close 
			// the textreader or XmlReader.
			
			XmlDocument cspXML = new XmlDocument() ;
			// With no resolver, XmlDocument does not fetch external entities or DTDs referenced by
			// the file.
			cspXML.XmlResolver = null;
			EncryptedProjectFileStream stream = null;
			bool OK = false;

			try
			{
				stream = new EncryptedProjectFileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
				
				// load csplic xml file
				cspXML.Load( stream );
				OK = true;
			}
			catch{}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}

			// Reaching here means the encrypted read failed; a file that only loads as plain XML
			// is remembered so saving keeps it plain.
			if (! OK)
			{
				cspXML.Load(filepath);
				
				saveInXmlFormat = true;
			}

			// Set before LoadProjectFromXml so LoadPlugin resolves relative plugin codebases
			// against this file.
			projectFilePath = filepath ;

			return LoadProjectFromXml( cspXML ) ;
		}
        
		/// <summary>
		/// Same two-step read for a caller-supplied stream. projectFilePath is not changed, so
		/// relative plugin codebases resolve against whatever path was set before.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		[ComVisible(false)]
		public bool LoadProject( Stream stream)
		{
			// The Load method is designed to parse the whole XML document 
			// before returning, so the caller can safely open and close 
			// the textreader or XmlReader.
			
			XmlDocument cspXML = new XmlDocument() ;
			cspXML.XmlResolver = null;
			EncryptedProjectStream readStream = null;
			bool OK = false;

			try
			{
				readStream = new EncryptedProjectStream(stream);
				
				// load csplic xml file
				cspXML.Load( readStream );
				OK = true;
			}
			catch{}
			finally
			{
				if (readStream != null)
				{
					readStream.Close();
				}
			}

			if (! OK)
			{
				try
				{
					// Rewinds the stream for the plain XML read; a stream that cannot seek is read
					// from where the failed attempt stopped.
					stream.Position = 0;
				}
				catch
				{}

				cspXML.Load(stream);
				
				saveInXmlFormat = true;
			}

			return LoadProjectFromXml( cspXML ) ;
		}

		/// <summary>
		/// Throws when the session license has an invalid signature, showing only the tail of its
		/// code: a 20-character code appears as three dots, a space and its last 5 characters,
		/// while 6 characters or fewer appear in full. Any exception while checking, including a
		/// missing activeSession, returns without throwing.
		/// </summary>
		internal static void GenerateOptions()
		{
			string key = null;

			try
			{
				if ( activeSession.ValidateSignature() )
				{
					return ;
				}
			
				key = activeSession.LicenseCode;

				if ( String.IsNullOrEmpty( key ))
				{
					key = "<Empty>";
				}
				else if ( key.Length > 6 )
				{
					key = "... " + key.Substring( key.Length - 5 );
				}
			}
			catch
			{
				return ;
			}

			throw new Exception( String.Format( "License for CryptoLicensing Generator has invalid signature: " + key));
		}

        /// <summary>
        /// Signature check, then requires the Professional-level feature.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CLVFLS()
		{
			GenerateOptions() ;
			if ( ! IncreaseFeature( ServerSite.optionsHandle ))
			{
				throw new Exception( "License service and activation are only supported in Professional or above edition" ) ;
			}
		}

        /// <summary>
        /// Signature check, then requires the Enterprise-level feature; the message text is shared
        /// with CLVFLS.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CLVFLSE()
		{
			GenerateOptions() ;
			if ( ! IncreaseFeature( ServerSite.userDataPosition ))
			{
				throw new Exception( "License service and activation are only supported in Professional or above edition" ) ;
			}
		}

		/// <summary>
		/// Hashes the variant's prefix followed by key0 with the MD5 algorithm id and compares the
		/// result with the same number of leading bytes of key.
		/// </summary>
		private bool IsKeyHashValid(FileDictionary fileVersion, byte[] key0, byte[] key)
		{
            byte[] modulus1 = BuilderStream.DisconnectGroup(new byte[][] { ToggleProject(fileVersion), key0 }, ProcessList.CALG_MD5);
			return MenuSerializer.DeleteTemplate( modulus1, 0, key, 0, modulus1.Length );
		}

		/// <summary>
		/// A stored key value is base64 of 16 hash bytes followed by the key data, the layout
		/// AppendKeyNode writes. The key data is placed in dataHeader before the hash check, and
		/// dataHeader keeps it after this method returns.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public RSAKey LoadKeyFromNode( XmlNode keyNode )
		{
			byte[] key = Convert.FromBase64String(MenuSerializer.ReadAttribute(keyNode, "Value", string.Empty));
			dataHeader = new byte[key.Length - 16] ;
			Buffer.BlockCopy( key, 16, dataHeader, 0, key.Length - 16 ) ;

			bool SelectedVersion = false ;

			// The current optionsHandle variant is tried first. Only if it fails are the other
			// variants tried, and a match there counts only if ClearAction allows switching
			// optionsHandle to it.
			if ( ! IsKeyHashValid( optionsHandle, dataHeader, key ))
			{
				foreach ( FileDictionary fileVersion in queryEnabled )
				{
					if ( fileVersion != optionsHandle )
					{
						if ( IsKeyHashValid( fileVersion, dataHeader, key ))
						{
							// A match that ClearAction refuses stops the search, so the key fails
							// to load.
							if (! ClearAction( fileVersion ))
							{
								break ;
							}

							SelectedVersion = true ;
							break ;
						}
					}
				}
			}
			else
			{
				SelectedVersion = true ;
			}

			if ( ! SelectedVersion )
			{
				throw new Exception( "Cannot load project" ) ;
			}

			RSAKey newKey = new RSAKey();
			newKey.keyData = dataHeader;
			String name = MenuSerializer.ReadAttribute(keyNode, "Name", string.Empty);
			// A key saved without a name gets the project name followed by " key".
			if (String.IsNullOrEmpty(name))
			{
				name = projectName+" key";
			}
			newKey.Name = name;
			return newKey;
		}

		public RSAKeyList Keys
		{
			get
			{
				return keys ;
			}
		}

		/// <summary>
		/// Setting it copies that key's data into dataHeader, which license code generation, serial
		/// hashing and validation keys all read. Values outside 0 to Count-1 throw.
		/// </summary>
		public int ActiveKeyIndex
		{
			get
			{
				return activeKeyIndex ;
			}
			set
			{
				if ((value<0)||(value>=keys.Count)) 
				{
					throw new ArgumentOutOfRangeException("value");
				}
				activeKeyIndex = value;
                dataHeader = keys[value].keyData;
			}
		}

		/// <summary>
		/// The order here matters: keys before ActiveKeyIndex, plugins before the active-plugin
		/// lookups, and profiles before ApplyProfile on the first profile. A project with no
		/// loadable profile throws at that last step.
		/// </summary>
		internal bool LoadProjectFromXml( XmlDocument cspXML )
		{
			this.loadErrors = new List<Exception>();

			XmlNode root = cspXML.SelectSingleNode( "/Project" );
			if (root == null)
			{
				throw new Exception( "Corrupted license project file!" );
			}
			projectName = MenuSerializer.ReadAttribute(root, "Name", projectName);
			projectFileVersion = MenuSerializer.ReadAttribute(root, "ProjectFileVersion", projectFileVersion);
			// Files at version 2.0 or below are refused; newer files go through version-keyed
			// upgrades further down and in LoadPlugins.
			if (projectFileVersion <= 2.0f)
			{
				throw new Exception("ProjectFileVersion: " + projectFileVersion.ToString() + ". This version cannot load projects created with v2.0 or earlier" );
			}

			// Each key node goes through LoadKeyFromNode, which overwrites dataHeader, so
			// ActiveKeyIndex is set after the loop to restore the chosen key.
			keys = new RSAKeyList(this);
			foreach (XmlNode keyNode in cspXML.SelectNodes("/Project/Key"))
			{
				RSAKey key = LoadKeyFromNode(keyNode);
				keys.keys.Add(key);
			}

            // Defaults here apply only when the attribute is missing from the file: 5 for grouping
            // and false for padding.
            serialGroupingCount = MenuSerializer.ReadAttribute( root, "SerialGroupingCount", 5 );
			addPaddingToSerial = MenuSerializer.ReadAttribute( root, "AddPaddingToSerial", false ) ;

			// ServiceParamEncryptionMode is read only while filterList is false; otherwise the
			// current value stays.
			if (! filterList )
			{
                previousFont = (ServiceParamEncryptionMode)MenuSerializer.ReadAttribute(
                    root, "ServiceParamEncryptionMode", (int)previousFont);
			}
            
            
             // A saved index past the loaded key count falls back to 0. The setter still throws
             // for negative values, and for 0 when no key was loaded.
             int key0 = MenuSerializer.ReadAttribute(root, "ActiveKeyIndex", ActiveKeyIndex);
             if (key0 >= keys.Count)
             {
                 key0 = 0;
             }
             ActiveKeyIndex = key0;

			// Rejects the active key data when ExtractQueue flags it or CopyToolbox gives 0.
			if ((MenuSerializer.ExtractQueue(dataHeader)) ||
				(BuilderStream.CopyToolbox(dataHeader) == 0))
			{
				throw new Exception("Cannot load project");
			}

			// Features are one comma-separated attribute; an empty value still yields a single
			// empty name because Split returns one empty element.
			featureNames.Clear();
			XmlNode featuresNode = cspXML.SelectSingleNode( "/Project/Features" );
			if ( featuresNode != null )
			{
                String s = MenuSerializer.ReadAttribute(featuresNode, "Value", string.Empty);
				String[] featureArray = s.Split(',');
				foreach ( String featureName in featureArray )
				{
					featureNames.Add( featureName );
				}
			}

            // Service URL and settings file path share one element; both are optional.
            XmlNode licenseServiceURLNode = cspXML.SelectSingleNode("/Project/LicenseServiceURL");
            if (licenseServiceURLNode != null)
            {
                lastQuery = MenuSerializer.ReadAttribute(licenseServiceURLNode, "Value", String.Empty);
                reason = MenuSerializer.ReadAttribute(licenseServiceURLNode, "SettingsFilePath", String.Empty);
            }

            XmlNode hostAssemblyNode = cspXML.SelectSingleNode("/Project/HostAssemblyPath");
            if (hostAssemblyNode != null)
            {
                hostAssemblyPath = MenuSerializer.ReadAttribute(hostAssemblyNode, "Value", String.Empty);
            }

            XmlNode licenseServerFolderPathNode = cspXML.SelectSingleNode("/Project/LicenseServiceFolderPath");
			if ( licenseServerFolderPathNode != null )
			{
				licenseServiceFolderPath = MenuSerializer.ReadAttribute( licenseServerFolderPathNode, "Value", String.Empty );
			}

			// Plugins node
			LoadPlugins( cspXML ) ;

            String lname;

            // For each role, a saved plugin name selects that plugin, which is null if no loaded
            // plugin has that name. No saved name falls back to the first loaded plugin of the
            // type.
            lname = MenuSerializer.ReadAttribute(root, "ActiveUserDataPlugin", (string)null);
            if (! string.IsNullOrEmpty(lname))
            {
                activeUserDataPlugin = GetUserDataPluginFromName(lname);
            }
            else
            {
                activeUserDataPlugin = GetPluginOfType<CryptoLicenseGeneratorUserDataPlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActivePostProcessorPlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                activePostProcessorPlugin = GetSettingsPluginFromName(lname);
            }
            else
            {
                activePostProcessorPlugin = GetPluginOfType<CryptoLicenseGeneratorSettingsPlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActiveMachineCodePlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                activeMachineCodePlugin = GetMachineCodePluginFromName(lname);
            }
            else
            {
                activeMachineCodePlugin = GetPluginOfType<MachineCodePlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActiveDBWorkerPlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                activeDBWorkerPlugin = GetDBWorkerPluginFromName(lname);
            }
            else
            {
                activeDBWorkerPlugin = GetPluginOfType<CryptoLicenseGeneratorDBWorkerPlugin>();  
            }

            // Not saved by name; always the first PropertiesPlugin, used by GetDataFieldValue.
            propertiesPlugin = GetPluginOfType<PropertiesPlugin>(); 

			LoadProfiles( cspXML ) ;

            // LicMgmt is optional; without it the licenseManagement created by InitObject stays.
            XmlNode licmgmtNode = cspXML.SelectSingleNode("/Project/LicMgmt");
            if (licmgmtNode != null)
            {
                LoadLicenseManagementSettings(licmgmtNode);
            }
            // Post process
            
            if (projectFileVersion < 3.6f)
			{
                if (licenseManagement.ConnectionString != null)
                {
                    if (licenseManagement.ConnectionString.ToLower().Contains("provider="))
                    {
                        activeDBWorkerPlugin = GetDBWorkerPluginFromName("Access"); 
                    }
                    else
                    {
                        activeDBWorkerPlugin = GetDBWorkerPluginFromName("SQL Server"); 
                    }
                }
                else
			    {
                    activeDBWorkerPlugin = GetDBWorkerPluginFromName("SQL Server"); 
			    }
			}
            
			// Copies the first profile's settings into this object and marks it active.
			ApplyProfile(nextAddress[0]);

			// Drops codes from any earlier batch and re-registers placeholders.
			ResetCodesAndPlaceholders() ;

			return true;
		}

		/// <summary>
		/// Without the Professional-level feature only the first profile that loads is kept. A
		/// profile whose node throws, such as one without a Guid, is skipped without adding a load
		/// error.
		/// </summary>
		internal void LoadProfiles( XmlDocument cspXML )
		{
			nextAddress.Clear();
			foreach ( XmlNode profileNode in cspXML.SelectNodes( "/Project/Profiles/Profile" ))
			{
				if ( ! IncreaseFeature( ServerSite.optionsHandle ))
				{
					if ( nextAddress.Count >= 1 )
					{
						break ;
					}
				}
				
				try
				{
					LoadProfile(profileNode);
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Reads one profile and appends it to nextAddress. A missing name skips it silently; a
		/// missing Guid throws. Attributes absent from the node keep the Profile defaults.
		/// </summary>
		internal void LoadProfile( XmlNode profileNode )
		{
			String name = MenuSerializer.ReadAttribute(profileNode, "Name", String.Empty);
			if (name.Length == 0) 
			{
				return;
			}
			Profile res = new Profile(name);
			
			bool lEnableWithService = MenuSerializer.ReadAttribute(profileNode, "EnableUseFromService", true);
			// If UseFromService attribute has been set, check it first. 
			// Then check get-profile attribute. This ensures the same behavior 
			// as the older versions which did not have separate get-profile attributes.
			res.enableWithGetProfile = res.enableWithSerials = lEnableWithService;
			res.enableWithGetProfile = MenuSerializer.ReadAttribute(profileNode, "EnableWithGetProfile", res.enableWithGetProfile);
			res.enableWithSerials = MenuSerializer.ReadAttribute(profileNode, "EnableWithSerials", res.enableWithSerials);
			// A relative expiry as value plus unit; ApplyProfile turns it into an absolute expiry
			// date counted from the moment the profile is applied.
			res.timeSpanValue = MenuSerializer.ReadAttribute(profileNode, "TimeSpanValue", res.timeSpanValue);
			res.timeSpanUnits = (ExpiryTimeSpanUnit) MenuSerializer.ReadAttribute(profileNode, "TimeSpanUnits", (Int32)res.timeSpanUnits);
            res.serialValidationMode = (SerialValidationMode)MenuSerializer.ReadAttribute(profileNode, "SerialValidationMode",
				(Int32)res.serialValidationMode);

            res.addGeneratedLicensesToLicenseManagementTable = MenuSerializer.ReadAttribute(profileNode, "AddGeneratedLicensesToLicenseManagementTable", 
				res.addGeneratedLicensesToLicenseManagementTable);
            res.hasMaxSerialValidations = MenuSerializer.ReadAttribute(profileNode, "HasMaxSerialValidations", res.hasMaxSerialValidations);
            res.maxSerialValidations = MenuSerializer.ReadAttribute(profileNode, "MaxSerialValidations", res.maxSerialValidations);

			res.GetLicenseFromProfileReturnsSameLicensePerMachine = MenuSerializer.ReadAttribute(profileNode, "GetLicenseFromProfileReturnsSameLicensePerMachine", res.GetLicenseFromProfileReturnsSameLicensePerMachine);
			// The lease period is stored as a number plus a unit code; missing attributes give 0
			// and unit code 2, which ToTimeSpan combines into a TimeSpan.
			int floatingUserExpiresAfter = MenuSerializer.ReadAttribute(profileNode, "FloatingLeasePeriodValue", 0); 
			LeasePeriodUnit floatingUserExpiresAfterTimeUnit = (LeasePeriodUnit)MenuSerializer.ReadAttribute(profileNode, "FloatingLeasePeriodUnits", 2); 
			res.licenseSettings.FloatingLeasePeriod = MenuSerializer.ToTimeSpan(floatingUserExpiresAfter, floatingUserExpiresAfterTimeUnit);
			res.licenseSettings.FloatingHeartBeatInterval = MenuSerializer.ReadAttribute(profileNode, "FloatingHeartBeatInterval", res.licenseSettings.FloatingHeartBeatInterval);
			
			res.guid = MenuSerializer.ReadAttribute(profileNode, "Guid", System.Guid.Empty);
			if ( res.guid.Equals(System.Guid.Empty))
			{
				throw new Exception("Cannot load project");
			}
			// A missing ID takes the lowest id from 0 to 254 not used by the profiles loaded so
			// far.
			res.id = MenuSerializer.ReadAttribute(profileNode, "ID", -1) ;
			if ( res.id == -1 )
			{
				res.id = GetUnusedProfileId();
			}
            
			// Projects at 3.2 or older kept features as a 32-bit flag word. Non-zero flags become
			// 4 bytes in BitConverter byte order for the extended feature bytes, and the old flag
			// field is reset to DoesNotMatter.
			if (projectFileVersion <= 3.2f)
			{
				LicenseFeatures flags = (LicenseFeatures)MenuSerializer.ReadAttribute(profileNode, "Features", (UInt32)res.licenseSettings.Features);
				if (flags != default(LicenseFeatures))
				{
					res.licenseSettings.set_UnregisterReference(BitConverter.GetBytes((UInt32)flags));
				}
				res.licenseSettings.Features = LicenseFeatures.DoesNotMatter;
			}
			// FeaturesEx, when present, replaces any bytes just derived from the old flag word.
			string featuresExAsString = MenuSerializer.ReadAttribute(profileNode, "FeaturesEx", (string)null);
			if (!String.IsNullOrEmpty(featuresExAsString))
			{
				res.licenseSettings.set_UnregisterReference(Convert.FromBase64String(featuresExAsString));
			}

			res.licenseSettings.DateExpires = MenuSerializer.ReadAttribute(profileNode, "DateExpires", res.licenseSettings.DateExpires);
			// Empty machine code strings leave the profile's machine code unset instead of setting
			// an empty array.
			string machineCodeString = MenuSerializer.ReadAttribute(profileNode, "MachineCode", String.Empty);
            if (machineCodeString != null)
            {
                if (machineCodeString.Length > 0)
                {
                    res.licenseSettings.MachineCode = Convert.FromBase64String(machineCodeString);
                }
            }
			machineCodeString = MenuSerializer.ReadAttribute(profileNode, "LicenseServerMachineCode", String.Empty);
			if (machineCodeString != null)
			{
				if (machineCodeString.Length > 0)
				{
					res.licenseSettings.LicenseServerMachineCode = Convert.FromBase64String(machineCodeString);
				}
			}
			res.licenseSettings.ValidAtDesignTime = MenuSerializer.ReadAttribute(profileNode, "ValidAtDesignTime", 
				res.licenseSettings.ValidAtDesignTime);

			res.licenseSettings.ValidAtRunTime = MenuSerializer.ReadAttribute(profileNode, "ValidAtRunTime", 
				res.licenseSettings.ValidAtRunTime);

			res.licenseSettings.HasSeparateRuntimeLicense = MenuSerializer.ReadAttribute(profileNode, "HasSeparateRuntimeLicense", 
				res.licenseSettings.HasSeparateRuntimeLicense);

			res.licenseSettings.ExplicitRunTimeLicenseCode = MenuSerializer.ReadAttribute(profileNode, "ExplicitRunTimeLicenseCode", 
				res.licenseSettings.ExplicitRunTimeLicenseCode);

			res.licenseSettings.MaxActivations = MenuSerializer.ReadAttribute(profileNode, "MaxActivations", 
				res.licenseSettings.MaxActivations);
			res.licenseSettings.ActivationsAreFloating = MenuSerializer.ReadAttribute(profileNode, "ActivationsAreFloating",
				res.licenseSettings.ActivationsAreFloating);
			res.licenseSettings.MaxUsageDays = MenuSerializer.ReadAttribute(profileNode, "MaxUsageDays", res.licenseSettings.MaxUsageDays);
			res.licenseSettings.MaxUniqueUsageDays = MenuSerializer.ReadAttribute(profileNode, "MaxUniqueUsageDays", res.licenseSettings.MaxUniqueUsageDays);
			res.licenseSettings.MaxExecutions = MenuSerializer.ReadAttribute(profileNode, "MaxExecutions", res.licenseSettings.MaxExecutions);
			res.licenseSettings.MaxRuntime = MenuSerializer.ReadAttribute(profileNode, "MaxRuntime", res.licenseSettings.MaxRuntime);
			res.licenseSettings.MaxCumulativeRuntime = MenuSerializer.ReadAttribute(profileNode, "MaxCumulativeRuntime", res.licenseSettings.MaxCumulativeRuntime);
			res.licenseSettings.MaxInstances = MenuSerializer.ReadAttribute(profileNode, "MaxInstances", res.licenseSettings.MaxInstances);
			res.licenseSettings.NumberOfUsers = MenuSerializer.ReadAttribute(profileNode, "NumberOfUsers", res.licenseSettings.NumberOfUsers);
			res.licenseSettings.NotifyServiceOnValidation = MenuSerializer.ReadAttribute(profileNode, "NotifyServiceOnValidation", res.licenseSettings.NotifyServiceOnValidation);
			res.licenseSettings.EnableTamperChecking = MenuSerializer.ReadAttribute(profileNode, "EnableTamperChecking", res.licenseSettings.EnableTamperChecking);

			// HostAssemblyName goes through ReplaceXmlFile and is written back with FormatToolbar
			// in CreateProfileNode.
			res.licenseSettings.ReplaceXmlFile(MenuSerializer.ReadAttribute(profileNode, "HostAssemblyName", String.Empty));
			res.licenseSettings.PerformHostAssemblyStrongNameVerification = MenuSerializer.ReadAttribute(profileNode, "PerformHostAssemblyStrongNameVerification", res.licenseSettings.PerformHostAssemblyStrongNameVerification);
			res.licenseSettings.EnableAntiDebuggerProtection = MenuSerializer.ReadAttribute(profileNode, "EnableAntiDebuggerProtection", res.licenseSettings.EnableAntiDebuggerProtection);
			res.licenseSettings.AllowedDomains = MenuSerializer.ReadAttribute(profileNode, "AllowedDomains", res.licenseSettings.AllowedDomains);
			res.licenseSettings.HasProfileName = MenuSerializer.ReadAttribute(profileNode, "HasProfileName", res.licenseSettings.HasProfileName);
			res.licenseSettings.DetectDateRollback = MenuSerializer.ReadAttribute(profileNode, "DetectDateRollback", res.licenseSettings.DetectDateRollback);
			res.licenseSettings.VerifyLocalTimeWithService = MenuSerializer.ReadAttribute(profileNode, "VerifyLocalTimeWithService", res.licenseSettings.VerifyLocalTimeWithService);
			res.licenseSettings.PerformCryptoLicensingModuleStrongNameVerification = MenuSerializer.ReadAttribute(profileNode, "PerformCryptoLicensingModuleStrongNameVerification", res.licenseSettings.PerformCryptoLicensingModuleStrongNameVerification);
			res.licenseSettings.DisallowInRemoteSession = MenuSerializer.ReadAttribute(profileNode, "DisallowInRemoteSession", res.licenseSettings.DisallowInRemoteSession);
			
			// Data fields are name/value pairs; a repeated name keeps the last value.
			res.dataFields.Clear();
			foreach ( XmlNode dataFieldNode in profileNode.SelectNodes( "DataFields/DataField" ))
			{
				String fieldName = MenuSerializer.ReadAttribute(dataFieldNode, "Name", string.Empty);
				String value = MenuSerializer.ReadAttribute(dataFieldNode, "Value", string.Empty);
                res.dataFields[fieldName] = value;
			}

			// Added only after every attribute parsed, so a profile that throws midway is never
			// half-added.
			nextAddress.Add( res );
		}
		
		/// <summary>
		/// Returns the smallest id from 0 to 254 not used by any profile, or -1 when all 255 are
		/// taken. E.g. ids 0, 1 and 3 give 2. Serials store the id in one byte, so ids stay within
		/// that range.
		/// </summary>
		internal int GetUnusedProfileId()
		{
			Dictionary<int, Object> indexes = new Dictionary<int,object>();
			foreach ( Profile myProfileSettings in nextAddress )
			{
				indexes[myProfileSettings.id] = null;
			}

			for (int i = 0; i < 255; i++)
			{
				if ( !indexes.ContainsKey( i ))
				{
					return i ;
				}
			}

			return -1 ;
		}

		/// <summary>
		/// Linear search by id; null when none matches. ValidateSerial uses it to find the profile
		/// named by a serial's id byte.
		/// </summary>
		internal Profile GetProfileFromId( int index )
		{
			foreach ( Profile myProfileSettings in nextAddress )
			{
				if ( myProfileSettings.id == index )
				{
					return myProfileSettings;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Replaces the plugin list with the saved plugins, then appends built-in plugins older
		/// project versions lacked. E.g. a 3.1 project gains the machine code, HTTP post, DB worker
		/// and database update plugins; a 3.5 project gains only the two DB workers and the
		/// database update plugin.
		/// </summary>
		internal void LoadPlugins( XmlDocument cspXML )
		{
			plugins.Clear();

			foreach ( XmlNode pluginNode in cspXML.SelectNodes( "/Project/Plugins/Plugin" ))
			{
				LoadPlugin( pluginNode ) ;
			}

			if (projectFileVersion < 3.2f)
			{
                plugins.Add(new PluginInfo(String.Empty, "LocalMachineCodePlugin", this));
                 plugins.Add(new PluginInfo(String.Empty, "ExplicitMachineCodePlugin", this));
                  plugins.Add(new PluginInfo(String.Empty, "TestModeMachineCodePlugin", this));
			}

			if (projectFileVersion <= 3.4f)
			{
				plugins.Add(new PluginInfo(String.Empty, "HttpPostPlugin", this));
			}
			if (projectFileVersion < 3.6f)
			{
                plugins.Add(new PluginInfo(String.Empty, "SQLDBWorker", this));
                plugins.Add(new PluginInfo(String.Empty, "OLEDBWorker", this));
			}
			if (projectFileVersion < CurrentProjectFileVersion)
			{
				plugins.Add(new PluginInfo(String.Empty, "UpdateLicenseDatabasePlugin", this));
			}
		}

		/// <summary>
		/// Any failure is added to loadErrors instead of being thrown, and the plugin is then not
		/// added. A non-empty codebase needs the Enterprise-level feature. A TypeName takes
		/// precedence over a CLSID.
		/// </summary>
		internal void LoadPlugin( XmlNode pluginNode )
		{
			PluginInfo pluginInfo = null;
			try
			{
				String codebase = MenuSerializer.ReadAttribute(pluginNode, "Codebase", string.Empty);
				
				// Codebases are saved relative to the project file; CreatePluginNode does the
				// reverse with GetRelativeCodebase.
				codebase = MenuSerializer.GetAbsoluteCodebase( projectFilePath, codebase );
				if (codebase.Length > 0)
				{
					if (! IncreaseFeature( ServerSite.userDataPosition ))
					{
						throw new Exception("Plugins are only supported in Enterprise edition" );
					}
				}

                String typeName = MenuSerializer.ReadAttribute(pluginNode, "TypeName", string.Empty);
                String clsid = MenuSerializer.ReadAttribute(pluginNode, "CLSID", string.Empty);

                if (typeName.Length > 0)
                {
                    pluginInfo = new PluginInfo(codebase, typeName, this);
                }
                else
                {
                    pluginInfo = new PluginInfo(clsid, this);
                }

				if ( pluginInfo.GetPlugin() != null )
				{
					// Settings are read from the node's first child, the Settings element
					// CreatePluginNode writes; a failure loading them is ignored and the plugin is
					// still added.
					XmlNode settingsNode = pluginNode.FirstChild ;
                    try
                    {
                        pluginInfo.GetPlugin().LoadSettings(settingsNode);
                    }
                    catch { }
                }
                plugins.Add(pluginInfo);
			}
			catch (Exception pluginCreateException )
			{
				loadErrors.Add( new Exception(String.Format( "Could not load plugin {0}: {1}",
					pluginInfo != null ? pluginInfo.GetTypeNameOrClsid() : String.Empty, pluginCreateException.Message ), 
					pluginCreateException )) ;	
			}		
		}

		/// <summary>
		/// One Plugin element per entry, in list order, which LoadPlugins reproduces when reading.
		/// </summary>
		internal XmlNode CreatePluginsNode( XmlDocument cspXML )
		{
			XmlNode pluginsNode = cspXML.CreateElement( "Plugins" );
			
			foreach ( PluginInfo pluginInfo in plugins )
			{
				XmlNode pluginNode = CreatePluginNode( cspXML, pluginInfo ) ;
				pluginsNode.AppendChild( pluginNode );
			}

			return pluginsNode;
		}

		/// <summary>
		/// The Settings element is appended before SaveSettings runs, so it is present as the first
		/// child even if the plugin throws while writing into it.
		/// </summary>
		internal XmlNode CreatePluginNode( XmlDocument cspXML, PluginInfo pluginInfo )
		{
			XmlNode pluginNode = cspXML.CreateElement( "Plugin" );
			MenuSerializer.AppendAttribute( pluginNode, "Codebase", 
				MenuSerializer.GetRelativeCodebase( projectFilePath, pluginInfo.codebase ));
			MenuSerializer.AppendAttribute( pluginNode, "TypeName", pluginInfo.typeName);
			MenuSerializer.AppendAttribute( pluginNode, "CLSID", pluginInfo.clsid );

			XmlNode settingsNode = cspXML.CreateElement( "Settings" );
			pluginNode.AppendChild( settingsNode );			

            try
            {
                pluginInfo.GetPlugin().SaveSettings(settingsNode);
            }
            catch { }

			return pluginNode ;
		}

        /// <summary>
        /// Refused in the Sales edition. projectFilePath is set before saving so relative codebases
        /// are computed against the new location; FileMode.Create truncates any existing file.
        /// </summary>
        [MethodImpl( MethodImplOptions.PreserveSig )]
        public bool SaveProject( String filepath )
        {
            if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

			projectFilePath = filepath ;

			using ( FileStream saveFileStream = new FileStream( filepath, FileMode.Create, FileAccess.Write,
						FileShare.Read ))
			{					
				return SaveProject( saveFileStream ) ;
			}
		}

		/// <summary>
		/// Builds the XML document first, then writes it plain or through the encrypted wrapper
		/// depending on saveInXmlFormat.
		/// </summary>
		public bool SaveProject(Stream stream)
        {
			if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

            XmlDocument cspXML = new XmlDocument();
            
			bool Save = SaveProjectToXml( cspXML ) ;

			if (saveInXmlFormat)
			{
				cspXML.Save(stream);
			}
			else
			{
				EncryptedProjectStream writeStream = new EncryptedProjectStream(stream);
				cspXML.Save(writeStream);
				writeStream.Close(); // last block in file needs to be written explicitly.
			}
			return Save ;
        }
        
		/// <summary>
		/// Maps a dictionary variant to its prefix bytes; any other value throws.
		/// </summary>
		private byte[] ToggleProject(FileDictionary fileVersion)
		{
			if (fileVersion == FileDictionary.namesSet)
			{
				return activeHandler;
			}
			else if (fileVersion == FileDictionary.userDataPosition)
			{
				return outputDisposed;
			}
			else if (fileVersion == FileDictionary.optionsHandle)
			{
				return logLength;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Writes only the active key data (dataHeader), with no name.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SaveKeyNode( XmlNode parent )
		{
			RSAKey key = new RSAKey();
			key.keyData = dataHeader;
			AppendKeyNode( parent, key );
		}

		/// <summary>
		/// Writes the hash followed by the key data, base64-encoded, the layout LoadKeyFromNode
		/// expects. The hash always uses the current optionsHandle variant.
		/// </summary>
		internal void AppendKeyNode( XmlNode parent, RSAKey key )
		{
			// construct key node
			XmlNode keyNode = parent.OwnerDocument.CreateElement("Key");
			
            byte[] modulus1 = BuilderStream.DisconnectGroup(new byte[][] { ToggleProject(optionsHandle), key.keyData }, ProcessList.CALG_MD5);
			byte[] data = MenuSerializer.UncheckRegistry(new byte[][] {modulus1, key.keyData});

			MenuSerializer.AppendAttribute( keyNode, "Value", 
				Convert.ToBase64String( data ));
			MenuSerializer.AppendAttribute( keyNode, "Name", key.Name );
			parent.AppendChild(keyNode);
		}

		/// <summary>
		/// Clears the document and rebuilds it. ProjectFileVersion is always written as
		/// CurrentProjectFileVersion, so a saved older project does not get the version upgrades
		/// again on the next load.
		/// </summary>
		internal bool SaveProjectToXml( XmlDocument cspXML )
		{
			cspXML.RemoveAll();
			XmlNode root = cspXML.CreateElement( "Project" );
			cspXML.AppendChild(root);
			
			MenuSerializer.AppendAttribute(root, "Name", projectName);
			MenuSerializer.AppendAttribute(root, "ProjectFileVersion", CurrentProjectFileVersion);
			MenuSerializer.AppendAttribute(root, "ActiveKeyIndex", ActiveKeyIndex);
			MenuSerializer.AppendAttribute(root, "SerialGroupingCount", serialGroupingCount);
            MenuSerializer.AppendAttribute(root, "AddPaddingToSerial", addPaddingToSerial);
            // Active plugins are saved by name only; LoadProjectFromXml matches them back with
            // GetName.
            if (activeUserDataPlugin != null)
            {
                MenuSerializer.AppendAttribute(root, "ActiveUserDataPlugin", activeUserDataPlugin.GetName());
            }
            if (activePostProcessorPlugin != null)
            {
                MenuSerializer.AppendAttribute(root, "ActivePostProcessorPlugin", activePostProcessorPlugin.GetName());
            }
            if (activeMachineCodePlugin != null)
            {
                MenuSerializer.AppendAttribute(root, "ActiveMachineCodePlugin", activeMachineCodePlugin.GetName());
            }
            if (activeDBWorkerPlugin != null)
            {
                MenuSerializer.AppendAttribute(root, "ActiveDBWorkerPlugin", activeDBWorkerPlugin.GetName());
            }
            MenuSerializer.AppendAttribute(root, "ServiceParamEncryptionMode", (int)this.ServiceParamEncryptionMode);
			foreach ( RSAKey key in keys )
			{
				AppendKeyNode( root, key ) ;
			}

			// The Features element is left out when there are no names; loading then leaves
			// featureNames empty.
			if (featureNames.Count > 0)
			{
				XmlNode featuresNode = cspXML.CreateElement("Features");
				MenuSerializer.AppendAttribute( featuresNode, "Value", JoinFeatureNames() );
				root.AppendChild(featuresNode);
			}

			XmlNode licenseServiceURLNode = cspXML.CreateElement("LicenseServiceURL");
			MenuSerializer.AppendAttribute( licenseServiceURLNode, "Value", lastQuery );
			// SettingsFilePath is written only when set.
			if (!String.IsNullOrEmpty( reason ))
			{
				MenuSerializer.AppendAttribute( licenseServiceURLNode, "SettingsFilePath", reason );
			}
			root.AppendChild( licenseServiceURLNode );

            XmlNode hostAssemblyNode = cspXML.CreateElement("HostAssemblyPath");
            MenuSerializer.AppendAttribute(hostAssemblyNode, "Value", hostAssemblyPath);
            root.AppendChild(hostAssemblyNode);

            XmlNode licenseServerFolderPathNode = cspXML.CreateElement("LicenseServiceFolderPath");
            MenuSerializer.AppendAttribute(licenseServerFolderPathNode, "Value", licenseServiceFolderPath);
			root.AppendChild( licenseServerFolderPathNode );

			XmlNode pluginsNode = CreatePluginsNode( cspXML ) ;
			root.AppendChild( pluginsNode );

			XmlNode profilesNode = CreateProfilesNode( cspXML ) ;
			root.AppendChild( profilesNode ) ;

			XmlNode licMgmtNode = cspXML.CreateElement("LicMgmt");
			root.AppendChild(licMgmtNode);
			SaveLicenseManagementSettings(licMgmtNode);

			return true;
		}

        /// <summary>
        /// Saves the four settings LoadLicenseManagementSettings reads back.
        /// </summary>
        private void SaveLicenseManagementSettings(XmlNode licmgmt)
        {
            MenuSerializer.AppendAttribute(licmgmt, "ConnString", licenseManagement.ConnectionString);
            MenuSerializer.AppendAttribute(licmgmt, "AddToDatabase", licenseManagement.AddToDatabase);
            MenuSerializer.AppendAttribute(licmgmt, "TableNamePrefix", licenseManagement.TableNamePrefix);
            MenuSerializer.AppendAttribute(licmgmt, "TableNameSuffix", licenseManagement.TableNameSuffix);

        }

        /// <summary>
        /// Replaces licenseManagement with a new instance. A missing TableNameSuffix defaults to
        /// "License" for projects at 3.3 or older and to "LicenseManagement" for newer ones.
        /// </summary>
        private void LoadLicenseManagementSettings(XmlNode licmgmt)
        {
            licenseManagement = new LicenseManagement(this);
            licenseManagement.TableNamePrefix = MenuSerializer.ReadAttribute(licmgmt, "TableNamePrefix", licenseManagement.TableNamePrefix);
            licenseManagement.TableNameSuffix = MenuSerializer.ReadAttribute(licmgmt, "TableNameSuffix", (projectFileVersion <= 3.3f) ? "License" : "LicenseManagement");
            licenseManagement.ConnectionString = MenuSerializer.ReadAttribute(licmgmt, "ConnString", licenseManagement.ConnectionString);
            licenseManagement.AddToDatabase = MenuSerializer.ReadAttribute(licmgmt, "AddToDatabase", licenseManagement.AddToDatabase);
        }
        
        /// <summary>
        /// An exception from any profile ends the loop, keeping only the profiles already appended.
        /// </summary>
        private XmlNode CreateProfilesNode( XmlDocument cspXML )
		{
			XmlNode profilesNode = cspXML.CreateElement( "Profiles" );
			
			try
			{
				foreach ( Profile myProfileSettings in nextAddress )
				{
					XmlNode profileNode = CreateProfileNode( cspXML, myProfileSettings ) ;
					profilesNode.AppendChild( profileNode );
				}
			}
			catch{}	

			return profilesNode ;
		}

		
		/// <summary>
		/// Writes the fields LoadProfile reads; the serial and get-profile switches are written as
		/// separate attributes, not as EnableUseFromService.
		/// </summary>
		private XmlNode CreateProfileNode( XmlDocument cspXML, Profile profileSettings )
		{
			XmlNode profileNode = cspXML.CreateElement("Profile");

			MenuSerializer.AppendAttribute(profileNode, "Name", profileSettings.name);			
			MenuSerializer.AppendAttribute(profileNode, "EnableWithGetProfile", 
				profileSettings.enableWithGetProfile);
			
			MenuSerializer.AppendAttribute(profileNode, "EnableWithSerials", profileSettings.enableWithSerials);
			MenuSerializer.AppendAttribute(profileNode, "TimeSpanValue", profileSettings.timeSpanValue);
			MenuSerializer.AppendAttribute(profileNode, "TimeSpanUnits", (Int32)profileSettings.timeSpanUnits);
			MenuSerializer.AppendAttribute( profileNode, "SerialValidationMode",
				(Int32)profileSettings.serialValidationMode);
            
			MenuSerializer.AppendAttribute( profileNode, "AddGeneratedLicensesToLicenseManagementTable",
				profileSettings.addGeneratedLicensesToLicenseManagementTable );

			MenuSerializer.AppendAttribute( profileNode, "HasMaxSerialValidations",
				profileSettings.hasMaxSerialValidations );
			MenuSerializer.AppendAttribute( profileNode, "MaxSerialValidations",
				profileSettings.maxSerialValidations );

			MenuSerializer.AppendAttribute( profileNode, "GetLicenseFromProfileReturnsSameLicensePerMachine",
				profileSettings.GetLicenseFromProfileReturnsSameLicensePerMachine );
			// Format "B" writes the Guid hyphenated inside braces.
			MenuSerializer.AppendAttribute( profileNode, "Guid", profileSettings.guid.ToString("B"));
			MenuSerializer.AppendAttribute( profileNode, "ID", profileSettings.id.ToString());

			// FeaturesEx is written only when ExtractQueue does not flag the extended feature
			// bytes.
			if ( ! MenuSerializer.ExtractQueue( profileSettings.licenseSettings.nameInitialized ))
			{	
				MenuSerializer.AppendAttribute( profileNode, "FeaturesEx",
					Convert.ToBase64String(profileSettings.licenseSettings.nameInitialized));
			}

			MenuSerializer.AppendAttribute( profileNode, "NumberOfUsers",
                profileSettings.licenseSettings.wrapperCache );
			
			// DateExpires is saved as ticks.
			MenuSerializer.AppendAttribute(profileNode, "DateExpires", 
				profileSettings.licenseSettings.DateExpires.Ticks );
			MenuSerializer.AppendAttribute(profileNode, "MachineCode", 
				profileSettings.licenseSettings.MachineCode != null ? Convert.ToBase64String(profileSettings.licenseSettings.MachineCode) : string.Empty );
			MenuSerializer.AppendAttribute(profileNode, "LicenseServerMachineCode",
				profileSettings.licenseSettings.LicenseServerMachineCode != null ? Convert.ToBase64String(profileSettings.licenseSettings.LicenseServerMachineCode) : string.Empty);
			
			MenuSerializer.AppendAttribute( profileNode, "ValidAtDesignTime",
				profileSettings.licenseSettings.ValidAtDesignTime );
			MenuSerializer.AppendAttribute( profileNode, "ValidAtRunTime",
				profileSettings.licenseSettings.ValidAtRunTime );
			MenuSerializer.AppendAttribute( profileNode, "HasSeparateRuntimeLicense",
				profileSettings.licenseSettings.HasSeparateRuntimeLicense );
			MenuSerializer.AppendAttribute( profileNode, "ExplicitRunTimeLicenseCode",
				profileSettings.licenseSettings.ExplicitRunTimeLicenseCode );

			MenuSerializer.AppendAttribute( profileNode, "MaxActivations",
				profileSettings.licenseSettings.MaxActivations );
			MenuSerializer.AppendAttribute( profileNode, "ActivationsAreFloating",
				profileSettings.licenseSettings.ActivationsAreFloating );
			MenuSerializer.AppendAttribute( profileNode, "FloatingHeartBeatInterval",
				profileSettings.licenseSettings.FloatingHeartBeatInterval );
			// Splits the lease period into a number and a unit, the inverse of ToTimeSpan in
			// LoadProfile.
			Int32 floatingUserExpiresAfter = 0 ;
			LeasePeriodUnit floatingUserExpiresAfterTimeUnit = 0 ;
			MenuSerializer.FromTimeSpan( out floatingUserExpiresAfter, out floatingUserExpiresAfterTimeUnit,
				profileSettings.licenseSettings.FloatingLeasePeriod );
			MenuSerializer.AppendAttribute( profileNode, "FloatingLeasePeriodValue",
				floatingUserExpiresAfter );
			MenuSerializer.AppendAttribute( profileNode, "FloatingLeasePeriodUnits",
				(Int32) floatingUserExpiresAfterTimeUnit );

			MenuSerializer.AppendAttribute( profileNode, "MaxUsageDays",
				profileSettings.licenseSettings.MaxUsageDays );
			MenuSerializer.AppendAttribute( profileNode, "MaxUniqueUsageDays",
				profileSettings.licenseSettings.MaxUniqueUsageDays );
			MenuSerializer.AppendAttribute( profileNode, "MaxExecutions",
				profileSettings.licenseSettings.MaxExecutions );
			MenuSerializer.AppendAttribute( profileNode, "MaxRuntime",
				profileSettings.licenseSettings.MaxRuntime );
			MenuSerializer.AppendAttribute( profileNode, "MaxCumulativeRuntime", 
				profileSettings.licenseSettings.MaxCumulativeRuntime );
			MenuSerializer.AppendAttribute( profileNode, "MaxInstances",
				profileSettings.licenseSettings.MaxInstances );

			MenuSerializer.AppendAttribute( profileNode, "NotifyServiceOnValidation",
				profileSettings.licenseSettings.NotifyServiceOnValidation );
			MenuSerializer.AppendAttribute( profileNode, "EnableTamperChecking",
				profileSettings.licenseSettings.EnableTamperChecking );

			MenuSerializer.AppendAttribute( profileNode, "HostAssemblyName",
				profileSettings.licenseSettings.FormatToolbar() );
			MenuSerializer.AppendAttribute( profileNode, "PerformHostAssemblyStrongNameVerification",
				profileSettings.licenseSettings.PerformHostAssemblyStrongNameVerification );
			MenuSerializer.AppendAttribute( profileNode, "EnableAntiDebuggerProtection",
				profileSettings.licenseSettings.EnableAntiDebuggerProtection );
			
			// AllowedDomains is written only when non-empty.
			if ( ! String.IsNullOrEmpty( profileSettings.licenseSettings.AllowedDomains ))
			{
				MenuSerializer.AppendAttribute( profileNode, "AllowedDomains",
					profileSettings.licenseSettings.AllowedDomains);
			}

			MenuSerializer.AppendAttribute( profileNode, "HasProfileName",
				profileSettings.licenseSettings.HasProfileName );
			MenuSerializer.AppendAttribute( profileNode, "DetectDateRollback",
				profileSettings.licenseSettings.DetectDateRollback );
			MenuSerializer.AppendAttribute( profileNode, "VerifyLocalTimeWithService",
				profileSettings.licenseSettings.VerifyLocalTimeWithService );
			MenuSerializer.AppendAttribute( profileNode, "PerformCryptoLicensingModuleStrongNameVerification",
				profileSettings.licenseSettings.PerformCryptoLicensingModuleStrongNameVerification );
			MenuSerializer.AppendAttribute( profileNode, "DisallowInRemoteSession",
				profileSettings.licenseSettings.DisallowInRemoteSession );

			// The DataFields element is written only when the profile has any fields.
			if (profileSettings.dataFields.Count > 0)
			{
				XmlNode profileDataFieldsNode = MenuSerializer.AppendElement( profileNode, "DataFields" );
				Dictionary<String, String>.Enumerator dataFieldEnumerator = profileSettings.dataFields.GetEnumerator();
				while (dataFieldEnumerator.MoveNext())
				{
                    KeyValuePair<String, String> kvPair = dataFieldEnumerator.Current;
					XmlNode profileDataFieldNode = MenuSerializer.AppendElement(profileDataFieldsNode, "DataField");
					MenuSerializer.AppendAttribute(profileDataFieldNode, "Name", kvPair.Key);
					MenuSerializer.AppendAttribute(profileDataFieldNode, "Value", kvPair.Value);
				}
			}
            
			return profileNode ;
		}

		/// <summary>
		/// Joins with commas, then trims trailing commas, so trailing empty names are dropped:
		/// names A, B and an empty one give "A,B".
		/// </summary>
		private String JoinFeatureNames()
		{
			String featureDelimStr = String.Empty ;

			StringEnumerator featureNameEnumerator = featureNames.GetEnumerator();
			while ( featureNameEnumerator.MoveNext() )
			{
				String featureName = featureNameEnumerator.Current ;
				featureDelimStr += featureName+"," ;
			}

			featureDelimStr = featureDelimStr.TrimEnd(',') ;
			return featureDelimStr ;
		}

		/// <summary>
		/// Feature numbers are 1-based; a number out of range gives an empty string.
		/// </summary>
		public String GetFeatureName( int featureNumber )
		{
			if (featureNames != null)
			{
				if ( featureNumber >= 1 && featureNumber <= featureNames.Count )
				{
					return featureNames[featureNumber-1] ;
				}
			}

			return "" ;
		}

		/// <summary>
		/// Pads with empty names up to featureNumber: setting feature 5 when 3 names exist adds two
		/// blanks, then sets the fifth. A number below 1 throws from the collection indexer.
		/// </summary>
		public void SetFeatureName( int featureNumber, String featureName )
		{
			if ( featureNames == null )
			{
				featureNames = new StringCollection();
			}

			for ( int i = featureNames.Count ; i < featureNumber ; i++ )
			{
				featureNames.Add( "" );
			}

			featureNames[featureNumber-1] = featureName ;
		}
        
        public string ProjectFilePath
        {
            get
            {
                return projectFilePath;
            }
        }
		
        /// <summary>
        /// Throws when Evaluate returns true. Otherwise, if reasonList is empty and a user data
        /// plugin is active, takes user data from the plugin and sets userDataFromPlugin so
        /// Generate clears it before the next code.
        /// </summary>
        [MethodImpl( MethodImplOptions.PreserveSig )]
		public void InitUserData()
		{
			userDataFromPlugin = false ;

			if ( Evaluate() )
			{
				throw new Exception("Generic RSA Error") ;
			}

			if (string.IsNullOrEmpty(reasonList) && (activeUserDataPlugin != null))
			{
				userDataFromPlugin = true ;
				UserData = activeUserDataPlugin.GetUserData() ;
			}
		}

        /// <summary>
        /// Runs ProcessDatabase at most once per process and returns the cached result on later
        /// calls.
        /// </summary>
        internal static bool Evaluate()
        {
            if (!urlMap)
            {
                urlMap = true;
                childHandler = ProcessDatabase();
            }
            return childHandler;
        }

        /// <summary>
        /// Returns false unless the current thread has data in the named data slot "RSA". In that
        /// case, returns true when either this assembly or the entry assembly fails PublishPackage.
        /// Exceptions give false.
        /// </summary>
        internal static bool ProcessDatabase()
        {
            try
            {
                if (Thread.GetData(Thread.GetNamedDataSlot("RSA")) == null)
                {
                    return false;
                }
                return (!PublishPackage(typeof(CryptoLicenseGenerator).Assembly, lastLog) ||
                        !PublishPackage(Assembly.GetEntryAssembly(), lastLog));
            }
            catch{}
            return false;
        }

        /// <summary>
        /// Returns false when the assembly's public key token does not match b. When it matches, an
        /// assembly with no file on disk passes, and one with a file returns the result of
        /// signature and timestamp verification of that file. Exceptions give false.
        /// </summary>
        internal static bool PublishPackage(Assembly a, byte[] b)
        {
            try
            {
                if (!MenuSerializer.DeleteTemplate(a.GetName().GetPublicKeyToken(), 0, b, 0, b.Length))
                {
                    return false;
                }

                String location = a.Location;
                if (String.IsNullOrEmpty(location) || (!File.Exists(location)))
                {
                    return true;
                }

                return CryptoLicense.VerifySignatureAndTimestamp( location );
            }
            catch
            { }
            return false;
        }
        
		/// <summary>
		/// Casts the ServerSite value to a LicenseFeatures flag and asks the session license
		/// whether it is present.
		/// </summary>
		internal static bool IncreaseFeature( ServerSite feature )
		{
			return ( activeSession.IsFeaturePresent ( (LicenseFeatures)feature, false ) ) ;
		}

		/// <summary>
		/// Feature4 in the session license marks the Sales edition, which cannot create or save
		/// projects.
		/// </summary>
		internal static bool IsEnabledSales()
		{
            return activeSession.IsFeaturePresent(LicenseFeatures.Feature4, false) ;
		}

		internal static bool IsEvaluation()
		{
			return activeSession.IsEvaluationLicense() ;
		}

		internal static bool IsEnabledEval()
		{
			return activeSession.IsEvaluationExpired() ;
		}

        /// <summary>
        /// Features 5, 6 and 7 of the session license let ClearAction switch to each of the three
        /// dictionary variants.
        /// </summary>
        internal static bool ProcessTemplate()
        {
            return activeSession.IsFeaturePresent(LicenseFeatures.Feature5, false);
        }

        internal static bool SaveMethod()
        {
            return activeSession.IsFeaturePresent(LicenseFeatures.Feature6, false);
        }

        internal static bool DetachControl()
        {
            return activeSession.IsFeaturePresent(LicenseFeatures.Feature7, false);
        }

		public int CurrentCodeIndex
		{
			get
			{
				return currentCodeIndex ;
			}
		}

		/// <summary>
		/// True when namesHandle has the rootFont bit; Generate then requires the
		/// Professional-level feature.
		/// </summary>
		internal bool get_LoadDeployment()
		{
            return (namesHandle & ProjectStack.rootFont) != 0;
		}

		/// <summary>
		/// True when namesHandle has the message bit; Generate then requires the Enterprise-level
		/// feature.
		/// </summary>
		internal bool get_TestFile()
		{
            return (namesHandle & ProjectStack.message) != 0;
		}

		/// <summary>
		/// Treats the feature flags as a number. E.g. 16 is above filterAvailable, so it needs the
		/// Professional-level feature; 1024 is also above childVersion, so it needs both features.
		/// </summary>
		private void AllocateAssembly(LicenseFeatures a)
		{
			if ( ! IncreaseFeature( ServerSite.optionsHandle ))
            {
                if (((uint)a) > filterAvailable)
                {
                    throw new Exception("This edition does not support specifying so many features");
                }
            }
			if ( ! IncreaseFeature( ServerSite.userDataPosition ))
            {
                if (((uint)a) > childVersion)
                {
                    throw new Exception("This edition does not support specifying so many features");
                }
            }
		}

		[EditorBrowsable(EditorBrowsableState.Never) ]
		public bool FailInTrialMode
		{
			set
			{
				activeUrl = value ;
			}
			get
			{
				return activeUrl ;
			}
		}
		
		/// <summary>
		/// Runs every edition and subscription check, then produces captionHeader codes, lets
		/// plugins rewrite each one, runs after-generate hooks and records the batch in license
		/// management, and returns the first license code. The finally block resets rootAddress and
		/// UserData whether or not it succeeds, so a caller-set start date applies to one call
		/// only.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public string Generate()
		{
			try
			{
				GenerateOptions();
				
				if (IsEnabledEval())
                {
				    throw new Exception( "Evaluation expired" ) ;
                }

				// Evaluation licenses may generate at most 3 codes per call.
				if ( IsEvaluation() && ( captionHeader > 3 ))
                { 
					throw new Exception(
						"This operation is not supported in the evaluation version" ) ;
                }

				if ( lineSet == default(AssistantScope) )
				{
					if ( ! IncreaseFeature( ServerSite.userDataPosition ))
					{
						throw new Exception( "API is only supported in Enterprise edition" ) ;
					}
				}
                
				// Batch limits: up to 20 codes without the Professional-level feature and up to
				// 200 without the Enterprise-level feature.
				if ( ! IncreaseFeature( ServerSite.optionsHandle ))
				{
					if ( captionHeader > activeTimer )
					{            
						throw new Exception(
							"This edition does not support generating so many keys at once" ) ;
					}
				}
				if ( ! IncreaseFeature( ServerSite.userDataPosition ))
				{
					if ( captionHeader > uriAvailable )
					{            
						throw new Exception(
							"This edition does not support generating so many keys at once" ) ;
					}
				}
				if ( get_LoadDeployment() )
				{
					if ( ! IncreaseFeature( ServerSite.optionsHandle ))
					{
						throw new Exception("Specified license features are only supported in Professional or above edition") ;
					}
				}
                if (get_TestFile())
                {
                    if (!IncreaseFeature(ServerSite.userDataPosition))
                    {
                        throw new Exception("Specified license features are only supported in the Enterprise edition");
                    }
                }
                // Subscription check; IncreaseBitmap always passes under an evaluation license.
                if (!IncreaseBitmap())
                {
                    throw new Exception(String.Format("Your subscription was valid till {0} and has expired. Please renew your subscription or use a build/version of CryptoLicensing released within your subscription period. To evaluate this build/version, click Help menu-->Switch To Evaluation...", SelectProject()));
                }
				// Both the feature flags and, when set, the extended feature bytes are checked
				// against edition limits; more than 2 extended bytes need the Enterprise-level
				// feature.
				AllocateAssembly( lastHandler );
				if ( nameInitialized != null )
				{
					if ( nameInitialized.Length > 2)
					{
						if ( ! IncreaseFeature( ServerSite.userDataPosition ))
						{
							throw new Exception( "This edition does not support specifying so many features" );
						}
					}

					LicenseFeatures features = MenuSerializer.GenerateXmlFile( nameInitialized );
					AllocateAssembly( features );
				}

				// New arrays sized to this batch replace those of any earlier batch.
				licenseCodes = new string[captionHeader];
				processedLicenseCodes = new string[captionHeader];
				serialCodes = new string[captionHeader];
				processedSerialCodes = new string[captionHeader];
				ids = new long[captionHeader];

				// Before-generate hooks run in list order; their exceptions are ignored.
				foreach ( PluginInfo pluginInfo in plugins )
				{
					try
					{
						pluginInfo.GetPlugin().OnBeforeGenerate();
					}
					catch
					{}
				}

				// Without a caller-set start date each code gets DateTime.Now, moved one tick past
				// the previous code's date when the clock has not advanced. E.g. two codes made
				// within the same tick T get T and T+1, so each code in the batch has a distinct
				// date and id.
				bool realStartDate = ( rootAddress != DateTime.MinValue );
				DateTime tempStartDate = DateTime.MinValue;
				for ( int i=0; i<captionHeader; ++i )
				{
					currentCodeIndex = i ;

					if ( ! realStartDate )
					{
						rootAddress = DateTime.Now ;
						if ( rootAddress <= tempStartDate )
						{
							rootAddress = tempStartDate.AddTicks(1);
						}
						tempStartDate = rootAddress;
					}
					optionsSet = null;
					try
					{
						// User data substitution probably needs activation code, 
						// so process before generating activation code.

						InitUserData();
						// Per-code strings are reset so a failure partway leaves no value from the
						// previous code.
						currentLicenseCode = currentProcessedSerialCode = currentSerialCode = currentProcessedLicenseCode = string.Empty;
						currentId = rootAddress.ToFileTime() ;
						// Under an evaluation license each code is marked through
						// set_ViewDeployment(true), or generation fails outright when
						// FailInTrialMode is set.
						if (IsEvaluation())
                        {
							if (activeUrl)
							{
								throw new Exception("Codes cannot be generated in trial mode when FailInTrialMode property is True.");
							}
							set_ViewDeployment(true);
						} 
						else
                        {
							set_ViewDeployment(false);
						}

						// When HasProfileName is set, the active profile's name is stored into
						// lastVersion before the code is built.
						if (HasProfileName)
                        {
							lastVersion = GetActiveProfile().name;
						}

						// The license code comes first, then the serial; both use the same
						// rootAddress.
						currentLicenseCode = GenerateLicenseCode() ;
						if (( currentLicenseCode == null ) || ( currentLicenseCode.Length == 0 ))
						{
							throw new Exception( "Unable to generate a license code" );
						}
						
						licenseCodes[i] = currentLicenseCode ;
					
						currentSerialCode = GenerateSerialCode() ;
						if (( currentSerialCode == null ) || ( currentSerialCode.Length == 0 ))
						{
							throw new Exception( "Unable to generate a serial code" );
						}

						serialCodes[i] = currentSerialCode ;
						// The id equals currentId, the start date as a file time.
						ids[i] = rootAddress.ToFileTime() ;

						currentProcessedLicenseCode = currentLicenseCode ;
						currentProcessedSerialCode = currentSerialCode ;
						// Each plugin sees the output of the previous one: a plugin that returns
						// true with a non-empty string replaces that code for the plugins after
						// it, while empty strings keep the prior value. The array slots are
						// updated before each call so a plugin reading placeholders sees the
						// current state.
						foreach ( PluginInfo pluginInfo in plugins )
						{
							try
							{
								String processedVersionInstance = currentProcessedLicenseCode ;
								String processedSyncObjectID = currentProcessedSerialCode ;

								processedLicenseCodes[i] = currentProcessedLicenseCode ;
								processedSerialCodes[i] = currentProcessedSerialCode ;

								if ( pluginInfo.GetPlugin().ProcessCode( ref processedVersionInstance, ref processedSyncObjectID ))
								{
									if ( ! String.IsNullOrEmpty( processedVersionInstance ))
									{
										currentProcessedLicenseCode = processedVersionInstance;
									}
									if ( ! String.IsNullOrEmpty( processedSyncObjectID ))
									{
										currentProcessedSerialCode = processedSyncObjectID;
									}
								}
							}
							catch {}
						}
						// Final processed values after all plugins, including the case where the
						// last plugin changed them.
						processedLicenseCodes[i] = currentProcessedLicenseCode ;
						processedSerialCodes[i] = currentProcessedSerialCode ;
					}
					finally
					{
						// Plugin-supplied user data is cleared between codes so InitUserData
						// fetches new data for the next one; after the last code the outer finally
						// clears it.
						if ((i < (captionHeader - 1)) && (userDataFromPlugin))
						{
							UserData = String.Empty;
						}
					}
				}
				
				// post-process 
				foreach (PluginInfo pluginInfo in  plugins)
				{
					try
					{
						// Critical plugins run their after-generate hook first; an exception from
						// one empties all four code arrays and is rethrown with the plugin's name.
						// Non-critical plugins run in the next loop, and their failures are
						// ignored.
						if (rootFilter)
						{
							if (pluginInfo.GetPlugin().IsCritical)
							{
								pluginInfo.GetPlugin().OnAfterGenerate();
							}
						}
					}
					catch (Exception exception)
					{
						licenseCodes = processedLicenseCodes = serialCodes = processedSerialCodes = new string[0];
						throw new Exception( pluginInfo.GetPlugin().GetName() + " Plugin: " + exception.Message, exception );
					}
				}
				foreach (PluginInfo pluginInfo in plugins)
				{
					try
					{
                        if (rootFilter)
                        {
                            if (!pluginInfo.GetPlugin().IsCritical)
                            {
                                pluginInfo.GetPlugin().OnAfterGenerate();
                            }
                        }
					}
					catch{}
				}

				// Records the batch in license management before returning; if that throws, the
				// call fails even though the arrays stay filled.
				licenseManagement.AddGeneratedLicensesToDatabase();
				return licenseCodes[0] ;
			}
			finally
			{
				rootAddress = DateTime.MinValue ;
				UserData = String.Empty ;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never) ]
		public Int32 ActiveProfileIndex
		{
			get
			{
				return activeProfileIndex;
			}
		}
		/// <summary>
		/// Serial layout: 8 bytes of the bitwise-inverted start-date file time, 1 byte of profile
		/// id, then half of a hash computed with the SHA1 algorithm id over the date bytes, their
		/// reverse, the key data, the inverted date, the id and the profile Guid. With a 20-byte
		/// digest that half is 10 bytes, matching SerialHashLength.
		/// </summary>
		internal string GenerateSerialCode()
		{
			DateTime StartDate = rootAddress ;
			byte[] startDateBytes = BitConverter.GetBytes( StartDate.ToFileTime());
			byte[] startDateByteReversed = new byte[startDateBytes.Length];
			startDateBytes.CopyTo( startDateByteReversed, 0 );
			Array.Reverse( startDateByteReversed ) ;
            
			byte[] inverseStartDateBytes = new byte[startDateBytes.Length] ;
			for ( int i=0 ; i<inverseStartDateBytes.Length ; ++i )
			{
				inverseStartDateBytes[i] = (byte)~startDateBytes[i] ;
			}			
			
			Profile tempProfile;
			// An activeProfileIndex out of range falls back to the first profile.
			if ( ( activeProfileIndex < 0 ) || ( activeProfileIndex >= nextAddress.Count ))
			{
				tempProfile = nextAddress[0] ;
			}
			else
			{
				tempProfile = nextAddress[activeProfileIndex] ;
			}

			byte[] indexBytes = new byte[1] ;
			// The profile id is cast to its low byte.
			indexBytes[0] = (byte)tempProfile.id ;

			byte[] profileGuid = tempProfile.guid.ToByteArray();

		    byte[] data = BuilderStream.DisconnectGroup(new byte[][] { startDateBytes, startDateByteReversed, dataHeader, inverseStartDateBytes, indexBytes, profileGuid }, ProcessList.CALG_SHA1);
			
			byte[] collector = new byte[data.Length/2];
			// Every other byte of the hash is kept, starting at index 0 or 1 by the parity of the
			// first byte. E.g. a hash starting with 7 (odd) keeps bytes 1, 3, 5 and so on up to
			// 19.
			Int32 start = ( data[0] % 2 );
			for ( int i=0 ; i<data.Length/2 ; ++i)
			{
				collector[i] = data[ i*2 + start ];
			}

			// Joins date, id and hash bytes, encodes them, then inserts dashes every
			// serialGroupingCount characters, with padding when addPaddingToSerial is set.
			return MenuSerializer.RemoveConnection( MenuSerializer.IncreaseComponent(MenuSerializer.UncheckRegistry( new byte[][] {inverseStartDateBytes, indexBytes, collector})), "-", serialGroupingCount, addPaddingToSerial);
		}

		/// <summary>
		/// Reverses GenerateSerialCode: strips "Z" and dashes, decodes, recovers the start date and
		/// profile id, recomputes the hash and compares its 10 bytes at offset 9. On success it
		/// applies the matching profile, sets profile and returns the start date as a file time.
		/// CryptographicExceptions (unknown profile, mismatch, profile not enabled for serials)
		/// reach the caller; other failures return 0.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Int64 ValidateSerial(String serial, ref Profile profile )
		{	
			Int64 startTime = 0 ;
			try
			{
				serial = serial.Replace("Z", String.Empty );

				// The last character must be one of the first four characters of
				// MenuSerializer.userDataPosition; otherwise 0 is returned before decoding.
				int checkIndex = MenuSerializer.userDataPosition.IndexOf( serial[serial.Length - 1] );
				if ((checkIndex < 0) || (checkIndex > 3))
				{
					return startTime;
				}

				serial = serial.Replace("-", String.Empty);

				byte[] serialBytes = MenuSerializer.OpenVector(serial);
				// a1 holds the stored inverted date; inverting it gives b1, the original date
				// bytes, and a2 is b1 reversed. Together they rebuild the hash inputs of
				// GenerateSerialCode in the same order.
				byte[] a1 = new byte[8];

                System.Buffer.BlockCopy(serialBytes, 0, a1, 0, 8);
				byte[] b1 = new byte[a1.Length];
				for ( int i=0 ; i<b1.Length ; ++i )
				{
					b1[i] = ( byte )~a1[i]; 
				}

				byte[] a2 = new byte[b1.Length];
				b1.CopyTo( a2, 0 );
				Array.Reverse( a2 );

				byte[] index = new byte[1];
				index[0] = serialBytes[8];
				Profile matchingProfile = GetProfileFromId( index[0] );
				
				if (matchingProfile == null)
				{
					throw new System.Security.Cryptography.CryptographicException( "The profile against which this serial was generated cannot be found.");
				}

				byte[] profileGuid = matchingProfile.guid.ToByteArray();

				byte[] arrayToMatch = BuilderStream.DisconnectGroup(new byte[][] { b1, a2, dataHeader, a1, index, profileGuid }, ProcessList.CALG_SHA1);

				byte[] collection = new byte[arrayToMatch.Length/2];
				Int32 start = arrayToMatch[0] % 2;
				for ( int i=0 ; i<arrayToMatch.Length/2 ; ++i)
				{
					collection[i] = arrayToMatch[ i*2 + start ];
				}

				// Compares the recomputed half-hash with the 10 serial bytes after the date and
				// id.
				if (MenuSerializer.DeleteTemplate( collection, 0, serialBytes, 9, SerialHashLength))
				{
					if (! matchingProfile.enableWithSerials)
					{
						throw new System.Security.Cryptography.CryptographicException( "The profile against which this serial was generated is not enabled to work in the license service. Enable it via the Profile Settings dialog in the CryptoLicense Generator App.");
					}
					// Applying the profile copies its settings into this object and makes it
					// active.
					ApplyProfile( matchingProfile );

					// Returns the original start date as a file time, read from the re-inverted
					// bytes.
					startTime = BitConverter.ToInt64( b1, 0);

					profile = matchingProfile ;
				}
				else
				{
					throw new System.Security.Cryptography.CryptographicException( "The profile against which this serial was generated cannot be found.");
				}
			}
			catch ( System.Security.Cryptography.CryptographicException cryptoEx )
			{
				throw cryptoEx ;
			}
			catch {}
            
			return startTime ;
		}
		
		/// <summary>
		/// Exact, case-sensitive name match; the first match wins.
		/// </summary>
		public Profile GetProfileFromName( String name )
		{
			foreach ( Profile myProfileSettings in nextAddress )
			{
				if (myProfileSettings.name == name)
				{
					return myProfileSettings;
				}
			}
			
			return null ;
		}
		
		/// <summary>
		/// False both for an unknown name and for a profile not enabled for get-profile use.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never) ]
		public bool IsProfileEnabledWithGetProfile( String profileName )
		{
			Profile profileSettings = GetProfileFromName( profileName );
			if ( profileSettings == null )
			{
				return false ;
			}

			return IsEnabledWithGetProfile( profileSettings ) ;
		}

		internal bool IsEnabledWithGetProfile( Profile profileSettings )
		{
			return profileSettings.enableWithGetProfile ;
		}

		/// <summary>
		/// Null when no profile has been applied or the index is out of range.
		/// </summary>
		public Profile GetActiveProfile()
		{
			try
			{
				if ( ( activeProfileIndex < 0 ) || ( activeProfileIndex >= nextAddress.Count ))
				{
					return null ;
				}

				return nextAddress[activeProfileIndex];
			}
			catch{}
			return null ;
		}

		/// <summary>
		/// Returns false for an unknown name; otherwise applies that profile.
		/// </summary>
		public bool SetActiveProfile( String profileName )
		{
			Profile profileSettings = GetProfileFromName( profileName );
			if ( profileSettings == null )
			{
				return false ;
			}		

			ApplyProfile( profileSettings );
            return true;
		}

		/// <summary>
		/// Duplicate names throw. The id is the lowest free one, or -1 when all 255 are used.
		/// </summary>
		public Profile AddNewProfile( String name )
		{
			if ( GetProfileFromName( name ) != null )
			{
				throw new InvalidOperationException( "A profile with the same name already exists." );
			}

			Profile res = new Profile(name);
			res.id = GetUnusedProfileId();
			nextAddress.Add( res );
			return res;
		}

		/// <summary>
		/// The reverse of ApplyProfile: this object's license settings and the "Data Fields"
		/// plugin's profile-saved values go into p.
		/// </summary>
		public void CopySettingsToProfile( Profile p )
		{
			p.licenseSettings.CopyLicenseSettingsFrom( this ) ;
			CopyDataFieldsToProfile( p ); 
		}

		/// <summary>
		/// Only properties marked saveInProfile and with a non-null value are stored, as strings.
		/// Existing data fields are cleared only when the "Data Fields" plugin exists.
		/// </summary>
		internal void CopyDataFieldsToProfile( Profile p )
		{
			PropertiesPlugin licenseeDetails = GetUserDataPluginFromName( "Data Fields" ) as PropertiesPlugin;
			if ( licenseeDetails != null )
			{
				p.dataFields.Clear();
				foreach ( Property prop in licenseeDetails.properties )
				{
					if (prop.saveInProfile && prop.currentValue != null )
					{
						p.dataFields[prop.name] = prop.currentValue.ToString() ;
					}
				}
			}
		}

		/// <summary>
		/// Profiles not in nextAddress are ignored. Copies the settings, recomputes the expiry from
		/// now for a relative time span, resets profile-saved data fields to their defaults, fills
		/// in the profile's values, refreshes any editor, and records the index last.
		/// </summary>
		internal void ApplyProfile( Profile profileSettings )
		{
            // Update the "current" profile.
			
			Int32 index = nextAddress.IndexOf(profileSettings);
            if (index == -1)
            {
                return;
            }

			CopyLicenseSettingsFrom( profileSettings.licenseSettings );

			// Only when the profile has a positive time span and an expiry date. E.g. 3 with
			// Months sets rootOutput to three months from now, replacing the absolute date just
			// copied.
			if (profileSettings.timeSpanValue > 0)
			{
				if (profileSettings.licenseSettings.HasDateExpires)
				{
                    if (profileSettings.timeSpanUnits == ExpiryTimeSpanUnit.Days)
                    {
                        rootOutput = DateTime.Now.AddDays(profileSettings.timeSpanValue);
                    }
                    if (profileSettings.timeSpanUnits == ExpiryTimeSpanUnit.Months)
                    {
						rootOutput = DateTime.Now.AddMonths(profileSettings.timeSpanValue);
					}
                    if (profileSettings.timeSpanUnits == ExpiryTimeSpanUnit.Years)
                    {
						rootOutput = DateTime.Now.AddYears(profileSettings.timeSpanValue);
					}
				}
			}

			// Update licensee details.
			PropertiesPlugin licenseeDetails = GetUserDataPluginFromName( "Data Fields" ) as PropertiesPlugin;
			if ( licenseeDetails != null)
			{
				// Fields saved in profiles go back to their defaults first, so values from a
				// previously applied profile do not remain.
				foreach ( Property prop in licenseeDetails.properties )
				{
					if (prop.saveInProfile)
						prop.SetValue(prop.GetDefaultValue().ToString());
				}

				// Data field names not found among the plugin's properties are ignored.
				foreach ( KeyValuePair<String, String> kvPair in profileSettings.dataFields)
				{
					Property prop = licenseeDetails.GetPropertyByName( kvPair.Key );
					if (prop != null)
						prop.SetValue( kvPair.Value ) ;
				}
                if ((licenseeDetails.propertiesEditor != null) && (licenseeDetails.propertiesEditor.fields != null))
                {
                    licenseeDetails.propertiesEditor.fields.LoadRows();
                }
                if (licenseeDetails.propertiesEditor != null)
                {
                    licenseeDetails.propertiesEditor.RefreshUserData() ;
                }
			}

			activeProfileIndex = index ;	
		}

        protected override void Dispose(bool disposing)
        {

        }
		/// <summary>
		/// Builds the license code from the machine key data of PublishWindow and a hash from
		/// PublishDirectory over dataHeader. When CopyToolbox reports 64 for the key data, the
		/// grouped format with serialGroupingCount and padding is used; otherwise AddStore is used.
		/// </summary>
		internal string GenerateLicenseCode()
		{			
			byte[] machineKey = PublishWindow() ;

			byte[] hash = BuilderStream.PublishDirectory( dataHeader, machineKey ) ;

			if ( BuilderStream.CopyToolbox(dataHeader) == 64 )
			{
				return BuilderStream.BuildStore( machineKey, hash, serialGroupingCount, addPaddingToSerial );
			}
			else
			{
				return BuilderStream.AddStore( machineKey, hash );
			}
		}

		/// <summary>
		/// Values of 0 or below are ignored, keeping the previous count.
		/// </summary>
		public Int32 CodesToGenerate
		{
			get
			{
				return captionHeader;
			}
			set
			{
				if ( value <= 0 )
				{
					return ;
				}
				captionHeader = value;
			}
		}

		/// <summary>
		/// All four code arrays share one empty array, and ids becomes empty, so placeholders for
		/// codes have nothing to read until the next Generate.
		/// </summary>
		private void ResetCodesAndPlaceholders()
		{			
			licenseCodes = processedLicenseCodes = serialCodes = processedSerialCodes = new string[0];
			ids = new long[0] ;

            RegisterPlaceholders();
		}

		/// <summary>
		/// These properties return the live arrays of the last batch, not copies.
		/// </summary>
		public long[] IDs
		{
			get
			{
				return ids ;
			}
		}

		public string[] LicenseCodes
		{
			get
			{
				return licenseCodes ;
			}
		}

		public string[] ProcessedLicenseCodes
		{
			get
			{
				return processedLicenseCodes;
			}
		}

		public string[] SerialCodes
		{
			get
			{
				return serialCodes ;
			}
		}

		public string[] ProcessedSerialCodes
		{
			get
			{
				return processedSerialCodes ;
			}
		}

        /// <summary>
        /// Joins each item's ToString with sep between items; a null item throws.
        /// </summary>
        internal string JoinItems(IEnumerable mArray, String sep)
		{
			String rs = String.Empty ;

            foreach (Object obj in mArray)
            {
                rs += ((rs.Length > 0) ? sep : String.Empty) + obj.ToString();
            }
            return rs;
		}

		/// <summary>
		/// One processed code per line, separated by CRLF, with no trailing line break.
		/// </summary>
		internal string GetProcessedLicenseCodesText()
		{
			String lstr = String.Empty ;

			foreach ( String res in processedLicenseCodes )
			{
				lstr += ((lstr.Length > 0) ? "\r\n" : String.Empty) + res;
			}

			return lstr ;
		}

		/// <summary>
		/// One raw license code per line, separated by CRLF.
		/// </summary>
		internal string GetLicenseCodesText()
		{
			String lstr = String.Empty ;

			foreach ( String lac in licenseCodes )
			{
				lstr += ((lstr.Length > 0) ? "\r\n" : String.Empty)  + lac;
			}

			return lstr ;
		}

		/// <summary>
		/// The live profile list; adding directly skips the duplicate-name check and id assignment
		/// in AddNewProfile.
		/// </summary>
		public List<Profile> Profiles
		{
			get
			{
				return nextAddress ;
			}
		}  
        
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void SetUserDataPlugin(CryptoLicenseGeneratorUserDataPlugin plugin)
		{
			activeUserDataPlugin = plugin ;
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public CryptoLicenseGeneratorUserDataPlugin GetActiveUserDataPlugin()
		{
			return activeUserDataPlugin ;
		}

        /// <summary>
        /// Creates activeSession for the dictionary variant CryptoLicense reports, with a
        /// validation key chosen by whether Function.namesSet is null. A non-null o becomes its
        /// license code; otherwise the stored license is loaded, and the placeholder code is used
        /// when that load fails or rootFilter is false.
        /// </summary>
        internal static void CloneBookmark(string o)
        {
            string publicKey64 = null;
            string state = null;

            if (CryptoLicense.IsPrimaryDictionary())
            {
                if (Function.namesSet == null)
                {
                    publicKey64 = "AMAAMAC1Upw9cAUbZkD4bc6PTLclomdzaZcN78q7t0Xre6ncZgpd3Bm5vAeR0j8Gs1Voa/kDAAEAAQ==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
                else
                {
                    publicKey64 = "AMAAMACIAQ3oiLcmpvUt2i7ygNAZrSrZ//21S/blHf36N3o0dIzlXFki5leH/h3wk7iwv0MDAAEAAQ==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
            }
            else if (CryptoLicense.IsSecondaryDictionary())
            {
                if (Function.namesSet == null)
                {
                    publicKey64 = "/z//z/9YOYJfwKmRuM8ZZeiCHxNPufm/aVU+dhdkWRhY+hnU4e5ds0aLcej6kVeS/QKIzEb8//7//g==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
                else
                {
                    publicKey64 = "/z//z/9a2LeIH23zQi837pf3FF/p9xyxN6BMPpY/VDoOlhfbvHkud/o3Ot0a5U9vJwtwP2T8//7//g==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
            }
            else if (CryptoLicense.IsTertiaryDictionary())
            {
                if (Function.namesSet == null)
                {
                    publicKey64 = "AQABAAOFPiTmIpMooff4WPLyiUfXhwWxN3r8oc/8qzyIViqv/M3CTGzFQYqGevbbAd2NvaIAMADAAA==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
                else
                {
                    publicKey64 = "AQABAAONCG+u9XYjZV5P0Z45x0ZPGlJqeAYR3C0kKC4R+Ccwy2UVHwsaWL35bFXuRwHG7tQAMADAAA==";
                    state = "DEFAULT_LICENSE_CODE_PLACEHOLDER";
                }
            }

            activeSession = new ActionInvoker(LicenseStorageMode.ToRegistry, publicKey64);
            if ( o != null  )
            {
                activeSession.LicenseCode = o;
            }
            else if (!rootFilter || !activeSession.Load())
            {
                activeSession.LicenseCode = state;
            }
        }

        /// <summary>
        /// Removes the stored license and rebuilds activeSession, which then uses the placeholder
        /// code unless a stored license still loads.
        /// </summary>
        internal static void IncreaseAssistant()
        {
            bool deleted = activeSession.Remove();
            CloneBookmark(null);
        }

        /// <summary>
        /// Builds a display string from the Name and Company fields of the session license user
        /// data (split on "#"), skipping empty values and any containing "@". E.g. Name "N1" and
        /// Company "C@1" give "N1". Failures give an empty string.
        /// </summary>
        internal static string ClearComponent()
        {
            Dictionary<String, String> data = null;
            String nm, co;

            try
            {
                data = activeSession.ParseUserData("#");
                nm = data.ContainsKey("Name") ? data["Name"] : null;
                co = data.ContainsKey("Company") ? data["Company"] : null;
                string[] parts = new string[] { nm, co };
                string lstr = "";
                foreach (String comma in parts)
                {
                    if (comma != null && comma.Length > 0)
                    {
                        if (! comma.Contains("@"))
                        {
                            lstr += comma + ",";
                        }
                    }
                }
                String res = lstr.TrimEnd(',');
                return res ;
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Subscription end date from the session license user data, parsed with the invariant
        /// culture; DateTime.MinValue when absent or unparsable.
        /// </summary>
        internal static DateTime CloseLine()
        {
            try
            {
                Dictionary<String, String> data = activeSession.ParseUserData("#");
                if (data.ContainsKey(versionToken))
                {
                    DateTime validTill = DateTime.ParseExact(data[versionToken],"dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    return validTill;
                }
            }
            catch {}
            return DateTime.MinValue;
        }

        /// <summary>
        /// The same end date formatted as dd-MMM-yyyy for the expiry message in Generate.
        /// </summary>
        internal static String SelectProject()
        {
            return (CloseLine().ToString("dd-MMM-yyyy"));
        }

        /// <summary>
        /// True under evaluation. Otherwise true only when the subscription end date is on or after
        /// a fixed date parsed from a yyMMdd string, so a missing end date (MinValue) fails.
        /// Parsing errors give false.
        /// </summary>
        internal static bool IncreaseBitmap()
        {
            try
            {
                if (IsEvaluation())
                {
                    return true;
                }
                DateTime releaseDate = DateTime.ParseExact("200731", "yyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                return (releaseDate <= CloseLine());
            }
            catch {}
            return false ;
        }

        /// <summary>
        /// Reloads the session license from storage.
        /// </summary>
        private void FreeStream()
        {
            bool loaded = activeSession.Load();
        }

        /// <summary>
        /// Ignores null, empty and the literal %%licensecode%% token; any other code rebuilds
        /// activeSession with that code.
        /// </summary>
        [MethodImpl( MethodImplOptions.PreserveSig )]
        public void SetLicenseCode(String licenseCode)
        {
            if ((licenseCode == null) || (licenseCode.Length == 0) ||
                (licenseCode == "%%licensecode%%"))
            {
                return;
            }
            CloneBookmark(licenseCode);
        }
        
		/// <summary>
		/// The license validates against this project's validation key and carries the project's
		/// service URL and settings file path.
		/// </summary>
		internal CryptoLicense CreateLicenseFromCode(String licenseCode)
		{
            String validationKey = GetValidationKey();
            CryptoLicense license = new CryptoLicense(licenseCode, validationKey);
            license.LicenseServiceURL = lastQuery;
            license.LicenseServiceSettingsFilePath = LicenseServiceSettingsFilePath;

			return license;
		}

        /// <summary>
        /// With a handler attached, its return value is used (the last handler's, when several are
        /// combined); otherwise a plain CryptoLicense.
        /// </summary>
        internal CryptoLicense NewLicenseInstance()
        {
            if (createLicenseInstanceHandler != null)
            {
                return createLicenseInstanceHandler();
            }
            return new CryptoLicense();
        }

        /// <summary>
        /// Add and remove retry CompareExchange until no other thread changed the field between
        /// reading and writing it.
        /// </summary>
        public event CreateLicenseInstanceHandler CreateLicenseInstance
        {
            add
            {
                CreateLicenseInstanceHandler createHandler = createLicenseInstanceHandler;
                CreateLicenseInstanceHandler prevHandler;
                do
                {
                    prevHandler = createHandler;
                    CreateLicenseInstanceHandler newHandler = (CreateLicenseInstanceHandler)Delegate.Combine(prevHandler, value);
                    createHandler = Interlocked.CompareExchange<CreateLicenseInstanceHandler>(ref createLicenseInstanceHandler, newHandler, prevHandler);
                }
                while (createHandler != prevHandler);

            }
            remove
            {
                CreateLicenseInstanceHandler createHandler = createLicenseInstanceHandler;
                CreateLicenseInstanceHandler prevHandler;
                do
                {
                    prevHandler = createHandler;
                    CreateLicenseInstanceHandler newHandler = (CreateLicenseInstanceHandler)Delegate.Remove(prevHandler, value);
                    createHandler = Interlocked.CompareExchange<CreateLicenseInstanceHandler>(ref createLicenseInstanceHandler, newHandler, prevHandler);
                }
                while (createHandler != prevHandler);
            }
        }

        [MethodImpl( MethodImplOptions.PreserveSig )]
        public String GetValidationKey()
        {
            return GetValidationKeyForDictionary(optionsHandle);
        }

        /// <summary>
        /// Takes the public key from dataHeader and transforms it by variant: unchanged, passed
        /// through CleanBookmark, or byte-reversed; then base64.
        /// </summary>
        internal string GetValidationKeyForDictionary( FileDictionary fileVersion )
        {
            byte[] modulus = BuilderStream.GetPublicKey( dataHeader );
            if (fileVersion == FileDictionary.namesSet)
            {
            }
            else if (fileVersion == FileDictionary.optionsHandle)
            {
                MenuSerializer.CleanBookmark(modulus);
            }
            else if (fileVersion == FileDictionary.userDataPosition)
            {
                Array.Reverse(modulus);
            }
            return Convert.ToBase64String(modulus);
        }

		/// <summary>
		/// Switches optionsHandle to the variant only when CryptoLicense reports that variant or
		/// the session license has the matching feature (5, 6 or 7); returns whether it switched.
		/// </summary>
		private bool ClearAction(FileDictionary fileVersion)
		{
            if (fileVersion == FileDictionary.namesSet)
			{
				if (CryptoLicense.IsPrimaryDictionary() || ProcessTemplate())
                {
					optionsHandle = fileVersion;
					return true;
				}
			}
            else if (fileVersion == FileDictionary.optionsHandle)
			{
				if (CryptoLicense.IsSecondaryDictionary() || SaveMethod())
				{
					optionsHandle = fileVersion;
					return true;
				}
            }
            else if (fileVersion == FileDictionary.userDataPosition)
            {
				if (CryptoLicense.IsTertiaryDictionary() || DetachControl())
                {
					optionsHandle = fileVersion;
					return true;
				}
			}
			return false ;
		}

		/// <summary>
		/// Replaces every registered keyword found in str with the output of its delegate.
		/// </summary>
		public string ReplacePlaceholders( string str )
		{
			return placeholderReplacements.GetReplacedString( str );
        }

        /// <summary>
        /// Code keywords index their arrays with currentCodeIndex, so they give values only during
        /// or after a Generate batch; before any Generate the index is -1 and the arrays are empty.
        /// </summary>
        internal void RegisterPlaceholders()
        {
			placeholderReplacements.SetReplacement( "licensecode", new ReplacementDelegate( (str) => licenseCodes[currentCodeIndex] ));			
			placeholderReplacements.SetReplacement( "processedlicensecode", new ReplacementDelegate( ( str ) => processedLicenseCodes[currentCodeIndex] ));
			placeholderReplacements.SetReplacement( "serialcode", new ReplacementDelegate( ( str ) => serialCodes[currentCodeIndex] ));
			placeholderReplacements.SetReplacement( "processedserialcode", new ReplacementDelegate( ( str ) => processedSerialCodes[currentCodeIndex] ));
			placeholderReplacements.SetReplacement( "id", new ReplacementDelegate( ( str ) => ids[currentCodeIndex].ToString() ));
			placeholderReplacements.SetReplacement( "index", new ReplacementDelegate( ( str ) => currentCodeIndex.ToString() ));			
			// Folder of the project file, or empty when the project was never saved or loaded from
			// a path, or the path is invalid.
			placeholderReplacements.SetReplacement( "projectfolder", new ReplacementDelegate( ( str ) =>
				{
					if (String.IsNullOrEmpty(projectFilePath))
					{
						return String.Empty ;
					}

					try
					{
						return Path.GetDirectoryName(projectFilePath);
					}
					catch
					{}
					return String.Empty ;
				}));

			// The current user data text, which may come from the user data plugin during
			// Generate.
			placeholderReplacements.SetReplacement( "userdata", new ReplacementDelegate( ( str ) => reasonList ));			

			// The active profile's ToString, or empty when no profile is applied.
			placeholderReplacements.SetReplacement( "profilename", new ReplacementDelegate( ( str ) =>
				{
					if ( ( activeProfileIndex < 0 ) || ( activeProfileIndex >= nextAddress.Count ))
					{
						return String.Empty ;
					}

					return nextAddress[activeProfileIndex].ToString();
				}));

			placeholderReplacements.SetReplacement( "projectname", new ReplacementDelegate( ( str ) => projectName ));
			// Name of the key selected by activeKeyIndex.
			placeholderReplacements.SetReplacement( "keyname", new ReplacementDelegate( ( str ) => keys[activeKeyIndex].Name ));
			placeholderReplacements.SetReplacement( "numlicenses", new ReplacementDelegate( ( str ) => wrapperCache.ToString() ));
			
			placeholderReplacements.SetReplacement( "date", new ReplacementDelegate( DatePlaceholder ));

			placeholderReplacements.SetReplacement( "dateexpires", new ReplacementDelegate( DateExpiresPlaceholder ));

			// Looks up the property named by the placeholder argument in the active user data
			// plugin when it is a PropertiesPlugin. A missing plugin, property or value gives an
			// empty string.
			placeholderReplacements.SetReplacement( "df", new ReplacementDelegate( ( str  ) =>
				{
					try
					{
						PropertiesPlugin licenseeDetails = activeUserDataPlugin as PropertiesPlugin;
						if ( licenseeDetails != null)
						{
							Property prop = licenseeDetails.GetPropertyByName( str ) ;
							if (prop != null)
							{
								if ( prop.Value != null )
								{
									return prop.Value.ToString() ;
								}
							}
						}
					}
					catch {}

					return String.Empty ;
				}));

			placeholderReplacements.SetReplacement( "list", new ReplacementDelegate( ListPlaceholder ));
			placeholderReplacements.SetReplacement( "featurechecked", new ReplacementDelegate( FeatureCheckedPlaceholder ));
			placeholderReplacements.SetReplacement( "featurename", new ReplacementDelegate( FeatureNamePlaceholder ));
			placeholderReplacements.SetReplacement( "detectdaterollback", new ReplacementDelegate( DetectDateRollbackPlaceholder ));
			placeholderReplacements.SetReplacement( "enableantidebuggerprotection", new ReplacementDelegate( EnableAntiDebuggerProtectionPlaceholder ));
			placeholderReplacements.SetReplacement( "maxusagedays", new ReplacementDelegate( MaxUsageDaysPlaceholder ));
			placeholderReplacements.SetReplacement( "maxuniqueusagedays", new ReplacementDelegate( MaxUniqueUsageDaysPlaceholder ));
			placeholderReplacements.SetReplacement( "maxruntime", new ReplacementDelegate( MaxRuntimePlaceholder ));
			placeholderReplacements.SetReplacement( "maxcumulativeruntime", new ReplacementDelegate( MaxCumulativeRuntimePlaceholder ));
			placeholderReplacements.SetReplacement( "maxinstances", new ReplacementDelegate( MaxInstancesPlaceholder ));
			placeholderReplacements.SetReplacement( "maxexecutions", new ReplacementDelegate( MaxExecutionsPlaceholder ));
			placeholderReplacements.SetReplacement( "maxactivations", new ReplacementDelegate( MaxActivationsPlaceholder ));
			placeholderReplacements.SetReplacement( "activationsarefloating", new ReplacementDelegate( ActivationsAreFloatingPlaceholder ));
			placeholderReplacements.SetReplacement( "floatingleaseperiod", new ReplacementDelegate( FloatingLeasePeriodPlaceholder ));
			placeholderReplacements.SetReplacement( "floatingheartbeatinterval", new ReplacementDelegate( FloatingHeartBeatIntervalPlaceholder ));
			placeholderReplacements.SetReplacement( "machinecode", new ReplacementDelegate( MachineCodePlaceholder ));
			placeholderReplacements.SetReplacement( "notifyserviceonvalidation", new ReplacementDelegate( NotifyServiceOnValidationPlaceholder ));
			placeholderReplacements.SetReplacement( "verifylocaltimewithservice", new ReplacementDelegate( VerifyLocalTimeWithServicePlaceholder ));
			placeholderReplacements.SetReplacement( "validatdesigntime", new ReplacementDelegate( ValidAtDesignTimePlaceholder ));
			placeholderReplacements.SetReplacement( "validatruntime", new ReplacementDelegate( ValidAtRunTimePlaceholder ));
			placeholderReplacements.SetReplacement( "hasseparateruntimelicense", new ReplacementDelegate( HasSeparateRuntimeLicensePlaceholder ));
			placeholderReplacements.SetReplacement( "explicittuntimelicensecode", new ReplacementDelegate( ExplicitRunTimeLicenseCodePlaceholder ));
			placeholderReplacements.SetReplacement( "alloweddomains", new ReplacementDelegate( AllowedDomainsPlaceholder ));
			placeholderReplacements.SetReplacement( "verifycryptolicensingmodule", new ReplacementDelegate( VerifyCryptoLicensingModulePlaceholder ));
			placeholderReplacements.SetReplacement( "disallowinremotesession", new ReplacementDelegate( DisallowInRemoteSessionPlaceholder ));
        }

		/// <summary>
		/// An empty argument gives the short date "d"; any other argument is used as a .NET date
		/// format string in the current culture.
		/// </summary>
		internal string DatePlaceholder( String str )
		{
			if ( String.IsNullOrEmpty(str) )
			{
				return DateTime.Now.ToString( "d" );
			}
			return DateTime.Now.ToString( str );
		}

		/// <summary>
		/// Argument is a comma-separated list of keywords; output has one line per code.
		/// </summary>
		internal string ListPlaceholder( String str )
		{
			return ExpandPlaceholderList( str, "," );
		}

		/// <summary>
		/// For each code in the batch, looks up each listed keyword and writes the values joined by
		/// sep, ending each code's line with CRLF. E.g. "serialcode,id" over 2 codes gives two
		/// lines, each serial followed by its id. currentCodeIndex is moved through the batch and
		/// restored in the finally block.
		/// </summary>
		internal string ExpandPlaceholderList( String arrayList, String sep )
		{
			int index = currentCodeIndex ;
			try
			{
				String[] list = arrayList.Split(',');
				StringBuilder stringBuilder = new StringBuilder();
				for ( int i=0 ; i<licenseCodes.Length ; ++i )
				{
					currentCodeIndex = i ;
					for ( int j=0 ; j<list.Length ; ++j )
					{
						string value;
						placeholderReplacements.TryGetKeywordValue( list[j], out value );
						stringBuilder.Append(value).Append(( j==(list.Length-1) ? "\r\n" : sep ));
					}
				}
				return stringBuilder.ToString();
			}
			finally
			{
				currentCodeIndex = index;
			}
		}

		/// <summary>
		/// Boolean placeholders pass their argument to FormatBool as the output style.
		/// </summary>
		internal string DetectDateRollbackPlaceholder( String str )
		{
			return FormatBool( DetectDateRollback, str );
		}

		internal string EnableAntiDebuggerProtectionPlaceholder( String str )
		{
			return FormatBool( EnableAntiDebuggerProtection, str );
		}

		/// <summary>
		/// The numeric placeholders below print an inherited field with ToString and ignore their
		/// argument.
		/// </summary>
		internal string MaxUsageDaysPlaceholder( String str )
		{
			return parentUrl.ToString();
		}

		internal string MaxUniqueUsageDaysPlaceholder( String str )
		{
			return logAvailable.ToString();
		}

		internal string MaxRuntimePlaceholder( String str )
		{
			return lineList.ToString();
		}

		internal string MaxCumulativeRuntimePlaceholder( String str )
		{
			return keywordsInitialized.ToString();
		}

		internal string MaxInstancesPlaceholder( String str )
		{
			return containerToken.ToString();
		}

		internal string MaxExecutionsPlaceholder( String str )
		{
			return filterInitialized.ToString();
		}

		internal string MaxActivationsPlaceholder( String str )
		{
			return fontCollection.ToString();
		}

		internal string ActivationsAreFloatingPlaceholder( String str )
		{
			return FormatBool( ActivationsAreFloating, str );
		}

		internal string FloatingLeasePeriodPlaceholder( String str )
		{
			return captionAvailable.ToString();
		}

		internal string FloatingHeartBeatIntervalPlaceholder( String str )
		{
			return timerInstance.ToString();
		}

		/// <summary>
		/// Machine code text as given by MachineCodeAsString.
		/// </summary>
		internal string MachineCodePlaceholder( String str )
		{
			return MachineCodeAsString;
		}

		internal string NotifyServiceOnValidationPlaceholder( String str )
		{
			return FormatBool( NotifyServiceOnValidation, str );
		}

		internal string VerifyLocalTimeWithServicePlaceholder( String str )
		{
			return FormatBool( VerifyLocalTimeWithService, str );
		}

		internal string AllowedDomainsPlaceholder( String str )
		{
			return namesInstance;
		}

		internal string VerifyCryptoLicensingModulePlaceholder( String str )
		{
			return FormatBool( PerformCryptoLicensingModuleStrongNameVerification, str );
		}

		internal string DisallowInRemoteSessionPlaceholder( String str )
		{
			return FormatBool( DisallowInRemoteSession, str );
		}

		internal string ValidAtDesignTimePlaceholder( String str )
		{
			return FormatBool( ValidAtDesignTime, str );
		}

		internal string ValidAtRunTimePlaceholder( String str )
		{
			return FormatBool( ValidAtRunTime, str );
		}

		internal string HasSeparateRuntimeLicensePlaceholder( String str )
		{
			return FormatBool( HasSeparateRuntimeLicense, str );
		}

		internal string ExplicitRunTimeLicenseCodePlaceholder( String str )
		{
			return ExplicitRunTimeLicenseCode;
		}

		/// <summary>
		/// "yn" gives Yes or No; any other style gives True or False.
		/// </summary>
		private string FormatBool( Boolean val, String vType )
        {
			if (vType == "yn")
			{
				return (val ? "Yes" : "No");
			}
			else
			{
				return val.ToString();
			}
		}

		/// <summary>
		/// Accepts a feature number or a feature name; a name maps to its 1-based position. E.g.
		/// with names Standard and Professional, the argument "Professional" gives 2. An unknown
		/// name stays -1 and is passed to IsFeaturePresentEx as is.
		/// </summary>
		internal string FeatureCheckedPlaceholder( String str )
		{
			int index = -1 ;
			try
			{
				index = int.Parse(str);
			}
			catch { }
			if ( index == -1 )
			{
				index = featureNames.IndexOf(str);
				if ( index != -1 )
				{
					index++;
				}
			}

			return IsFeaturePresentEx(index, false).ToString();
		}

		/// <summary>
		/// Takes a 1-based feature number; a non-numeric argument throws FormatException from
		/// int.Parse, and numbers out of range give an empty string.
		/// </summary>
		internal string FeatureNamePlaceholder( String str )
		{
			int index = int.Parse(str)-1 ;
			if ( index >= 0 && index < featureNames.Count )
			{
				return featureNames[index];
			}
			return string.Empty;
		}

		/// <summary>
		/// Expiry date from rootOutput, in the same format rules as DatePlaceholder.
		/// </summary>
		internal string DateExpiresPlaceholder( String str )
		{
			if ( String.IsNullOrEmpty(str) )
			{
				return rootOutput.ToString( "d" );
			}
			return rootOutput.ToString( str );
		}

		/// <summary>
		/// Value of the property whose name matches while ignoring whitespace, from the first
		/// PropertiesPlugin; null when missing or on failure.
		/// </summary>
		internal object GetDataFieldValue( String name )
		{
			try
			{
				if ( propertiesPlugin != null )
				{
					Property prop = propertiesPlugin.GetPropertyByNameIgnoreWhitespace( name );
					if ( prop != null )
					{
						return prop.Value;
					}
				}
			}
			catch {}

			return null;
		}

		/// <summary>
		/// Lets a plugin replace the current code's processed license code during Generate;
		/// currentCodeIndex must point into the current batch.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifyProcessedLicenseCodeChanged(String newValue)
		{
			currentProcessedLicenseCode = newValue ;
			processedLicenseCodes[currentCodeIndex] = newValue ;
		}

		/// <summary>
		/// Same as NotifyProcessedLicenseCodeChanged for the processed serial code.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifyProcessedSerialCodeChanged(String newValue)
		{
			currentProcessedSerialCode = newValue ;
			processedSerialCodes[currentCodeIndex] = newValue ;
		}

		/// <summary>
		/// Add and remove use the same CompareExchange retry as CreateLicenseInstance.
		/// </summary>
		internal event EventHandler SettingsChanged
		{
			add
			{
				EventHandler settingsChangedHandler = settingsChanged;
				EventHandler prevHandler;
				do
				{
					prevHandler = settingsChangedHandler;
					EventHandler newHandler = (EventHandler) Delegate.Combine(prevHandler, value);
					settingsChangedHandler = Interlocked.CompareExchange<EventHandler>(ref settingsChanged, newHandler, prevHandler);
				}
				while (settingsChangedHandler != prevHandler);

			}
			remove
			{
				EventHandler settingsChangedHandler = settingsChanged;
				EventHandler prevHandler;
				do
				{
					prevHandler = settingsChangedHandler;
					EventHandler newHandler = (EventHandler) Delegate.Remove(prevHandler, value);
					settingsChangedHandler = Interlocked.CompareExchange<EventHandler>(ref settingsChanged, newHandler, prevHandler);
				}
				while (settingsChangedHandler != prevHandler);
			}	
		}

		public bool HonorSettingsChangedNotifications
		{
			set
			{
				honorSettingsChangedNotifications = value ;
			}
			get
			{
				return honorSettingsChangedNotifications ;
			}
		}

		/// <summary>
		/// Raises SettingsChanged synchronously, and only when honorSettingsChangedNotifications is
		/// true.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifySettingsChanged()
		{
			if ( honorSettingsChangedNotifications )
			{
				if ( settingsChanged != null )
				{
					settingsChanged(this, EventArgs.Empty ) ;
				}
			}
		}

		/// <summary>
		/// Edition label for display. E.g. an evaluation license with only the Professional-level
		/// feature gives "Professional - EVALUATION VERSION".
		/// </summary>
		internal static String ReduceMenuItem()
		{
			String lstr;
			if ( IncreaseFeature( ServerSite.userDataPosition ))
			{
				lstr = "Enterprise";
			}
			else if ( IncreaseFeature( ServerSite.optionsHandle ))
			{
				lstr = "Professional";
			}
			else
			{
				lstr = "Standard";
			}

			if ( IsEvaluation() )
			{
				lstr += " - EVALUATION VERSION";
			}

			if ( IsEnabledSales() )
			{
				lstr += " - Sales";
			}

			return lstr ;
		}

		/// <summary>
		/// Returns the license decoded from a deactivation code checked with this project's
		/// validation key, or null when the check fails or throws.
		/// </summary>
		public CryptoLicense ValidateDeactivationCode(string code)
		{
			CryptoLicense lic;

			try
			{
				lic = new CryptoLicense();
				lic.ValidationKey = GetValidationKey();
				if ( lic.BatchBuildDockingPane( code ) )
				{
					return lic ;
				}
			}
			catch{}

			return null ;
		}

		/// <summary>
		/// Copies settings from a license code only when its signature verifies with this project's
		/// validation key; returns false otherwise, including on exceptions.
		/// </summary>
		public bool LoadLicenseCode(String licenseCode)
		{
			try
			{
				CryptoLicense lic = new CryptoLicense();
				lic.ValidationKey = GetValidationKey();
				lic.LicenseCode = licenseCode ;

				if ( lic.ValidateSignature() )
				{
					CopyLicenseSettingsFrom( lic );
					return true;
				}
			}
			catch{}

			return false;
		}

		/// <summary>
		/// Copies the bits into a 255-byte buffer, so at most 2040 bits fit; a longer BitArray
		/// throws from CopyTo.
		/// </summary>
		[ComVisible(false)]
		public void SetFeaturesEx( System.Collections.BitArray bits )
		{
			byte[] featGuid = new byte[255];
            bits.CopyTo(featGuid, 0);
			set_UnregisterReference(featGuid);
		}

		public void SetFeaturesEx( byte[] bits )
		{
			set_UnregisterReference(bits);
		}

		/// <summary>
		/// Bit numbers are 1-based: bit n is in byte (n+7)/8-1 at position (n-1) mod 8. E.g. bit 9
		/// sets bit 0 of byte 1, and bit 16 sets bit 7 of byte 1. The array grows as needed,
		/// keeping existing bytes.
		/// </summary>
		public void SetFeature( Int32 bitNum, bool value )
		{
			if ((bitNum < 1) || (bitNum > MaxFeatureBit))
			{
				throw new ArgumentOutOfRangeException("bitNum");
			}

			int skipCount = (bitNum / 8);
			int octetMask = (bitNum % 8) ;
			if (octetMask != 0)
			{
				skipCount++;
			}

			// When no growth is needed, the existing array is changed in place before being passed
			// back.
			byte[] flags = nameInitialized;
			if ((nameInitialized == null) || (skipCount > nameInitialized.Length))
			{
				flags = new byte[skipCount];
				if (nameInitialized != null)
				{
					nameInitialized.CopyTo(flags, 0);
				}
			}

			if (octetMask == 0)
			{
				octetMask = 8;
			}
			if (value)
			{
				flags[skipCount-1] |= (byte)(1 << (octetMask - 1));
			}
			else
			{
				flags[skipCount-1] &= (byte)~(1 << (octetMask - 1));
			}
			set_UnregisterReference(flags);
		}

		/// <summary>
		/// Always throws; a generator only creates codes.
		/// </summary>
		public override LicenseStatus Status
		{
			get
			{
				throw new InvalidOperationException( "The CryptoLicenseGenerator class cannot be used to validate a license. Use the CryptoLicense class for validating.") ;
			}
		}

        /// <summary>
        /// Add and remove use the same CompareExchange retry as the other events here.
        /// </summary>
        public event EventHandler SyncUI
        {
            add
            {
                EventHandler overrideSyncUIHandler = syncUI;
                EventHandler prevHandler;
                do
                {
                    prevHandler = overrideSyncUIHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    overrideSyncUIHandler = Interlocked.CompareExchange<EventHandler>(ref syncUI, newHandler, prevHandler);
                }
                while (overrideSyncUIHandler != prevHandler);

            }
            remove
            {
                EventHandler overrideSyncUIHandler = syncUI;
                EventHandler prevHandler;
                do
                {
                    prevHandler = overrideSyncUIHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    overrideSyncUIHandler = Interlocked.CompareExchange<EventHandler>(ref syncUI, newHandler, prevHandler);
                }
                while (overrideSyncUIHandler != prevHandler);
            }
        }

		/// <summary>
		/// Handlers run synchronously on the calling thread.
		/// </summary>
		public void RaiseSyncUI()
		{
			if ( syncUI != null)
			{
				syncUI(this, EventArgs.Empty ) ;
			}
		}

		public LicenseManagement LicenseManagement
		{
			get
			{
				return licenseManagement;
			}
			set
			{
				licenseManagement = value;
			}
		}

		/// <summary>
		/// Pushes the current user data (reasonList) into the active user data plugin.
		/// </summary>
		internal void SetPluginUserData()
		{
			SetPluginUserData( reasonList ) ;
		}

		/// <summary>
		/// Does nothing without an active user data plugin; exceptions from the plugin are ignored.
		/// </summary>
		internal void SetPluginUserData(string data)
		{
			try
			{
				if (activeUserDataPlugin != null)
				{
					activeUserDataPlugin.SetUserData(data);
				}
			}
			catch{}
		}
		/// <summary>
		/// Appends to pluginSearchAssemblies; duplicates are not checked.
		/// </summary>
		public void AddPluginSearchAssembly(Assembly a)
		{
			pluginSearchAssemblies.Add(a);
		}

        /// <summary>
        /// Exception type that carries only a message.
        /// </summary>
        private sealed class TextFileFactory : Exception
        {
            internal TextFileFactory(string message) : base(message)
            {
            }
        }
	
	}
}
