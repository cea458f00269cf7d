namespace LogicNP.CryptoLicensing
{
    using LogicNP.CryptoLicensing.Generator.NetCore;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseProvider : LicenseProvider
    {
        internal static Hashtable licenses = new Hashtable();
        internal static ArrayList runtimeSearchAssemblies = new ArrayList();

        public CryptoLicenseProvider()
        {
        }

        public static void AddRuntimeSearchAssembly(Assembly a)
        {
            runtimeSearchAssemblies.Add(a);
        }

        public static void SetLicense(Type type, CryptoLicense license)
        {
            licenses[type] = license;
        }

        public static CryptoLicense GetLicense(Type type)
        {
            return (licenses[type] as CryptoLicense);
        }

        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                CryptoLicense license = licenses[type] as CryptoLicense;
                if (context.UsageMode == LicenseUsageMode.Designtime)
                {
                    if (license == null)
                    {
                        return null;
                    }
                    if (MenuSerializer.ExtractQueue(license.LicenseCode))
                    {
                        license.Load();
                    }
                    string str3 = license.HasSeparateRuntimeLicense ? license.GetRunTimeLicenseCode() : license.LicenseCode;
                    context.SetSavedLicenseKey(type, str3);
                    return new CryptoLicenseWrapper(license);
                }

                string savedLicenseKey = context.GetSavedLicenseKey(type, null);
                if (!MenuSerializer.ExtractQueue(savedLicenseKey))
                {
                    license.LicenseCode = savedLicenseKey;
                }
                else
                {
                    foreach (Assembly assembly in runtimeSearchAssemblies)
                    {
                        foreach (string resourceName in assembly.GetManifestResourceNames())
                        {
                            if (resourceName.ToLower().EndsWith(".licenses"))
                            {
                                Stream stream = assembly.GetManifestResourceStream(resourceName);
                                if (stream != null)
                                {
                                    BinaryFormatter formatter = new BinaryFormatter();
                                    formatter.Binder = new LicenseKeysBinder();
                                    object[] data = formatter.Deserialize(stream) as object[];
                                    stream.Close();
                                    if (data != null)
                                    {
                                        savedLicenseKey = ((Hashtable) data[1])[type.AssemblyQualifiedName] as string;
                                        if (!MenuSerializer.ExtractQueue(savedLicenseKey))
                                        {
                                            license.LicenseCode = savedLicenseKey;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return new CryptoLicenseWrapper(license);
            }
            catch
            {
            }
            return null;
        }

        private sealed class LicenseKeysBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Hashtable).FullName)
                {
                    return typeof(Hashtable);
                }
                if (typeName == typeof(object[]).FullName)
                {
                    return typeof(object[]);
                }
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }
                throw new SerializationException("Unexpected type in licenses resource: " + typeName);
            }
        }
    }
}
