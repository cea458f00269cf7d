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
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("502CCBD9-11E3-4073-9009-FEC981D8F925")]
	[ComVisible(true)]
	public class CryptoLicenseGenerator : CryptoLicense
	{
		internal const int cancelID = 3 ;
		internal const int urlInitialized = 3 ;
		internal const int activeTimer = 20 ;
		internal const int uriAvailable = 200 ;
		internal const int rootUri = 30000 ;
        internal const UInt32 filterAvailable = 15 ;
        internal const UInt32 childVersion = 1023 ;
        internal const int previousNames = 2040;
        internal const int containerHandle = 4;
        internal const int lineCache = 10;

		internal AssistantScope lineSet;

        /// <summary>
		///  Project file version
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public const float CurrentProjectFileVersion = 3.7f ;

        internal const string currentUserData = "LicenseProject";

		internal List<Exception> lockCollection ;
		internal bool userDataCache ;

		private static FileDictionary[] queryEnabled =
			{
                FileDictionary.namesSet,
                FileDictionary.optionsHandle,
                FileDictionary.userDataPosition
			} ;

		private static byte[] activeHandler = { 0x00, 0x00, 0x00, 0x00 } ;
		private static byte[] outputDisposed = { 0x00, 0x00, 0x00, 0x00 } ;
		private static byte[] logLength = { 0x00, 0x00, 0x00, 0x00 } ;
		internal const int rootWindow = 384 ;
		private bool firstLine ;
        internal static byte[] lastLog =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00
        };
        internal static bool urlMap;
        internal static bool childHandler;

		private string versionInstance ;

		private string addressSet ;
		private string syncObjectID ;
		private string parentData ;

		private long syncObjectList ;

		private bool activeUrl ;
		private static bool rootFilter = true;
		internal ArrayList propStoreCollection = new ArrayList();
		internal string queryInitialized = String.Empty;
		internal string propStoreList = currentUserData;

		internal float    captionCache   = 1.0f ;
		internal string   @lock = String.Empty;
		internal string   valuesEnabled = String.Empty;

		internal int previousReason = -1 ;
		internal int dataMap    = -1;
		internal bool firstKeywords = true;

		internal RSAKeyList userDataAvailable ;

        private int currentQuery;

		internal int previousValues = 4 ;
		internal int captionHeader  = 1 ;

		internal StringCollection keywordsDisposed = new StringCollection();
		internal List<Profile> nextAddress = new List<Profile>();
		internal long[] logList = null;
		internal string[] lastFont = null;
		internal string[] addressEnabled = null;
		internal string[] managerHandle = null;
		internal string[] keywordsInstance = null;
		internal CryptoLicenseGeneratorUserDataPlugin firstNode  = null;
		internal CryptoLicenseGeneratorSettingsPlugin containerID = null;
		internal MachineCodePlugin firstId = null;
		internal CryptoLicenseGeneratorDBWorkerPlugin addressCount = null;

		private StringReplacements keywordsEnabled = new StringReplacements();

		internal LicenseManagement firstTimer ;

		internal bool logCollection = true ;
		internal List<Assembly> previousLine = new List<Assembly>();

        internal static readonly String versionToken = "SubscriptionValidTill";

        internal static ActionInvoker activeSession;

        private CreateLicenseInstanceHandler pathEnabled = null ;
        private PropertiesPlugin generatorCount = null ;
        private EventHandler childCaption = null ;

        private EventHandler keywordsCache = null ;
        
		public CryptoLicenseGenerator()
		{
			InitObject() ;
			SaveTemplate();
		}

		public CryptoLicenseGenerator(int keyStrength)
		{
            InitObject();

			if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

			RSAKey key = CreateKey( keyStrength, propStoreList );
			ActiveKeyIndex = 0 ;

			if ( dataHeader == null )
			{
				throw new Exception( "Cannot create key" );
			}

            propStoreCollection.Add(new PluginInfo(String.Empty, "BasicSettingsPlugin", this));
            containerID = ((PluginInfo)propStoreCollection[propStoreCollection.Count - 1]).GetPlugin() as CryptoLicenseGeneratorSettingsPlugin;

            propStoreCollection.Add(new PluginInfo(String.Empty, "BasicUserDataPlugin", this));
            firstNode = ((PluginInfo)propStoreCollection[propStoreCollection.Count - 1]).GetPlugin() as CryptoLicenseGeneratorUserDataPlugin;

            propStoreCollection.Add(new PluginInfo(String.Empty, "GenerateFilePlugin", this));
			int PropertiesPluginIndex = propStoreCollection.Add( new PluginInfo(String.Empty, "PropertiesPlugin", this));
			generatorCount = ((PluginInfo)propStoreCollection[PropertiesPluginIndex]).GetPlugin() as PropertiesPlugin;
			propStoreCollection.Add(new PluginInfo(String.Empty, "ExternalProgramsPlugin", this));
			int MachineCodePluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "LocalMachineCodePlugin", this));
            firstId = ((PluginInfo)propStoreCollection[propStoreCollection.Count - 1]).GetPlugin() as MachineCodePlugin;

			propStoreCollection.Add(new PluginInfo(String.Empty, "ExplicitMachineCodePlugin", this));
			int TestModeMachineCodePluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "TestModeMachineCodePlugin", this));

			int HttpPostPluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "HttpPostPlugin", this));

			propStoreCollection.Add(new PluginInfo(String.Empty, "SQLDBWorker", this));
            addressCount = ((PluginInfo)propStoreCollection[propStoreCollection.Count - 1]).GetPlugin() as CryptoLicenseGeneratorDBWorkerPlugin;

            int OleDBWorkerPluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "OLEDBWorker", this));
			propStoreCollection.Add(new PluginInfo(String.Empty, "UpdateLicenseDatabasePlugin", this));
			
			if ( IncreaseFeature( ServerSite.optionsHandle ) )
			{
				Profile defaultProfile = new Profile("Normal License");
				defaultProfile.namesSet = nextAddress.Count ;
				nextAddress.Add( defaultProfile ) ;
				
				Profile evalProfile = new Profile("30-Day Evaluation License");
				evalProfile.userDataPosition.MaxUsageDays = 30;				
				evalProfile.namesSet = nextAddress.Count ;
				nextAddress.Add( evalProfile ) ;
			}
			else
			{
				Profile defaultProfile = new Profile( "Default License (Standard edition)");
				defaultProfile.namesSet = nextAddress.Count ;
				nextAddress.Add( defaultProfile ) ;
			}
            
			int lFeatureIndex = keywordsDisposed.Add("Standard");
			keywordsDisposed.Add("Professional");
			keywordsDisposed.Add("Enterprise");

			dataMap    = -1 ;

			SaveTemplate();
		}

		public CryptoLicenseGenerator( string filepath )
		{
			InitObject() ;
			bool Load = LoadProject( filepath ) ;
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
		public void SD(Int32 value) 
		{ 
			lineSet = (AssistantScope) value; 
		}

		static CryptoLicenseGenerator()
		{
			CloneBookmark(null);
		}

		internal ArrayList get_DisableCommand()
		{
			return propStoreCollection;
		}

		public CryptoLicenseGeneratorUserDataPlugin GetUserDataPluginFromName( string name )
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

		public CryptoLicenseGeneratorPlugin GetPluginFromName( string name )
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

		internal CryptoLicenseGeneratorSettingsPlugin ClearRegistry(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

        internal MachineCodePlugin InsertComponent(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

		internal CryptoLicenseGeneratorDBWorkerPlugin AttachAction(string name)
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

		internal A FreeSelection<A>() where A : class
		{
			try
			{
				foreach ( PluginInfo pluginInfo in propStoreCollection )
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

		internal void IncreaseBookmark<A>() where A : CryptoLicenseGeneratorPlugin
		{
			try
			{
				A Plugin = FreeSelection<A>() ;
				if ( Plugin != null )
				{
					Plugin.enabled = false ;
				}
			}
			catch { }
		}

		internal byte[] InsertContext( int keyStrength )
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

            return ((RSAKeyPair)RSAKeyGenerator.Create(keyStrength).GenerateKey()).GetBytes();
		}

		internal RSAKey CreateKey(int keyStrength, String name)
		{
			RSAKey key = new RSAKey();
			
			key.Name = name;
			
			key.namesSet = InsertContext(keyStrength);
			
			userDataAvailable.optionsHandle.Add(key);

			return key ;
		}

		private void InitObject()
		{
			queryAvailable = true;
			this.userDataAvailable = new RSAKeyList(this) ;

			this.firstTimer = new LicenseManagement(this) ;
		}

		public String Name
		{
			set	
			{
				if ((value==null)||(value.Length==0)) return;
				propStoreList = value;
			}
			get	
			{ 
				return propStoreList; 
			}
		}

		internal String ToggleVector()
		{
			String vector = String.Empty ;

			try
			{
				foreach ( Exception myApplicationException in lockCollection )
				{
					vector += "\n" + myApplicationException.Message ;
				}
			}
			finally
			{
				lockCollection.Clear();
			}

			return vector ;
		}

		public bool SaveInXmlFormat
		{
			set
			{
				userDataCache = value ;
			}
			get
			{
				return userDataCache ;
			}
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public bool LoadProject( String filepath )
		{
			// The Load method is designed to parse the whole XML document 
			// before returning, so the caller can safely open and close 
			// the textreader or XmlReader.
			
			XmlDocument cspXML = new XmlDocument() ;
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

			if (! OK)
			{
				cspXML.Load(filepath);
				
				userDataCache = true;
			}

			valuesEnabled = filepath ;

			return FreeDevice( cspXML ) ;
		}
        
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
					stream.Position = 0;
				}
				catch
				{}

				cspXML.Load(stream);
				
				userDataCache = true;
			}

			return FreeDevice( cspXML ) ;
		}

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

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CLVFLS()
		{
			GenerateOptions() ;
			if ( ! IncreaseFeature( ServerSite.optionsHandle ))
			{
				throw new Exception( "License service and activation are only supported in Professional or above edition" ) ;
			}
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CLVFLSE()
		{
			GenerateOptions() ;
			if ( ! IncreaseFeature( ServerSite.userDataPosition ))
			{
				throw new Exception( "License service and activation are only supported in Professional or above edition" ) ;
			}
		}

		private bool EnableSelection(FileDictionary fileVersion, byte[] key0, byte[] key)
		{
            byte[] modulus1 = BuilderStream.DisconnectGroup(new byte[][] { ToggleProject(fileVersion), key0 }, ProcessList.CALG_MD5);
			return MenuSerializer.DeleteTemplate( modulus1, 0, key, 0, modulus1.Length );
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public RSAKey LoadKeyFromNode( XmlNode keyNode )
		{
			byte[] key = Convert.FromBase64String(MenuSerializer.ReadAttribute(keyNode, "Value", string.Empty));
			dataHeader = new byte[key.Length - 16] ;
			Buffer.BlockCopy( key, 16, dataHeader, 0, key.Length - 16 ) ;

			bool SelectedVersion = false ;

			if ( ! EnableSelection( optionsHandle, dataHeader, key ))
			{
				foreach ( FileDictionary fileVersion in queryEnabled )
				{
					if ( fileVersion != optionsHandle )
					{
						if ( EnableSelection( fileVersion, dataHeader, key ))
						{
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
			newKey.namesSet = dataHeader;
			String name = MenuSerializer.ReadAttribute(keyNode, "Name", string.Empty);
			if (String.IsNullOrEmpty(name))
			{
				name = propStoreList+" key";
			}
			newKey.Name = name;
			return newKey;
		}

		public RSAKeyList Keys
		{
			get
			{
				return userDataAvailable ;
			}
		}

		public int ActiveKeyIndex
		{
			get
			{
				return currentQuery ;
			}
			set
			{
				if ((value<0)||(value>=userDataAvailable.Count)) 
				{
					throw new ArgumentOutOfRangeException("value");
				}
				currentQuery = value;
                dataHeader = userDataAvailable[value].namesSet;
			}
		}

		internal bool FreeDevice( XmlDocument cspXML )
		{
			this.lockCollection = new List<Exception>();

			XmlNode root = cspXML.SelectSingleNode( "/Project" );
			if (root == null)
			{
				throw new Exception( "Corrupted license project file!" );
			}
			propStoreList = MenuSerializer.ReadAttribute(root, "Name", propStoreList);
			captionCache = MenuSerializer.ReadAttribute(root, "ProjectFileVersion", captionCache);
			if (captionCache <= 2.0f)
			{
				throw new Exception("ProjectFileVersion: " + captionCache.ToString() + ". This version cannot load projects created with v2.0 or earlier" );
			}

			userDataAvailable = new RSAKeyList(this);
			foreach (XmlNode keyNode in cspXML.SelectNodes("/Project/Key"))
			{
				RSAKey key = LoadKeyFromNode(keyNode);
				userDataAvailable.optionsHandle.Add(key);
			}

            previousValues = MenuSerializer.ReadAttribute( root, "SerialGroupingCount", 5 );
			firstKeywords = MenuSerializer.ReadAttribute( root, "AddPaddingToSerial", false ) ;

			if (! filterList )
			{
                previousFont = (ServiceParamEncryptionMode)MenuSerializer.ReadAttribute(
                    root, "ServiceParamEncryptionMode", (int)previousFont);
			}
            
            
             int key0 = MenuSerializer.ReadAttribute(root, "ActiveKeyIndex", ActiveKeyIndex);
             if (key0 >= userDataAvailable.Count)
             {
                 key0 = 0;
             }
             ActiveKeyIndex = key0;

			if ((MenuSerializer.ExtractQueue(dataHeader)) ||
				(BuilderStream.CopyToolbox(dataHeader) == 0))
			{
				throw new Exception("Cannot load project");
			}

			keywordsDisposed.Clear();
			XmlNode featuresNode = cspXML.SelectSingleNode( "/Project/Features" );
			if ( featuresNode != null )
			{
                String s = MenuSerializer.ReadAttribute(featuresNode, "Value", string.Empty);
				String[] featureArray = s.Split(',');
				foreach ( String featureName in featureArray )
				{
					keywordsDisposed.Add( featureName );
				}
			}

            XmlNode licenseServiceURLNode = cspXML.SelectSingleNode("/Project/LicenseServiceURL");
            if (licenseServiceURLNode != null)
            {
                lastQuery = MenuSerializer.ReadAttribute(licenseServiceURLNode, "Value", String.Empty);
                reason = MenuSerializer.ReadAttribute(licenseServiceURLNode, "SettingsFilePath", String.Empty);
            }

            XmlNode hostAssemblyNode = cspXML.SelectSingleNode("/Project/HostAssemblyPath");
            if (hostAssemblyNode != null)
            {
                queryInitialized = MenuSerializer.ReadAttribute(hostAssemblyNode, "Value", String.Empty);
            }

            XmlNode licenseServerFolderPathNode = cspXML.SelectSingleNode("/Project/LicenseServiceFolderPath");
			if ( licenseServerFolderPathNode != null )
			{
				@lock = MenuSerializer.ReadAttribute( licenseServerFolderPathNode, "Value", String.Empty );
			}

			// Plugins node
			SplitContext( cspXML ) ;

            String lname;

            lname = MenuSerializer.ReadAttribute(root, "ActiveUserDataPlugin", (string)null);
            if (! string.IsNullOrEmpty(lname))
            {
                firstNode = GetUserDataPluginFromName(lname);
            }
            else
            {
                firstNode = FreeSelection<CryptoLicenseGeneratorUserDataPlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActivePostProcessorPlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                containerID = ClearRegistry(lname);
            }
            else
            {
                containerID = FreeSelection<CryptoLicenseGeneratorSettingsPlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActiveMachineCodePlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                firstId = InsertComponent(lname);
            }
            else
            {
                firstId = FreeSelection<MachineCodePlugin>();
            }

            lname = MenuSerializer.ReadAttribute(root, "ActiveDBWorkerPlugin", (string)null);
            if (!string.IsNullOrEmpty(lname))
            {
                addressCount = AttachAction(lname);
            }
            else
            {
                addressCount = FreeSelection<CryptoLicenseGeneratorDBWorkerPlugin>();  
            }

            generatorCount = FreeSelection<PropertiesPlugin>(); 

			UpdateMenu( cspXML ) ;

            XmlNode licmgmtNode = cspXML.SelectSingleNode("/Project/LicMgmt");
            if (licmgmtNode != null)
            {
                ReduceView(licmgmtNode);
            }
            // Post process
            
            if (captionCache < 3.6f)
			{
                if (firstTimer.ConnectionString != null)
                {
                    if (firstTimer.ConnectionString.ToLower().Contains("provider="))
                    {
                        addressCount = AttachAction("Access"); 
                    }
                    else
                    {
                        addressCount = AttachAction("SQL Server"); 
                    }
                }
                else
			    {
                    addressCount = AttachAction("SQL Server"); 
			    }
			}
            
			TestBitmap(nextAddress[0]);

			SaveTemplate() ;

			return true;
		}

		internal void UpdateMenu( XmlDocument cspXML )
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
					CloneAspect(profileNode);
				}
				catch
				{}
			}
		}

		internal void CloneAspect( XmlNode profileNode )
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
			res.optionsSet = res.dataHeader = lEnableWithService;
			res.optionsSet = MenuSerializer.ReadAttribute(profileNode, "EnableWithGetProfile", res.optionsSet);
			res.dataHeader = MenuSerializer.ReadAttribute(profileNode, "EnableWithSerials", res.dataHeader);
			res.namesHandle = MenuSerializer.ReadAttribute(profileNode, "TimeSpanValue", res.namesHandle);
			res.valuesMap = (ExpiryTimeSpanUnit) MenuSerializer.ReadAttribute(profileNode, "TimeSpanUnits", (Int32)res.valuesMap);
            res.handlerSet = (SerialValidationMode)MenuSerializer.ReadAttribute(profileNode, "SerialValidationMode",
				(Int32)res.handlerSet);

            res.windowList = MenuSerializer.ReadAttribute(profileNode, "AddGeneratedLicensesToLicenseManagementTable", 
				res.windowList);
            res.childVariable = MenuSerializer.ReadAttribute(profileNode, "HasMaxSerialValidations", res.childVariable);
            res.queryAvailable = MenuSerializer.ReadAttribute(profileNode, "MaxSerialValidations", res.queryAvailable);

			res.GetLicenseFromProfileReturnsSameLicensePerMachine = MenuSerializer.ReadAttribute(profileNode, "GetLicenseFromProfileReturnsSameLicensePerMachine", res.GetLicenseFromProfileReturnsSameLicensePerMachine);
			int floatingUserExpiresAfter = MenuSerializer.ReadAttribute(profileNode, "FloatingLeasePeriodValue", 0); 
			LeasePeriodUnit floatingUserExpiresAfterTimeUnit = (LeasePeriodUnit)MenuSerializer.ReadAttribute(profileNode, "FloatingLeasePeriodUnits", 2); 
			res.userDataPosition.FloatingLeasePeriod = MenuSerializer.ToTimeSpan(floatingUserExpiresAfter, floatingUserExpiresAfterTimeUnit);
			res.userDataPosition.FloatingHeartBeatInterval = MenuSerializer.ReadAttribute(profileNode, "FloatingHeartBeatInterval", res.userDataPosition.FloatingHeartBeatInterval);
			
			res.lastQuery = MenuSerializer.ReadAttribute(profileNode, "Guid", System.Guid.Empty);
			if ( res.lastQuery.Equals(System.Guid.Empty))
			{
				throw new Exception("Cannot load project");
			}
			res.namesSet = MenuSerializer.ReadAttribute(profileNode, "ID", -1) ;
			if ( res.namesSet == -1 )
			{
				res.namesSet = FreeAction();
			}
            
			if (captionCache <= 3.2f)
			{
				LicenseFeatures flags = (LicenseFeatures)(Int32)MenuSerializer.ReadAttribute(profileNode, "Features", (UInt32)(Int32)res.userDataPosition.Features);
				if (flags != default(LicenseFeatures))
				{
					res.userDataPosition.set_UnregisterReference(BitConverter.GetBytes((UInt32)flags));
				}
				res.userDataPosition.Features = LicenseFeatures.DoesNotMatter;
			}
			string featuresExAsString = MenuSerializer.ReadAttribute(profileNode, "FeaturesEx", (string)null);
			if (!String.IsNullOrEmpty(featuresExAsString))
			{
				res.userDataPosition.set_UnregisterReference(Convert.FromBase64String(featuresExAsString));
			}

			res.userDataPosition.DateExpires = MenuSerializer.ReadAttribute(profileNode, "DateExpires", res.userDataPosition.DateExpires);
			string machineCodeString = MenuSerializer.ReadAttribute(profileNode, "MachineCode", String.Empty);
            if (machineCodeString != null)
            {
                if (machineCodeString.Length > 0)
                {
                    res.userDataPosition.MachineCode = Convert.FromBase64String(machineCodeString);
                }
            }
			machineCodeString = MenuSerializer.ReadAttribute(profileNode, "LicenseServerMachineCode", String.Empty);
			if (machineCodeString != null)
			{
				if (machineCodeString.Length > 0)
				{
					res.userDataPosition.LicenseServerMachineCode = Convert.FromBase64String(machineCodeString);
				}
			}
			res.userDataPosition.ValidAtDesignTime = MenuSerializer.ReadAttribute(profileNode, "ValidAtDesignTime", 
				res.userDataPosition.ValidAtDesignTime);

			res.userDataPosition.ValidAtRunTime = MenuSerializer.ReadAttribute(profileNode, "ValidAtRunTime", 
				res.userDataPosition.ValidAtRunTime);

			res.userDataPosition.HasSeparateRuntimeLicense = MenuSerializer.ReadAttribute(profileNode, "HasSeparateRuntimeLicense", 
				res.userDataPosition.HasSeparateRuntimeLicense);

			res.userDataPosition.ExplicitRunTimeLicenseCode = MenuSerializer.ReadAttribute(profileNode, "ExplicitRunTimeLicenseCode", 
				res.userDataPosition.ExplicitRunTimeLicenseCode);

			res.userDataPosition.MaxActivations = MenuSerializer.ReadAttribute(profileNode, "MaxActivations", 
				res.userDataPosition.MaxActivations);
			res.userDataPosition.ActivationsAreFloating = MenuSerializer.ReadAttribute(profileNode, "ActivationsAreFloating",
				res.userDataPosition.ActivationsAreFloating);
			res.userDataPosition.MaxUsageDays = MenuSerializer.ReadAttribute(profileNode, "MaxUsageDays", res.userDataPosition.MaxUsageDays);
			res.userDataPosition.MaxUniqueUsageDays = MenuSerializer.ReadAttribute(profileNode, "MaxUniqueUsageDays", res.userDataPosition.MaxUniqueUsageDays);
			res.userDataPosition.MaxExecutions = MenuSerializer.ReadAttribute(profileNode, "MaxExecutions", res.userDataPosition.MaxExecutions);
			res.userDataPosition.MaxRuntime = MenuSerializer.ReadAttribute(profileNode, "MaxRuntime", res.userDataPosition.MaxRuntime);
			res.userDataPosition.MaxCumulativeRuntime = MenuSerializer.ReadAttribute(profileNode, "MaxCumulativeRuntime", res.userDataPosition.MaxCumulativeRuntime);
			res.userDataPosition.MaxInstances = MenuSerializer.ReadAttribute(profileNode, "MaxInstances", res.userDataPosition.MaxInstances);
			res.userDataPosition.NumberOfUsers = MenuSerializer.ReadAttribute(profileNode, "NumberOfUsers", res.userDataPosition.NumberOfUsers);
			res.userDataPosition.NotifyServiceOnValidation = MenuSerializer.ReadAttribute(profileNode, "NotifyServiceOnValidation", res.userDataPosition.NotifyServiceOnValidation);
			res.userDataPosition.EnableTamperChecking = MenuSerializer.ReadAttribute(profileNode, "EnableTamperChecking", res.userDataPosition.EnableTamperChecking);

			res.userDataPosition.ReplaceXmlFile(MenuSerializer.ReadAttribute(profileNode, "HostAssemblyName", String.Empty));
			res.userDataPosition.PerformHostAssemblyStrongNameVerification = MenuSerializer.ReadAttribute(profileNode, "PerformHostAssemblyStrongNameVerification", res.userDataPosition.PerformHostAssemblyStrongNameVerification);
			res.userDataPosition.EnableAntiDebuggerProtection = MenuSerializer.ReadAttribute(profileNode, "EnableAntiDebuggerProtection", res.userDataPosition.EnableAntiDebuggerProtection);
			res.userDataPosition.AllowedDomains = MenuSerializer.ReadAttribute(profileNode, "AllowedDomains", res.userDataPosition.AllowedDomains);
			res.userDataPosition.HasProfileName = MenuSerializer.ReadAttribute(profileNode, "HasProfileName", res.userDataPosition.HasProfileName);
			res.userDataPosition.DetectDateRollback = MenuSerializer.ReadAttribute(profileNode, "DetectDateRollback", res.userDataPosition.DetectDateRollback);
			res.userDataPosition.VerifyLocalTimeWithService = MenuSerializer.ReadAttribute(profileNode, "VerifyLocalTimeWithService", res.userDataPosition.VerifyLocalTimeWithService);
			res.userDataPosition.PerformCryptoLicensingModuleStrongNameVerification = MenuSerializer.ReadAttribute(profileNode, "PerformCryptoLicensingModuleStrongNameVerification", res.userDataPosition.PerformCryptoLicensingModuleStrongNameVerification);
			res.userDataPosition.DisallowInRemoteSession = MenuSerializer.ReadAttribute(profileNode, "DisallowInRemoteSession", res.userDataPosition.DisallowInRemoteSession);
			
			res.wrapperCache.Clear();
			foreach ( XmlNode dataFieldNode in profileNode.SelectNodes( "DataFields/DataField" ))
			{
				String fieldName = MenuSerializer.ReadAttribute(dataFieldNode, "Name", string.Empty);
				String value = MenuSerializer.ReadAttribute(dataFieldNode, "Value", string.Empty);
                res.wrapperCache[fieldName] = value;
			}

			nextAddress.Add( res );
		}
		
		internal int FreeAction()
		{
			Dictionary<int, Object> indexes = new Dictionary<int,object>();
			foreach ( Profile myProfileSettings in nextAddress )
			{
				indexes[myProfileSettings.namesSet] = null;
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

		internal Profile ConnectIcon( int index )
		{
			foreach ( Profile myProfileSettings in nextAddress )
			{
				if ( myProfileSettings.namesSet == index )
				{
					return myProfileSettings;
				}
			}
			
			return null;
		}

		internal void SplitContext( XmlDocument cspXML )
		{
			propStoreCollection.Clear();

			foreach ( XmlNode pluginNode in cspXML.SelectNodes( "/Project/Plugins/Plugin" ))
			{
				EditPartition( pluginNode ) ;
			}

			if (captionCache < 3.2f)
			{
                int _MachineCodePluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "LocalMachineCodePlugin", this));
                 int _TestModeMachineCodePluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "ExplicitMachineCodePlugin", this));
                  int _TestModeMachineCodePluginIndex2 = propStoreCollection.Add(new PluginInfo(String.Empty, "TestModeMachineCodePlugin", this));
			}

			if (captionCache <= 3.4f)
			{
				int HttpPostPluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "HttpPostPlugin", this));
			}
			if (captionCache < 3.6f)
			{
                propStoreCollection.Add(new PluginInfo(String.Empty, "SQLDBWorker", this));
                int OleDBWorkerPluginIndex = propStoreCollection.Add(new PluginInfo(String.Empty, "OLEDBWorker", this));
			}
			if (captionCache < CurrentProjectFileVersion)
			{
				propStoreCollection.Add(new PluginInfo(String.Empty, "UpdateLicenseDatabasePlugin", this));
			}
		}

		internal void EditPartition( XmlNode pluginNode )
		{
			PluginInfo pluginInfo = null;
			try
			{
				String codebase = MenuSerializer.ReadAttribute(pluginNode, "Codebase", string.Empty);
				
				codebase = MenuSerializer.GetAbsoluteCodebase( valuesEnabled, codebase );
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
					XmlNode settingsNode = pluginNode.FirstChild ;
                    try
                    {
                        bool Configured = pluginInfo.GetPlugin().LoadSettings(settingsNode);
                    }
                    catch { }
                }
                int index = propStoreCollection.Add(pluginInfo) ;
			}
			catch (Exception pluginCreateException )
			{
				lockCollection.Add( new Exception(String.Format( "Could not load plugin {0}: {1}",
					pluginInfo != null ? (object)pluginInfo.GetTypeNameOrClsid() : String.Empty, pluginCreateException.Message ), 
					pluginCreateException )) ;	
			}		
		}

		internal XmlNode UnregisterServer( XmlDocument cspXML )
		{
			XmlNode pluginsNode = cspXML.CreateElement( "Plugins" );
			
			foreach ( PluginInfo pluginInfo in propStoreCollection )
			{
				XmlNode pluginNode = PublishImage( cspXML, pluginInfo ) ;
				XmlNode addedPluginNode = pluginsNode.AppendChild( pluginNode ) ;
			}

			return pluginsNode;
		}

		internal XmlNode PublishImage( XmlDocument cspXML, PluginInfo pluginInfo )
		{
			XmlNode pluginNode = cspXML.CreateElement( "Plugin" );
			XmlAttribute codebaseAttribute = MenuSerializer.AppendAttribute( pluginNode, "Codebase", 
				MenuSerializer.GetRelativeCodebase( valuesEnabled, pluginInfo.codebase ));
			XmlAttribute typeNameAttribute = MenuSerializer.AppendAttribute( pluginNode, "TypeName", pluginInfo.typeName);
			XmlAttribute clsidAttribute = MenuSerializer.AppendAttribute( pluginNode, "CLSID", pluginInfo.clsid );

			XmlNode settingsNode = cspXML.CreateElement( "Settings" );
			pluginNode.AppendChild( settingsNode );			

            try
            {
                bool Configured = pluginInfo.GetPlugin().SaveSettings(settingsNode);
            }
            catch { }

			return pluginNode ;
		}

        [MethodImpl( MethodImplOptions.PreserveSig )]
        public bool SaveProject( String filepath )
        {
            if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

			valuesEnabled = filepath ;

			using ( FileStream saveFileStream = new FileStream( filepath, FileMode.Create, FileAccess.Write,
						FileShare.Read ))
			{					
				return SaveProject( saveFileStream ) ;
			}
		}

		public bool SaveProject(Stream stream)
        {
			if ( IsEnabledSales() )
			{
				throw new InvalidOperationException( "Projects cannot be created or saved in the Sales Edition." ) ;
			}

            XmlDocument cspXML = new XmlDocument();
            
			bool Save = SelectQueue( cspXML ) ;

			if (userDataCache)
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

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SaveKeyNode( XmlNode parent )
		{
			RSAKey key = new RSAKey();
			key.namesSet = dataHeader;
			InsertSelection( parent, key );
		}

		internal void InsertSelection( XmlNode parent, RSAKey key )
		{
			// construct key node
			XmlNode keyNode = parent.OwnerDocument.CreateElement("Key");
			
            byte[] modulus1 = BuilderStream.DisconnectGroup(new byte[][] { ToggleProject(optionsHandle), key.namesSet }, ProcessList.CALG_MD5);
			byte[] data = MenuSerializer.UncheckRegistry(new byte[][] {modulus1, key.namesSet});

			XmlAttribute valueAttribute = MenuSerializer.AppendAttribute( keyNode, "Value", 
				Convert.ToBase64String( data ));
			XmlAttribute nameAttribute = MenuSerializer.AppendAttribute( keyNode, "Name", key.Name );
			XmlNode returnNode=parent.AppendChild(keyNode);
		}

		internal bool SelectQueue( XmlDocument cspXML )
		{
			cspXML.RemoveAll();
			XmlNode root = cspXML.CreateElement( "Project" );
			cspXML.AppendChild(root);
			
			XmlAttribute nameAttribute = MenuSerializer.AppendAttribute(root, "Name", propStoreList);
			XmlAttribute projectFileVersionAttribute = MenuSerializer.AppendAttribute(root, "ProjectFileVersion", CurrentProjectFileVersion);
			XmlAttribute activeKeyIndexAttribute = MenuSerializer.AppendAttribute(root, "ActiveKeyIndex", ActiveKeyIndex);
			XmlAttribute serialGroupingCountAttribute = MenuSerializer.AppendAttribute(root, "SerialGroupingCount", previousValues);
            XmlAttribute addPaddingToSerialAttribute = MenuSerializer.AppendAttribute(root, "AddPaddingToSerial", firstKeywords);
            if (firstNode != null)
            {
                XmlAttribute activeUserDataPluginAttribute = MenuSerializer.AppendAttribute(root, "ActiveUserDataPlugin", firstNode.GetName());
            }
            if (containerID != null)
            {
                XmlAttribute activePostProcessorPluginAttribute = MenuSerializer.AppendAttribute(root, "ActivePostProcessorPlugin", containerID.GetName());
            }
            if (firstId != null)
            {
                XmlAttribute activeMachineCodePluginAttribute = MenuSerializer.AppendAttribute(root, "ActiveMachineCodePlugin", firstId.GetName());
            }
            if (addressCount != null)
            {
                XmlAttribute activeDBWorkerPluginAttribute = MenuSerializer.AppendAttribute(root, "ActiveDBWorkerPlugin", addressCount.GetName());
            }
            XmlAttribute serviceParamEncryptionModeAttribute = MenuSerializer.AppendAttribute(root, "ServiceParamEncryptionMode", (int)this.ServiceParamEncryptionMode);
			foreach ( RSAKey key in userDataAvailable )
			{
				InsertSelection( root, key ) ;
			}

			if (keywordsDisposed.Count > 0)
			{
				XmlNode featuresNode = cspXML.CreateElement("Features");
				XmlAttribute valueAttribute = MenuSerializer.AppendAttribute( featuresNode, "Value", BatchBuildSolution() );
				root.AppendChild(featuresNode);
			}

			XmlNode licenseServiceURLNode = cspXML.CreateElement("LicenseServiceURL");
			XmlAttribute valueAttribute1 = MenuSerializer.AppendAttribute( licenseServiceURLNode, "Value", lastQuery );
			if (!String.IsNullOrEmpty( reason ))
			{
				XmlAttribute licenseServiceSettingsFilePath = MenuSerializer.AppendAttribute( licenseServiceURLNode, "SettingsFilePath", reason );
			}
			root.AppendChild( licenseServiceURLNode );

            XmlNode hostAssemblyNode = cspXML.CreateElement("HostAssemblyPath");
            XmlAttribute valueAttribute2 = MenuSerializer.AppendAttribute(hostAssemblyNode, "Value", queryInitialized);
            XmlNode hostAssemblyNode1 = root.AppendChild(hostAssemblyNode);

            XmlNode licenseServerFolderPathNode = cspXML.CreateElement("LicenseServiceFolderPath");
            XmlAttribute valueAttribute3 = MenuSerializer.AppendAttribute(licenseServerFolderPathNode, "Value", @lock);
			root.AppendChild( licenseServerFolderPathNode );

			XmlNode pluginsNode = UnregisterServer( cspXML ) ;
			XmlNode pluginsNode1 = root.AppendChild( pluginsNode ) ;

			XmlNode profilesNode = FreeTemplate( cspXML ) ;
			root.AppendChild( profilesNode ) ;

			XmlNode licMgmtNode = cspXML.CreateElement("LicMgmt");
			XmlNode licMgmtNode1 = root.AppendChild(licMgmtNode);
			EditWindow(licMgmtNode);

			return true;
		}

        private void EditWindow(XmlNode licmgmt)
        {
            XmlAttribute handlerSet = MenuSerializer.AppendAttribute(licmgmt, "ConnString", firstTimer.ConnectionString);
            XmlAttribute windowList = MenuSerializer.AppendAttribute(licmgmt, "AddToDatabase", firstTimer.AddToDatabase);
            XmlAttribute userDataPosition = MenuSerializer.AppendAttribute(licmgmt, "TableNamePrefix", firstTimer.TableNamePrefix);
            XmlAttribute optionsHandle = MenuSerializer.AppendAttribute(licmgmt, "TableNameSuffix", firstTimer.TableNameSuffix);

        }

        private void ReduceView(XmlNode licmgmt)
        {
            firstTimer = new LicenseManagement(this);
            firstTimer.TableNamePrefix = MenuSerializer.ReadAttribute(licmgmt, "TableNamePrefix", firstTimer.TableNamePrefix);
            firstTimer.TableNameSuffix = MenuSerializer.ReadAttribute(licmgmt, "TableNameSuffix", (captionCache <= 3.3f) ? "License" : "LicenseManagement");
            firstTimer.ConnectionString = MenuSerializer.ReadAttribute(licmgmt, "ConnString", firstTimer.ConnectionString);
            firstTimer.AddToDatabase = MenuSerializer.ReadAttribute(licmgmt, "AddToDatabase", firstTimer.AddToDatabase);
        }
        
        private XmlNode FreeTemplate( XmlDocument cspXML )
		{
			XmlNode profilesNode = cspXML.CreateElement( "Profiles" );
			
			try
			{
				foreach ( Profile myProfileSettings in nextAddress )
				{
					XmlNode profileNode = DisconnectMethod( cspXML, myProfileSettings ) ;
					XmlNode addedprofileNode = profilesNode.AppendChild( profileNode ) ;
				}
			}
			catch{}	

			return profilesNode ;
		}

		
		private XmlNode DisconnectMethod( XmlDocument cspXML, Profile profileSettings )
		{
			XmlNode profileNode = cspXML.CreateElement("Profile");

			XmlAttribute nameAttribute = MenuSerializer.AppendAttribute(profileNode, "Name", profileSettings.optionsHandle);			
			XmlAttribute useFromGetProfileAttribute = MenuSerializer.AppendAttribute(profileNode, "EnableWithGetProfile", 
				profileSettings.optionsSet);
			
			XmlAttribute useFromSerialAttribute = MenuSerializer.AppendAttribute(profileNode, "EnableWithSerials", profileSettings.dataHeader);
			XmlAttribute expiryDaysAttribute = MenuSerializer.AppendAttribute(profileNode, "TimeSpanValue", profileSettings.namesHandle);
			XmlAttribute expiryUnitAttribute = MenuSerializer.AppendAttribute(profileNode, "TimeSpanUnits", (Int32)profileSettings.valuesMap);
			XmlAttribute validationModeAttribute = MenuSerializer.AppendAttribute( profileNode, "SerialValidationMode",
				(Int32)profileSettings.handlerSet);
            
			XmlAttribute addLicensesToLicenseManagementTableAttribute = MenuSerializer.AppendAttribute( profileNode, "AddGeneratedLicensesToLicenseManagementTable",
				profileSettings.windowList );

			XmlAttribute hasMaxSerialValidationAttribute = MenuSerializer.AppendAttribute( profileNode, "HasMaxSerialValidations",
				profileSettings.childVariable );
			XmlAttribute maxSerialValidationAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxSerialValidations",
				profileSettings.queryAvailable );

			XmlAttribute getProfileReturnsSameLicenseAttribute = MenuSerializer.AppendAttribute( profileNode, "GetLicenseFromProfileReturnsSameLicensePerMachine",
				profileSettings.GetLicenseFromProfileReturnsSameLicensePerMachine );
			XmlAttribute guidAttribute = MenuSerializer.AppendAttribute( profileNode, "Guid", profileSettings.lastQuery.ToString("B"));
			XmlAttribute idAttribute = MenuSerializer.AppendAttribute( profileNode, "ID", profileSettings.namesSet.ToString());

			if ( ! MenuSerializer.ExtractQueue( profileSettings.userDataPosition.nameInitialized ))
			{	
				XmlAttribute featuresExAttribute = MenuSerializer.AppendAttribute( profileNode, "FeaturesEx",
					Convert.ToBase64String(profileSettings.userDataPosition.nameInitialized));
			}

			XmlAttribute licenseeDetailAttribute = MenuSerializer.AppendAttribute( profileNode, "NumberOfUsers",
                profileSettings.userDataPosition.wrapperCache );
			
			XmlAttribute dateExpiresAttribute = MenuSerializer.AppendAttribute(profileNode, "DateExpires", 
				profileSettings.userDataPosition.DateExpires.Ticks );
			XmlAttribute machineCodeAttribute = MenuSerializer.AppendAttribute(profileNode, "MachineCode", 
				profileSettings.userDataPosition.MachineCode != null ? Convert.ToBase64String(profileSettings.userDataPosition.MachineCode) : string.Empty );
			XmlAttribute licenseServerMachineCodeAttribute = MenuSerializer.AppendAttribute(profileNode, "LicenseServerMachineCode",
				profileSettings.userDataPosition.LicenseServerMachineCode != null ? Convert.ToBase64String(profileSettings.userDataPosition.LicenseServerMachineCode) : string.Empty);
			
			XmlAttribute validAtDesignTimeAttribute = MenuSerializer.AppendAttribute( profileNode, "ValidAtDesignTime",
				profileSettings.userDataPosition.ValidAtDesignTime );
			XmlAttribute validAtRunTimeAttribute = MenuSerializer.AppendAttribute( profileNode, "ValidAtRunTime",
				profileSettings.userDataPosition.ValidAtRunTime );
			XmlAttribute hasSeparateRuntimeLicenseAttribute = MenuSerializer.AppendAttribute( profileNode, "HasSeparateRuntimeLicense",
				profileSettings.userDataPosition.HasSeparateRuntimeLicense );
			XmlAttribute explicitRunTimeLicenseCodeAttribute = MenuSerializer.AppendAttribute( profileNode, "ExplicitRunTimeLicenseCode",
				profileSettings.userDataPosition.ExplicitRunTimeLicenseCode );

			XmlAttribute maxActivationsAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxActivations",
				profileSettings.userDataPosition.MaxActivations );
			XmlAttribute activationsAreFloatingAttribute = MenuSerializer.AppendAttribute( profileNode, "ActivationsAreFloating",
				profileSettings.userDataPosition.ActivationsAreFloating );
			XmlAttribute floatingHeartBeatInterval = MenuSerializer.AppendAttribute( profileNode, "FloatingHeartBeatInterval",
				profileSettings.userDataPosition.FloatingHeartBeatInterval );
			Int32 floatingUserExpiresAfter = 0 ;
			LeasePeriodUnit floatingUserExpiresAfterTimeUnit = 0 ;
			MenuSerializer.FromTimeSpan( out floatingUserExpiresAfter, out floatingUserExpiresAfterTimeUnit,
				profileSettings.userDataPosition.FloatingLeasePeriod );
			XmlAttribute floatingUserExpiresAfterAttribute = MenuSerializer.AppendAttribute( profileNode, "FloatingLeasePeriodValue",
				floatingUserExpiresAfter );
			XmlAttribute floatingUserExpiresAfterTimeUnitAttribute = MenuSerializer.AppendAttribute( profileNode, "FloatingLeasePeriodUnits",
				(Int32) floatingUserExpiresAfterTimeUnit );

			XmlAttribute countMaxDaysOfUseAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxUsageDays",
				profileSettings.userDataPosition.MaxUsageDays );
			XmlAttribute countMaxUniqueDaysOfUseAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxUniqueUsageDays",
				profileSettings.userDataPosition.MaxUniqueUsageDays );
			XmlAttribute countMaxDaysOfExecutionAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxExecutions",
				profileSettings.userDataPosition.MaxExecutions );
			XmlAttribute countMaxHoursOfExecutionAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxRuntime",
				profileSettings.userDataPosition.MaxRuntime );
			XmlAttribute countMaxExecutionsAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxCumulativeRuntime", 
				profileSettings.userDataPosition.MaxCumulativeRuntime );
			XmlAttribute countMaxInstancesAttribute = MenuSerializer.AppendAttribute( profileNode, "MaxInstances",
				profileSettings.userDataPosition.MaxInstances );

			XmlAttribute notifyServiceOnValidationAttribute = MenuSerializer.AppendAttribute( profileNode, "NotifyServiceOnValidation",
				profileSettings.userDataPosition.NotifyServiceOnValidation );
			XmlAttribute enableTamperCheckingAttribute = MenuSerializer.AppendAttribute( profileNode, "EnableTamperChecking",
				profileSettings.userDataPosition.EnableTamperChecking );

			XmlAttribute hostAssemblyNameAttribute = MenuSerializer.AppendAttribute( profileNode, "HostAssemblyName",
				profileSettings.userDataPosition.FormatToolbar() );
			XmlAttribute performHostAssemblyStrongNameVerificationAttribute = MenuSerializer.AppendAttribute( profileNode, "PerformHostAssemblyStrongNameVerification",
				profileSettings.userDataPosition.PerformHostAssemblyStrongNameVerification );
			XmlAttribute enableAntiDebuggerProtectionAttribute = MenuSerializer.AppendAttribute( profileNode, "EnableAntiDebuggerProtection",
				profileSettings.userDataPosition.EnableAntiDebuggerProtection );
			
			if ( ! String.IsNullOrEmpty( profileSettings.userDataPosition.AllowedDomains ))
			{
				XmlAttribute AllowedDomainsAttribute = MenuSerializer.AppendAttribute( profileNode, "AllowedDomains",
					profileSettings.userDataPosition.AllowedDomains);
			}

			XmlAttribute hasProfileNameAttribute = MenuSerializer.AppendAttribute( profileNode, "HasProfileName",
				profileSettings.userDataPosition.HasProfileName );
			XmlAttribute detectDateRollbackAttribute = MenuSerializer.AppendAttribute( profileNode, "DetectDateRollback",
				profileSettings.userDataPosition.DetectDateRollback );
			XmlAttribute verifyLocalTimeWithServiceAttribute = MenuSerializer.AppendAttribute( profileNode, "VerifyLocalTimeWithService",
				profileSettings.userDataPosition.VerifyLocalTimeWithService );
			XmlAttribute performCryptoLicensingStrongNameVerificationAttribute = MenuSerializer.AppendAttribute( profileNode, "PerformCryptoLicensingModuleStrongNameVerification",
				profileSettings.userDataPosition.PerformCryptoLicensingModuleStrongNameVerification );
			XmlAttribute disallowInRemoteSessionAttribute = MenuSerializer.AppendAttribute( profileNode, "DisallowInRemoteSession",
				profileSettings.userDataPosition.DisallowInRemoteSession );

			if (profileSettings.wrapperCache.Count > 0)
			{
				XmlNode profileDataFieldsNode = MenuSerializer.AppendElement( profileNode, "DataFields" );
				Dictionary<String, String>.Enumerator dataFieldEnumerator = profileSettings.wrapperCache.GetEnumerator();
				while (dataFieldEnumerator.MoveNext())
				{
                    KeyValuePair<String, String> kvPair = dataFieldEnumerator.Current;
					XmlNode profileDataFieldNode = MenuSerializer.AppendElement(profileDataFieldsNode, "DataField");
					XmlAttribute nameAttribute1 = MenuSerializer.AppendAttribute(profileDataFieldNode, "Name", kvPair.Key);
					XmlAttribute valueAttribute = MenuSerializer.AppendAttribute(profileDataFieldNode, "Value", kvPair.Value);
				}
			}
            
			return profileNode ;
		}

		private String BatchBuildSolution()
		{
			String featureDelimStr = String.Empty ;

			StringEnumerator featureNameEnumerator = keywordsDisposed.GetEnumerator();
			while ( featureNameEnumerator.MoveNext() )
			{
				String featureName = featureNameEnumerator.Current ;
				featureDelimStr += featureName+"," ;
			}

			featureDelimStr = featureDelimStr.TrimEnd(',') ;
			return featureDelimStr ;
		}

		public String GetFeatureName( int featureNumber )
		{
			if (keywordsDisposed != null)
			{
				if ( featureNumber >= 1 && featureNumber <= keywordsDisposed.Count )
				{
					return keywordsDisposed[featureNumber-1] ;
				}
			}

			return "" ;
		}

		public void SetFeatureName( int featureNumber, String featureName )
		{
			if ( keywordsDisposed == null )
			{
				keywordsDisposed = new StringCollection();
			}

			for ( int i = keywordsDisposed.Count ; i < featureNumber ; i++ )
			{
				keywordsDisposed.Add( "" );
			}

			keywordsDisposed[featureNumber-1] = featureName ;
		}
        
        public string ProjectFilePath
        {
            get
            {
                return valuesEnabled;
            }
        }
		
        [MethodImpl( MethodImplOptions.PreserveSig )]
		public void InitUserData()
		{
			firstLine = false ;

			if ( Evaluate() )
			{
				throw new Exception("Generic RSA Error") ;
			}

			if (string.IsNullOrEmpty(reasonList) && (firstNode != null))
			{
				firstLine = true ;
				UserData = firstNode.GetUserData() ;
			}
		}

        internal static bool Evaluate()
        {
            if (!urlMap)
            {
                urlMap = true;
                childHandler = ProcessDatabase();
            }
            return childHandler;
        }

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
        
		internal static bool IncreaseFeature( ServerSite feature )
		{
			return ( activeSession.IsFeaturePresent ( (LicenseFeatures)feature, false ) ) ;
		}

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
				return previousReason ;
			}
		}

		internal bool get_LoadDeployment()
		{
            return (namesHandle & ProjectStack.rootFont) != 0;
		}

		internal bool get_TestFile()
		{
            return (namesHandle & ProjectStack.message) != 0;
		}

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
                if (!IncreaseBitmap())
                {
                    throw new Exception(String.Format("Your subscription was valid till {0} and has expired. Please renew your subscription or use a build/version of CryptoLicensing released within your subscription period. To evaluate this build/version, click Help menu-->Switch To Evaluation...", SelectProject()));
                }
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

				lastFont = new string[captionHeader];
				addressEnabled = new string[captionHeader];
				managerHandle = new string[captionHeader];
				keywordsInstance = new string[captionHeader];
				logList = new long[captionHeader];

				foreach ( PluginInfo pluginInfo in propStoreCollection )
				{
					try
					{
						pluginInfo.GetPlugin().OnBeforeGenerate();
					}
					catch
					{}
				}

				bool realStartDate = ( rootAddress != DateTime.MinValue );
				DateTime tempStartDate = DateTime.MinValue;
				for ( int i=0; i<captionHeader; ++i )
				{
					previousReason = i ;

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
						versionInstance = parentData = syncObjectID = addressSet = string.Empty;
						syncObjectList = rootAddress.ToFileTime() ;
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

						if (HasProfileName)
                        {
							lastVersion = GetActiveProfile().optionsHandle;
						}

						versionInstance = ConnectOutline() ;
						if (( versionInstance == null ) || ( versionInstance.Length == 0 ))
						{
							throw new Exception( "Unable to generate a license code" );
						}
						
						lastFont[i] = versionInstance ;
					
						syncObjectID = DeployGroup() ;
						if (( syncObjectID == null ) || ( syncObjectID.Length == 0 ))
						{
							throw new Exception( "Unable to generate a serial code" );
						}

						managerHandle[i] = syncObjectID ;
						logList[i] = rootAddress.ToFileTime() ;

						addressSet = versionInstance ;
						parentData = syncObjectID ;
						foreach ( PluginInfo pluginInfo in propStoreCollection )
						{
							try
							{
								String processedVersionInstance = addressSet ;
								String processedSyncObjectID = parentData ;

								addressEnabled[i] = addressSet ;
								keywordsInstance[i] = parentData ;

								if ( pluginInfo.GetPlugin().ProcessCode( ref processedVersionInstance, ref processedSyncObjectID ))
								{
									if ( ! String.IsNullOrEmpty( processedVersionInstance ))
									{
										addressSet = processedVersionInstance;
									}
									if ( ! String.IsNullOrEmpty( processedSyncObjectID ))
									{
										parentData = processedSyncObjectID;
									}
								}
							}
							catch {}
						}
						addressEnabled[i] = addressSet ;
						keywordsInstance[i] = parentData ;
					}
					finally
					{
						if ((i < (captionHeader - 1)) && (firstLine))
						{
							UserData = String.Empty;
						}
					}
				}
				
				// post-process 
				foreach (PluginInfo pluginInfo in  propStoreCollection)
				{
					try
					{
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
						lastFont = addressEnabled = managerHandle = keywordsInstance = new string[0];
						throw new Exception( pluginInfo.GetPlugin().GetName() + " Plugin: " + exception.Message, exception );
					}
				}
				foreach (PluginInfo pluginInfo in propStoreCollection)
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

				firstTimer.AddGeneratedLicensesToDatabase();
				return lastFont[0] ;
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
				return dataMap;
			}
		}
		internal string DeployGroup()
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
			if ( ( dataMap < 0 ) || ( dataMap >= nextAddress.Count ))
			{
				tempProfile = nextAddress[0] ;
			}
			else
			{
				tempProfile = nextAddress[dataMap] ;
			}

			byte[] indexBytes = new byte[1] ;
			indexBytes[0] = (byte)tempProfile.namesSet ;

			byte[] profileGuid = tempProfile.lastQuery.ToByteArray();

		    byte[] data = BuilderStream.DisconnectGroup(new byte[][] { startDateBytes, startDateByteReversed, dataHeader, inverseStartDateBytes, indexBytes, profileGuid }, ProcessList.CALG_SHA1);
			
			byte[] collector = new byte[data.Length/2];
			Int32 start = ( data[0] % 2 );
			for ( int i=0 ; i<data.Length/2 ; ++i)
			{
				collector[i] = data[ i*2 + start ];
			}

			return MenuSerializer.RemoveConnection( MenuSerializer.IncreaseComponent(MenuSerializer.UncheckRegistry( new byte[][] {inverseStartDateBytes, indexBytes, collector})), "-", previousValues, firstKeywords);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Int64 ValidateSerial(String serial, ref Profile profile )
		{	
			Int64 startTime = 0 ;
			try
			{
				serial = serial.Replace("Z", String.Empty );

				int checkIndex = MenuSerializer.userDataPosition.IndexOf( serial[serial.Length - 1] );
				if ((checkIndex < 0) || (checkIndex > 3))
				{
					return startTime;
				}

				serial = serial.Replace("-", String.Empty);

				byte[] serialBytes = MenuSerializer.OpenVector(serial);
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
				Profile matchingProfile = ConnectIcon( index[0] );
				
				if (matchingProfile == null)
				{
					throw new System.Security.Cryptography.CryptographicException( "The profile against which this serial was generated cannot be found.");
				}

				byte[] profileGuid = matchingProfile.lastQuery.ToByteArray();

				byte[] arrayToMatch = BuilderStream.DisconnectGroup(new byte[][] { b1, a2, dataHeader, a1, index, profileGuid }, ProcessList.CALG_SHA1);

				byte[] collection = new byte[arrayToMatch.Length/2];
				Int32 start = arrayToMatch[0] % 2;
				for ( int i=0 ; i<arrayToMatch.Length/2 ; ++i)
				{
					collection[i] = arrayToMatch[ i*2 + start ];
				}

				if (MenuSerializer.DeleteTemplate( collection, 0, serialBytes, 9, lineCache))
				{
					if (! matchingProfile.dataHeader)
					{
						throw new System.Security.Cryptography.CryptographicException( "The profile against which this serial was generated is not enabled to work in the license service. Enable it via the Profile Settings dialog in the CryptoLicense Generator App.");
					}
					TestBitmap( matchingProfile );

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
		
		public Profile GetProfileFromName( String name )
		{
			foreach ( Profile myProfileSettings in nextAddress )
			{
				if (myProfileSettings.optionsHandle == name)
				{
					return myProfileSettings;
				}
			}
			
			return null ;
		}
		
		[EditorBrowsable(EditorBrowsableState.Never) ]
		public bool IsProfileEnabledWithGetProfile( String profileName )
		{
			Profile profileSettings = GetProfileFromName( profileName );
			if ( profileSettings == null )
			{
				return false ;
			}

			return RebuildPath( profileSettings ) ;
		}

		internal bool RebuildPath( Profile profileSettings )
		{
			return profileSettings.optionsSet ;
		}

		public Profile GetActiveProfile()
		{
			try
			{
				if ( ( dataMap < 0 ) || ( dataMap >= nextAddress.Count ))
				{
					return null ;
				}

				return nextAddress[dataMap];
			}
			catch{}
			return null ;
		}

		public bool SetActiveProfile( String profileName )
		{
			Profile profileSettings = GetProfileFromName( profileName );
			if ( profileSettings == null )
			{
				return false ;
			}		

			TestBitmap( profileSettings );
            return true;
		}

		public Profile AddNewProfile( String name )
		{
			if ( GetProfileFromName( name ) != null )
			{
				throw new InvalidOperationException( "A profile with the same name already exists." );
			}

			Profile res = new Profile(name);
			res.namesSet = FreeAction();
			nextAddress.Add( res );
			return res;
		}

		public void CopySettingsToProfile( Profile p )
		{
			p.userDataPosition.CopyLicenseSettingsFrom( this ) ;
			InsertNode( p ); 
		}

		internal void InsertNode( Profile p )
		{
			PropertiesPlugin licenseeDetails = GetUserDataPluginFromName( "Data Fields" ) as PropertiesPlugin;
			if ( licenseeDetails != null )
			{
				p.wrapperCache.Clear();
				foreach ( Property prop in licenseeDetails.properties )
				{
					if (prop.saveInProfile && prop.currentValue != null )
					{
						p.wrapperCache[prop.name] = prop.currentValue.ToString() ;
					}
				}
			}
		}

		internal void TestBitmap( Profile profileSettings )
		{
            // Update the "current" profile.
			
			Int32 index = nextAddress.IndexOf(profileSettings);
            if (index == -1)
            {
                return;
            }

			CopyLicenseSettingsFrom( profileSettings.userDataPosition );

			if (profileSettings.namesHandle > 0)
			{
				if (profileSettings.userDataPosition.HasDateExpires)
				{
                    if (profileSettings.valuesMap == ExpiryTimeSpanUnit.Days)
                    {
                        rootOutput = DateTime.Now.AddDays(profileSettings.namesHandle);
                    }
                    if (profileSettings.valuesMap == ExpiryTimeSpanUnit.Months)
                    {
						rootOutput = DateTime.Now.AddMonths(profileSettings.namesHandle);
					}
                    if (profileSettings.valuesMap == ExpiryTimeSpanUnit.Years)
                    {
						rootOutput = DateTime.Now.AddYears(profileSettings.namesHandle);
					}
				}
			}

			// Update licensee details.
			PropertiesPlugin licenseeDetails = GetUserDataPluginFromName( "Data Fields" ) as PropertiesPlugin;
			if ( licenseeDetails != null)
			{
				foreach ( Property prop in licenseeDetails.properties )
				{
					if (prop.saveInProfile)
						prop.SetValue(prop.GetDefaultValue().ToString());
				}

				foreach ( KeyValuePair<String, String> kvPair in profileSettings.wrapperCache)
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

			dataMap = index ;	
		}

        protected override void Dispose(bool disposing)
        {

        }
		internal string ConnectOutline()
		{			
			byte[] machineKey = PublishWindow() ;

			byte[] hash = BuilderStream.PublishDirectory( dataHeader, machineKey ) ;

			if ( BuilderStream.CopyToolbox(dataHeader) == 64 )
			{
				return BuilderStream.BuildStore( machineKey, hash, previousValues, firstKeywords );
			}
			else
			{
				return BuilderStream.AddStore( machineKey, hash );
			}
		}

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

		private void SaveTemplate()
		{			
			lastFont = addressEnabled = managerHandle = keywordsInstance = new string[0];
			logList = new long[0] ;

            ReplaceControl();
		}

		public long[] IDs
		{
			get
			{
				return logList ;
			}
		}

		public string[] LicenseCodes
		{
			get
			{
				return lastFont ;
			}
		}

		public string[] ProcessedLicenseCodes
		{
			get
			{
				return addressEnabled;
			}
		}

		public string[] SerialCodes
		{
			get
			{
				return managerHandle ;
			}
		}

		public string[] ProcessedSerialCodes
		{
			get
			{
				return keywordsInstance ;
			}
		}

        internal string FindAspect(IEnumerable mArray, String sep)
		{
			String rs = String.Empty ;

            foreach (Object obj in mArray)
            {
                rs += ((rs.Length > 0) ? sep : String.Empty) + obj.ToString();
            }
            return rs;
		}

		internal string BuildFile()
		{
			String lstr = String.Empty ;

			foreach ( String res in addressEnabled )
			{
				lstr += ((lstr.Length > 0) ? "\r\n" : String.Empty) + res;
			}

			return lstr ;
		}

		internal string ViewMenu()
		{
			String lstr = String.Empty ;

			foreach ( String lac in lastFont )
			{
				lstr += ((lstr.Length > 0) ? "\r\n" : String.Empty)  + lac;
			}

			return lstr ;
		}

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
			firstNode = plugin ;
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public CryptoLicenseGeneratorUserDataPlugin GetActiveUserDataPlugin()
		{
			return firstNode ;
		}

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

        internal static void IncreaseAssistant()
        {
            bool deleted = activeSession.Remove();
            CloneBookmark(null);
        }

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

        internal static String SelectProject()
        {
            return (CloseLine().ToString("dd-MMM-yyyy"));
        }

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

        private void FreeStream()
        {
            bool loaded = activeSession.Load();
        }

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
        
		internal CryptoLicense HideDatabase(String licenseCode)
		{
            String validationKey = GetValidationKey();
            CryptoLicense license = new CryptoLicense(licenseCode, validationKey);
            license.LicenseServiceURL = lastQuery;
            license.LicenseServiceSettingsFilePath = LicenseServiceSettingsFilePath;

			return license;
		}

        internal CryptoLicense OrderPciture()
        {
            if (pathEnabled != null)
            {
                return pathEnabled();
            }
            return new CryptoLicense();
        }

        public event CreateLicenseInstanceHandler CreateLicenseInstance
        {
            add
            {
                CreateLicenseInstanceHandler createHandler = pathEnabled;
                CreateLicenseInstanceHandler prevHandler;
                do
                {
                    prevHandler = createHandler;
                    CreateLicenseInstanceHandler newHandler = (CreateLicenseInstanceHandler)Delegate.Combine(prevHandler, value);
                    createHandler = Interlocked.CompareExchange<CreateLicenseInstanceHandler>(ref pathEnabled, newHandler, prevHandler);
                }
                while (createHandler != prevHandler);

            }
            remove
            {
                CreateLicenseInstanceHandler createHandler = pathEnabled;
                CreateLicenseInstanceHandler prevHandler;
                do
                {
                    prevHandler = createHandler;
                    CreateLicenseInstanceHandler newHandler = (CreateLicenseInstanceHandler)Delegate.Remove(prevHandler, value);
                    createHandler = Interlocked.CompareExchange<CreateLicenseInstanceHandler>(ref pathEnabled, newHandler, prevHandler);
                }
                while (createHandler != prevHandler);
            }
        }

        [MethodImpl( MethodImplOptions.PreserveSig )]
        public String GetValidationKey()
        {
            return CloseNode(optionsHandle);
        }

        internal string CloseNode( FileDictionary fileVersion )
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

		public string ReplacePlaceholders( string str )
		{
			return keywordsEnabled.GetReplacedString( str );
        }

        internal void ReplaceControl()
        {
			keywordsEnabled.SetReplacement( "licensecode", new ReplacementDelegate( (str) => lastFont[previousReason] ));			
			keywordsEnabled.SetReplacement( "processedlicensecode", new ReplacementDelegate( ( str ) => addressEnabled[previousReason] ));
			keywordsEnabled.SetReplacement( "serialcode", new ReplacementDelegate( ( str ) => managerHandle[previousReason] ));
			keywordsEnabled.SetReplacement( "processedserialcode", new ReplacementDelegate( ( str ) => keywordsInstance[previousReason] ));
			keywordsEnabled.SetReplacement( "id", new ReplacementDelegate( ( str ) => logList[previousReason].ToString() ));
			keywordsEnabled.SetReplacement( "index", new ReplacementDelegate( ( str ) => previousReason.ToString() ));			
			keywordsEnabled.SetReplacement( "projectfolder", new ReplacementDelegate( ( str ) =>
				{
					if (String.IsNullOrEmpty(valuesEnabled))
					{
						return String.Empty ;
					}

					try
					{
						return Path.GetDirectoryName(valuesEnabled);
					}
					catch
					{}
					return String.Empty ;
				}));

			keywordsEnabled.SetReplacement( "userdata", new ReplacementDelegate( ( str ) => reasonList ));			

			keywordsEnabled.SetReplacement( "profilename", new ReplacementDelegate( ( str ) =>
				{
					if ( ( dataMap < 0 ) || ( dataMap >= nextAddress.Count ))
					{
						return String.Empty ;
					}

					return nextAddress[dataMap].ToString();
				}));

			keywordsEnabled.SetReplacement( "projectname", new ReplacementDelegate( ( str ) => propStoreList ));
			keywordsEnabled.SetReplacement( "keyname", new ReplacementDelegate( ( str ) => userDataAvailable[currentQuery].Name ));
			keywordsEnabled.SetReplacement( "numlicenses", new ReplacementDelegate( ( str ) => wrapperCache.ToString() ));
			
			keywordsEnabled.SetReplacement( "date", new ReplacementDelegate( ExtractStream ));

			keywordsEnabled.SetReplacement( "dateexpires", new ReplacementDelegate( DeletePage ));

			keywordsEnabled.SetReplacement( "df", new ReplacementDelegate( ( str  ) =>
				{
					try
					{
						PropertiesPlugin licenseeDetails = firstNode as PropertiesPlugin;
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

			keywordsEnabled.SetReplacement( "list", new ReplacementDelegate( LoadComponent ));
			keywordsEnabled.SetReplacement( "featurechecked", new ReplacementDelegate( CloneProcess ));
			keywordsEnabled.SetReplacement( "featurename", new ReplacementDelegate( ChangeRegistry ));
			keywordsEnabled.SetReplacement( "detectdaterollback", new ReplacementDelegate( ListProcess ));
			keywordsEnabled.SetReplacement( "enableantidebuggerprotection", new ReplacementDelegate( ToggleDialog ));
			keywordsEnabled.SetReplacement( "maxusagedays", new ReplacementDelegate( FreeBuilder ));
			keywordsEnabled.SetReplacement( "maxuniqueusagedays", new ReplacementDelegate( TestDirectory ));
			keywordsEnabled.SetReplacement( "maxruntime", new ReplacementDelegate( PrintStub ));
			keywordsEnabled.SetReplacement( "maxcumulativeruntime", new ReplacementDelegate( ShowMenuItem ));
			keywordsEnabled.SetReplacement( "maxinstances", new ReplacementDelegate( EditTextFile ));
			keywordsEnabled.SetReplacement( "maxexecutions", new ReplacementDelegate( UnregisterOutline ));
			keywordsEnabled.SetReplacement( "maxactivations", new ReplacementDelegate( DeleteAssembly ));
			keywordsEnabled.SetReplacement( "activationsarefloating", new ReplacementDelegate( FormatAssistant ));
			keywordsEnabled.SetReplacement( "floatingleaseperiod", new ReplacementDelegate( GenerateCommand ));
			keywordsEnabled.SetReplacement( "floatingheartbeatinterval", new ReplacementDelegate( UncheckAddin ));
			keywordsEnabled.SetReplacement( "machinecode", new ReplacementDelegate( JoinTemplate ));
			keywordsEnabled.SetReplacement( "notifyserviceonvalidation", new ReplacementDelegate( DeleteNetwork ));
			keywordsEnabled.SetReplacement( "verifylocaltimewithservice", new ReplacementDelegate( DeployPackage ));
			keywordsEnabled.SetReplacement( "validatdesigntime", new ReplacementDelegate( AddDrive ));
			keywordsEnabled.SetReplacement( "validatruntime", new ReplacementDelegate( AddBookmark ));
			keywordsEnabled.SetReplacement( "hasseparateruntimelicense", new ReplacementDelegate( CheckAction ));
			keywordsEnabled.SetReplacement( "explicittuntimelicensecode", new ReplacementDelegate( TestMemory ));
			keywordsEnabled.SetReplacement( "alloweddomains", new ReplacementDelegate( RebuildDevice ));
			keywordsEnabled.SetReplacement( "verifycryptolicensingmodule", new ReplacementDelegate( ListContext ));
			keywordsEnabled.SetReplacement( "disallowinremotesession", new ReplacementDelegate( DeleteQueue ));
        }

		internal string ExtractStream( String str )
		{
			if ( String.IsNullOrEmpty(str) )
			{
				return DateTime.Now.ToString( "d" );
			}
			return DateTime.Now.ToString( str );
		}

		internal string LoadComponent( String str )
		{
			return ReduceBuilder( str, "," );
		}

		internal string ReduceBuilder( String arrayList, String sep )
		{
			int index = previousReason ;
			try
			{
				String[] list = arrayList.Split(',');
				StringBuilder stringBuilder = new StringBuilder();
				for ( int i=0 ; i<lastFont.Length ; ++i )
				{
					previousReason = i ;
					for ( int j=0 ; j<list.Length ; ++j )
					{
						string value;
						keywordsEnabled.TryGetKeywordValue( list[j], out value );
						stringBuilder.Append(value).Append(( j==(list.Length-1) ? "\r\n" : sep ));
					}
				}
				return stringBuilder.ToString();
			}
			finally
			{
				previousReason = index;
			}
		}

		internal string ListProcess( String str )
		{
			return IncreaseDisk( DetectDateRollback, str );
		}

		internal string ToggleDialog( String str )
		{
			return IncreaseDisk( EnableAntiDebuggerProtection, str );
		}

		internal string FreeBuilder( String str )
		{
			return parentUrl.ToString();
		}

		internal string TestDirectory( String str )
		{
			return logAvailable.ToString();
		}

		internal string PrintStub( String str )
		{
			return lineList.ToString();
		}

		internal string ShowMenuItem( String str )
		{
			return keywordsInitialized.ToString();
		}

		internal string EditTextFile( String str )
		{
			return containerToken.ToString();
		}

		internal string UnregisterOutline( String str )
		{
			return filterInitialized.ToString();
		}

		internal string DeleteAssembly( String str )
		{
			return fontCollection.ToString();
		}

		internal string FormatAssistant( String str )
		{
			return IncreaseDisk( ActivationsAreFloating, str );
		}

		internal string GenerateCommand( String str )
		{
			return captionAvailable.ToString();
		}

		internal string UncheckAddin( String str )
		{
			return timerInstance.ToString();
		}

		internal string JoinTemplate( String str )
		{
			return MachineCodeAsString;
		}

		internal string DeleteNetwork( String str )
		{
			return IncreaseDisk( NotifyServiceOnValidation, str );
		}

		internal string DeployPackage( String str )
		{
			return IncreaseDisk( VerifyLocalTimeWithService, str );
		}

		internal string RebuildDevice( String str )
		{
			return namesInstance;
		}

		internal string ListContext( String str )
		{
			return IncreaseDisk( PerformCryptoLicensingModuleStrongNameVerification, str );
		}

		internal string DeleteQueue( String str )
		{
			return IncreaseDisk( DisallowInRemoteSession, str );
		}

		internal string AddDrive( String str )
		{
			return IncreaseDisk( ValidAtDesignTime, str );
		}

		internal string AddBookmark( String str )
		{
			return IncreaseDisk( ValidAtRunTime, str );
		}

		internal string CheckAction( String str )
		{
			return IncreaseDisk( HasSeparateRuntimeLicense, str );
		}

		internal string TestMemory( String str )
		{
			return ExplicitRunTimeLicenseCode;
		}

		private string IncreaseDisk( Boolean val, String vType )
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

		internal string CloneProcess( String str )
		{
			int index = -1 ;
			try
			{
				index = int.Parse(str);
			}
			catch { }
			if ( index == -1 )
			{
				index = keywordsDisposed.IndexOf(str);
				if ( index != -1 )
				{
					index++;
				}
			}

			return IsFeaturePresentEx(index, false).ToString();
		}

		internal string ChangeRegistry( String str )
		{
			int index = int.Parse(str)-1 ;
			if ( index >= 0 && index < keywordsDisposed.Count )
			{
				return keywordsDisposed[index];
			}
			return string.Empty;
		}

		internal string DeletePage( String str )
		{
			if ( String.IsNullOrEmpty(str) )
			{
				return rootOutput.ToString( "d" );
			}
			return rootOutput.ToString( str );
		}

		internal object FreeNode( String name )
		{
			try
			{
				if ( generatorCount != null )
				{
					Property prop = generatorCount.GetPropertyByNameIgnoreWhitespace( name );
					if ( prop != null )
					{
						return prop.Value;
					}
				}
			}
			catch {}

			return null;
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifyProcessedLicenseCodeChanged(String newValue)
		{
			addressSet = newValue ;
			addressEnabled[previousReason] = newValue ;
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifyProcessedSerialCodeChanged(String newValue)
		{
			parentData = newValue ;
			keywordsInstance[previousReason] = newValue ;
		}

		internal event EventHandler SettingsChanged
		{
			add
			{
				EventHandler settingsChangedHandler = childCaption;
				EventHandler prevHandler;
				do
				{
					prevHandler = settingsChangedHandler;
					EventHandler newHandler = (EventHandler) Delegate.Combine(prevHandler, value);
					settingsChangedHandler = Interlocked.CompareExchange<EventHandler>(ref childCaption, newHandler, prevHandler);
				}
				while (settingsChangedHandler != prevHandler);

			}
			remove
			{
				EventHandler settingsChangedHandler = childCaption;
				EventHandler prevHandler;
				do
				{
					prevHandler = settingsChangedHandler;
					EventHandler newHandler = (EventHandler) Delegate.Remove(prevHandler, value);
					settingsChangedHandler = Interlocked.CompareExchange<EventHandler>(ref childCaption, newHandler, prevHandler);
				}
				while (settingsChangedHandler != prevHandler);
			}	
		}

		public bool HonorSettingsChangedNotifications
		{
			set
			{
				logCollection = value ;
			}
			get
			{
				return logCollection ;
			}
		}

		[MethodImpl( MethodImplOptions.PreserveSig )]
		public void NotifySettingsChanged()
		{
			if ( logCollection )
			{
				if ( childCaption != null )
				{
					childCaption(this, EventArgs.Empty ) ;
				}
			}
		}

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

		public void SetFeature( Int32 bitNum, bool value )
		{
			if ((bitNum < 1) || (bitNum > previousNames))
			{
				throw new ArgumentOutOfRangeException("bitNum");
			}

			int skipCount = (bitNum / 8);
			int octetMask = (bitNum % 8) ;
			if (octetMask != 0)
			{
				skipCount++;
			}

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

		public override LicenseStatus Status
		{
			get
			{
				throw new InvalidOperationException( "The CryptoLicenseGenerator class cannot be used to validate a license. Use the CryptoLicense class for validating.") ;
			}
		}

        public event EventHandler SyncUI
        {
            add
            {
                EventHandler overrideSyncUIHandler = keywordsCache;
                EventHandler prevHandler;
                do
                {
                    prevHandler = overrideSyncUIHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    overrideSyncUIHandler = Interlocked.CompareExchange<EventHandler>(ref keywordsCache, newHandler, prevHandler);
                }
                while (overrideSyncUIHandler != prevHandler);

            }
            remove
            {
                EventHandler overrideSyncUIHandler = keywordsCache;
                EventHandler prevHandler;
                do
                {
                    prevHandler = overrideSyncUIHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    overrideSyncUIHandler = Interlocked.CompareExchange<EventHandler>(ref keywordsCache, newHandler, prevHandler);
                }
                while (overrideSyncUIHandler != prevHandler);
            }
        }

		public void RaiseSyncUI()
		{
			if ( keywordsCache != null)
			{
				keywordsCache(this, EventArgs.Empty ) ;
			}
		}

		public LicenseManagement LicenseManagement
		{
			get
			{
				return firstTimer;
			}
			set
			{
				firstTimer = value;
			}
		}

		internal void DetachActivator()
		{
			DetachActivator( reasonList ) ;
		}

		internal void DetachActivator(string data)
		{
			try
			{
				if (firstNode != null)
				{
					firstNode.SetUserData(data);
				}
			}
			catch{}
		}
		public void AddPluginSearchAssembly(Assembly a)
		{
			previousLine.Add(a);
		}

        private sealed class TextFileFactory : Exception
        {
            internal TextFileFactory(string message) : base(message)
            {
            }
        }
	
	}
}
