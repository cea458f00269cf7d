/*
 * Extends CryptoLicense with four groups of helpers: reading name=value fields out of separated
 * strings, calls to a remote license service, deactivation records in per-user isolated storage,
 * and load/save hooks for custom and evaluation data. Each service call builds parallel
 * names/values arrays, always sends the reason field as settingsFilePath, passes the reply through
 * DecryptString and parses it. Failures are stored in lockCollection under a LicenseStatus key,
 * and a fixed fallback value is returned instead of throwing. The isolated-storage names and the
 * lazily cached record id idEnabled are derived from userDataPosition, so changing that field
 * changes which files later calls touch. Deactivate depends on a fixed order: signature check,
 * local record, server call, then either returning activation data or removing the record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP
{
    namespace CryptoLicensing
    {
        public partial class CryptoLicense
        {
            /// <summary>
            /// Looks up the value of fieldName in text shaped like "Name=Bob;Email=x", where ";" is
            /// the separator. It returns null when there is no match. Example with separator ";"
            /// and userData "EmailTwo=a;Email=b": data becomes ";EmailTwo=a;Email=b". The first hit
            /// at 0 is followed by 'T', so the search resumes at 7, finds ";Email" at 11, sees '='
            /// at 17, and returns "b".
            /// </summary>
            public static string GetUserDataFieldValueFromString(string userData, string fieldName, string separator)
            {
                // Null or empty inputs return null instead of throwing, so callers must treat null
                // as "absent or unusable input".
                if (userData == null || userData == "") return null;
                if (separator == null || separator == "") return null;
                if (fieldName == null || fieldName == "") return null;

                // Add a dummy separator at the beginning so the the separator
                // won't be confused by a fieldName that starts with the same
                // characters, for example "Email" and "EmailTwo".
                string field = separator + fieldName;
                // Prefixing the data as well lets the first field match exactly like the others,
                // and a name that merely ends with fieldName (for example "OtherEmail") cannot
                // match ";Email".
                string data = separator + userData;

                int pos = 0;

                while (pos < data.Length)
                {
                    // Find the field name
                    pos = data.IndexOf(field, pos);
                    // No more occurrences means the field is absent; the loop does not look for
                    // other spellings.
                    if (pos == -1) return null;
                    pos += field.Length;
                    // A field name at the very end of the data with no '=' after it gives null and
                    // ends the search.
                    if (pos >= data.Length) return null;

                    // See whether it is an exact match, or whether it 
                    // a different field name with more common characters.
                    // For example, we found a match to "Email", but the
                    // next character is a "T", so this must have been 
                    // an "EmailTwo" field.
                    if (data[pos] != '=')
                    {
                        // Skipping one character past the mismatch lets IndexOf resume after this
                        // partial hit. If that reaches the end, the loop exits and null is
                        // returned.
                        pos++;
                        continue;
                    }

                    // Now find the data item
                    pos++;
                    // The value runs up to the next separator or to the end of the data. "Email="
                    // at the end yields "", not null, because IndexOf from data.Length returns -1
                    // and Substring(data.Length) is empty.
                    int stop = data.IndexOf(separator, pos);
                    if (stop == -1) return data.Substring(pos);
                    return data.Substring(pos, stop - pos);
                }

                return null;
            }

            /// <summary>
            /// Applies the static lookup to this license's reasonList field, so it returns null
            /// whenever that field is null or empty.
            /// </summary>
            public string GetUserDataFieldValue(string fieldName, string separator)
            {
                return GetUserDataFieldValueFromString(reasonList, fieldName, separator);
            }

            /// <summary>
            /// Splits str into pairs with MenuSerializer.LoadImage and cuts each pair at its first
            /// '='. Pairs without '=' are dropped, and a repeated key keeps its last value. Example
            /// with ";": "a=1;b=x=y;c" gives {a:"1", b:"x=y"}. When ExtractQueue(str) is true the
            /// dictionary is empty, and null is returned only if something throws.
            /// </summary>
            public static Dictionary<string, string>
            ParseStringGetValues(string str, string separator)
            {
                try
                {
                    Dictionary<string, string> fieldValues = new Dictionary<string, string>();
                    if (!MenuSerializer.ExtractQueue(str))
                    {
                        foreach (string pair in MenuSerializer.LoadImage(str, new string[] { separator }))
                        {
                            int equalPos = pair.IndexOf('=');
                            if (equalPos >= 0)
                            {
                                string key = pair.Substring(0, equalPos);
                                string value = pair.Substring(equalPos + 1);
                                // The indexer assignment, unlike Add, lets a duplicate key
                                // overwrite silently instead of throwing.
                                fieldValues[key] = value;
                            }
                        }
                    }
                    return fieldValues;
                }
                catch
                {
                }
                return null;
            }

            /// <summary>
            /// Calls SortComponent and ignores its result, then clears stored evaluation data only
            /// when the ProjectStack.pathLength bit is set in namesHandle.
            /// </summary>
            public void ResetEvaluationInfo()
            {
                bool tmp = SortComponent();
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    EvaluationData.RemoveTemplate();
                }
            }

            /// <summary>
            /// Follows the same SortComponent and namesHandle gating as ResetEvaluationInfo.
            /// Without the ProjectStack.pathLength bit it returns false without consulting
            /// EvaluationData.
            /// </summary>
            [Obsolete("Instead, validate the license using the CryptoLicense.Status property and check for a status code of LicenseStatus.EvaluationTampered")]
            public bool IsEvaluationTampered()
            {
                SortComponent();
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    return EvaluationData.SortSelection;
                }
                return false;
            }

            /// <summary>
            /// Asks the service whether this license is disabled. The result starts at true, so a
            /// thrown call, an unparsable reply or a reply rejected by ExtractQueue all report the
            /// license as disabled.
            /// </summary>
            public bool IsLicenseDisabledInService()
            {
                bool returnValue = true;

                try
                {
                    string[] names = new string[] { "licenseCode", "settingsFilePath" };
                    // Here the license code is EncryptString(userDataPosition); the
                    // activation-count and machine calls below encrypt ShowAspect() instead.
                    string[] values = new string[] { EncryptString(userDataPosition), reason };
                    string result = QueryWebService("IsLicenseDisabled", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to a bool, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            // bool.Parse accepts only "True"/"False" in any case, with surrounding
                            // whitespace. Any other reply throws and is recorded under
                            // NotValidated.
                            returnValue = bool.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return returnValue;
            }

            /// <summary>
            /// Returns the service's activation count for this license and machine. int.MaxValue
            /// means the count could not be read; an exception is stored only when something threw,
            /// not when ExtractQueue rejected the reply.
            /// </summary>
            public int GetCurrentActivationCount()
            {
                int returnValue = int.MaxValue;

                try
                {
                    // Get current activation count
                    string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                    // The machine code is sent as Base64 of GetLocalMachineCode(), so the service
                    // sees the same bytes the local checks use.
                    string[] values = new string[] { EncryptString(ShowAspect()), Convert.ToBase64String(GetLocalMachineCode()), reason };
                    string result = QueryWebService("GetCurrentActivationCount", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to an int, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            returnValue = int.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return returnValue;
            }

            /// <summary>
            /// Same request shape as GetCurrentActivationCount, sent to a different service method,
            /// with the same int.MaxValue fallback. Callers should not treat int.MaxValue as a real
            /// remaining count.
            /// </summary>
            public int GetRemainingActivationCount()
            {
                int returnValue = int.MaxValue;

                try
                {
                    // Get remaining activation count
                    string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                    string[] values = new string[] { EncryptString(ShowAspect()), Convert.ToBase64String(GetLocalMachineCode()), reason };
                    string result = QueryWebService("GetRemainingActivationCount", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to an int, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            returnValue = int.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return returnValue;
            }

            /// <summary>
            /// Unlike IsLicenseDisabledInService, this falls back to false, so any failure reads as
            /// "not activated".
            /// </summary>
            public bool IsCurrentMachineActivated()
            {
                bool returnValue = false;

                try
                {
                    string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                    string[] values = new string[] { EncryptString(ShowAspect()), Convert.ToBase64String(GetLocalMachineCode()), reason };
                    string result = QueryWebService("IsMachineActivated", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to a bool, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            returnValue = bool.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return returnValue;
            }

            /// <summary>
            /// Calls SortComponent for its side effects and ignores its result. Unlike the other
            /// calls, the reply is returned as received, without DecryptString. Failures are
            /// recorded under Deactivated and return null.
            /// </summary>
            public string DeactivateCustomerDeployedLicenseService()
            {
                try
                {
                    bool tmp = SortComponent();
                    string[] names = new string[] { "settingsFilePath" };
                    string[] values = new string[] { reason };
                    string result = QueryWebService("DeactivateCustomerDeployedLicenseService", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        return result;
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.Deactivated] = x;
                }

                return null;
            }

            /// <summary>
            /// Deactivates against the server and returns activation data only if the server
            /// confirms; otherwise it returns null. Every error, including a failed signature
            /// check, is recorded under LicenseStatus.Deactivated instead of being thrown.
            /// </summary>
            public string Deactivate()
            {
                bool serverDeactivationSuccessful = false;

                try
                {
                    // Check if license is usable
                    CheckSignatureValid();

                    // HideGroup writes the local deactivation record before the server is
                    // contacted. If that write fails, no server call is made and the flag stays
                    // false.
                    if (HideGroup())
                    {
                        string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                        string[] values = new string[] { EncryptString(ShowAspect()), Convert.ToBase64String(GetLocalMachineCode()), reason };
                        string result = QueryWebService("Deactivate", names, values);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            // Convert the result back to a bool, if needed
                            result = DecryptString(result);

                            if (!MenuSerializer.ExtractQueue(result))
                            {
                                // Only a reply that parses to true counts as success; "False"
                                // falls through to the cleanup branch just like an error.
                                serverDeactivationSuccessful = bool.Parse(result);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.Deactivated] = x;
                }

                if (serverDeactivationSuccessful)
                {
                    return GetActivationData();
                }
                else
                {
                    // Removes the record written by HideGroup, so a failed or refused deactivation
                    // leaves no local record. This runs even when the record was never created,
                    // and its result is ignored.
                    bool tmp = DeleteDeactivationRecord();

                    return null;
                }
            }

            /// <summary>
            /// Throws when SortComponent returns false. It prefers the exception stored for
            /// SignatureInvalid via GetStatusException and falls back to a generic one. Callers in
            /// this file catch it and record it under Deactivated.
            /// </summary>
            private void CheckSignatureValid()
            {
                if (!SortComponent())
                {
                    Exception x = GetStatusException(LicenseStatus.SignatureInvalid);
                    if (x != null)
                    {
                        throw x;
                    }
                    else
                    {
                        throw new Exception("Cyptographic validation failed - signature invalid");
                    }
                }
            }

            /// <summary>
            /// Local-only variant of Deactivate: after the signature check and a successful record
            /// write it returns GetActivationData(). The record stays in place, and null means the
            /// check or the write failed.
            /// </summary>
            public string DeactivateLocally()
            {
                try
                {
                    // Check if license is usable
                    CheckSignatureValid();

                    if (HideGroup())
                    {
                        return GetActivationData();
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.Deactivated] = x;
                }

                return null;
            }

            /// <summary>
            /// Derives bytes from cancelInstance and dataHeader with BuilderStream.DisconnectGroup
            /// and MenuSerializer.AddProcess. It then combines them with cancelInstance and formats
            /// the result with "-" and 5. Any exception yields null.
            /// </summary>
            internal string GetActivationData()
            {
                try
                {
                    byte[] newMachineCode = BuilderStream.DisconnectGroup(new byte[][] { cancelInstance, dataHeader }, 32771u);
                    newMachineCode = MenuSerializer.AddProcess(newMachineCode);

                    return MenuSerializer.RemoveConnection(MenuSerializer.IncreaseComponent(MenuSerializer.UncheckRegistry(new byte[][] { newMachineCode, cancelInstance })), "-", 5, false);
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Checks keyString against this license: its decoded bytes must hold an 8-byte check
            /// value followed by a machine code. The check is recomputed from that machine code
            /// with the same DisconnectGroup/AddProcess steps used in GetActivationData. Input
            /// shorter than 8 bytes throws inside BlockCopy and returns false.
            /// </summary>
            internal bool BatchBuildDockingPane(string keyString)
            {
                try
                {
                    byte[] keyBytes = MenuSerializer.OpenVector(keyString);

                    // First 8 bytes hold the check value.
                    byte[] versionBytes = new byte[8];
                    Buffer.BlockCopy(keyBytes, 0, versionBytes, 0, 8);

                    // The rest is the machine code
                    byte[] newMachineCode = new byte[keyBytes.Length - 8];
                    Buffer.BlockCopy(keyBytes, 8, newMachineCode, 0, newMachineCode.Length);

                    byte[] cryptoMachineCode = BuilderStream.DisconnectGroup(new byte[][] { newMachineCode, dataHeader }, 32771u);
                    cryptoMachineCode = MenuSerializer.AddProcess(cryptoMachineCode);

                    // Compares only the first 8 bytes of the recomputed value with the supplied
                    // check bytes. A mismatch returns false and leaves all state unchanged.
                    if (!MenuSerializer.DeleteTemplate(versionBytes, 0, cryptoMachineCode, 0, versionBytes.Length))
                    {
                        return false;
                    }

                    // State changes only after a match. Clearing userDataPosition changes every
                    // name later derived from it, except idEnabled if JoinPartition has already
                    // cached it.
                    CleanSymbol(newMachineCode);
                    userDataPosition = string.Empty;
                    managerDisposed = LicenseStatus.Valid;
                    childVariable = ActivatorEventArgs.userDataPosition;

                    return true;
                }
                catch
                {
                }

                return false;
            }

            public string GetRecordGUID(string recordKey)
            {
                // Derives a record name from the license code plus recordKey, so the same key
                // gives different names for different licenses.
                return MenuSerializer.NavigateNetwork(userDataPosition + recordKey);
            }

            /// <summary>
            /// Computes idEnabled once from userDataPosition and keeps it. Later changes to
            /// userDataPosition do not refresh it.
            /// </summary>
            private void JoinPartition()
            {
                if (idEnabled == null)
                {
                    idEnabled = MenuSerializer.NavigateNetwork(userDataPosition, true);
                }
            }

            /// <summary>
            /// Reports whether this license's own deactivation record exists. Any exception reads
            /// as false.
            /// </summary>
            internal bool DeployDeployment()
            {
                try
                {
                    JoinPartition();
                    return IsDeactivationRecordPresent(idEnabled);
                }
                catch
                {
                    // Ignore all exceptions, don't want them to crash our app
                }

                return false;
            }

            /// <summary>
            /// A record counts as present only if the file named recordID exists and its entire
            /// content equals idEnabled. A missing file, an unreadable file or other content all
            /// return false.
            /// </summary>
            public virtual bool IsDeactivationRecordPresent(string recordID)
            {
                try
                {
                    JoinPartition();
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(recordID, FileMode.Open, isoFile))
                        {
                            StreamReader reader = new StreamReader(isoStream);
                            string componentCount = reader.ReadToEnd();
                            reader.Close();

                            // The content is compared with idEnabled, not with recordID, so a
                            // record created under any name passes only if it holds this license's
                            // id.
                            return componentCount == idEnabled;
                        }
                    }
                }
                catch
                {
                }

                return false;
            }

            /// <summary>
            /// Writes the deactivation record under this license's own id. Deactivate and
            /// DeactivateLocally use it as a gate.
            /// </summary>
            internal bool HideGroup()
            {
                JoinPartition();
                return CreateDeactivationRecord(idEnabled);
            }

            /// <summary>
            /// FileMode.Create replaces any existing file of that name, and the content is always
            /// idEnabled regardless of recordID. That makes IsDeactivationRecordPresent(recordID)
            /// true afterwards.
            /// </summary>
            public virtual bool CreateDeactivationRecord(string recordID)
            {
                try
                {
                    JoinPartition();
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(recordID, FileMode.Create, isoFile))
                        {
                            StreamWriter writer = new StreamWriter(isoStream);
                            writer.Write(idEnabled);
                            writer.Close();
                            return true;
                        }
                    }
                }
                catch
                {
                    // Ignore all exceptions, don't want them to crash our app
                }

                return false;
            }

            /// <summary>
            /// Removes the record named after this license's cached id. It returns false if
            /// anything throws.
            /// </summary>
            public bool DeleteDeactivationRecord()
            {
                try
                {
                    JoinPartition();
                    return DeleteDeactivationRecord(idEnabled);
                }
                catch
                {
                    // Ignore all exceptions, don't want them to crash our app
                }

                return false;
            }

            /// <summary>
            /// Deletes the named file from the per-assembly user store. Any failure returns false
            /// instead of propagating.
            /// </summary>
            public virtual bool DeleteDeactivationRecord(string recordID)
            {
                try
                {
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        isoFile.DeleteFile(recordID);
                        return true;
                    }
                }
                catch
                {
                    // Ignore all exceptions, don't want them to crash our app
                }

                return false;
            }

            /// <summary>
            /// Returns the exception from the service call, or null if it succeeded. The reply
            /// itself is ignored, and unlike the other calls nothing is stored in lockCollection.
            /// </summary>
            public Exception PingLicenseService()
            {
                Exception returnValue = null;

                try
                {
                    string[] names = new string[] { "settingsFilePath" };
                    string[] values = new string[] { reason };
                    QueryWebService("PingLicenseService", names, values);
                }
                catch (Exception x)
                {
                    returnValue = x;
                }

                return returnValue;
            }

            /// <summary>
            /// Asks the service to enable the license. False covers both a "False" reply and any
            /// failure; only exceptions are recorded, under NotValidated.
            /// </summary>
            public bool EnableInLicenseService()
            {
                try
                {
                    string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                    string[] values = new string[] { EncryptString(userDataPosition), Convert.ToBase64String(GetLocalMachineCode()), reason };
                    string result = QueryWebService("EnableLicense", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to a bool, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            return bool.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return false;
            }

            /// <summary>
            /// Mirror of EnableInLicenseService for the DisableLicense method, with the same
            /// false-on-failure rule.
            /// </summary>
            public bool DisableInLicenseService()
            {
                try
                {
                    string[] names = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
                    string[] values = new string[] { EncryptString(userDataPosition), Convert.ToBase64String(GetLocalMachineCode()), reason };
                    string result = QueryWebService("DisableLicense", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        // Convert the result back to a bool, if needed
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            return bool.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.NotValidated] = x;
                }

                return false;
            }
            /// <summary>
            /// Accepts the local clock if it is within 4 hours of the server's UTC time, which is
            /// sent as a Windows file time. Example: server 10:00, local 14:30 gives 4.5 hours, so
            /// the exception is stored under LocalTimeInvalid and false is returned. Exactly 4
            /// hours passes.
            /// </summary>
            private bool BatchBuildPage()
            {
                try
                {
                    string[] names = new string[] { "settingsFilePath" };
                    string[] values = new string[] { reason };
                    string result = QueryWebService("GetServerTime", names, values);

                    if (!MenuSerializer.ExtractQueue(result))
                    {
                        result = DecryptString(result);

                        if (!MenuSerializer.ExtractQueue(result))
                        {
                            // long.Parse or FromFileTimeUtc failures are also caught below and
                            // recorded as LocalTimeInvalid, not as a separate status.
                            DateTime serverTime = DateTime.FromFileTimeUtc(long.Parse(result));
                            DateTime localTime = DateTime.UtcNow;

                            if (Math.Abs((serverTime - localTime).TotalHours) <= 4)
                            {
                                // Local time is reasonably close to server time
                                return true;
                            }
                            else
                            {
                                throw new Exception(string.Format("Local time ({0}) differs from server time ({1})", localTime, serverTime));
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    lockCollection[LicenseStatus.LocalTimeInvalid] = x;
                }

                return false;
            }

            /// <summary>
            /// Stores the path sent as settingsFilePath with every service call in this file. A
            /// null value becomes string.Empty, so reason is never null after the setter runs.
            /// </summary>
            public string LicenseServiceSettingsFilePath
            {
                get
                {
                    return reason;
                }
                set
                {
                    reason = value;
                    if (reason == null) reason = string.Empty;
                }
            }

            /// <summary>
            /// Subscribers are kept in childFont, which LoadCustomInfo checks before touching
            /// isolated storage.
            /// </summary>
            public event LoadSaveCustomInfoEventHandler OnLoadCustomInfo
            {
                add { childFont += value; }
                remove { childFont -= value; }
            }
            /// <summary>
            /// Lets the event supply the data first. If no handler sets optionsHandle, the data is
            /// read from a storage file named from userDataPosition plus "Custom", with
            /// leading/trailing braces trimmed. A missing file or any error returns null.
            /// </summary>
            protected internal virtual byte[] LoadCustomInfo()
            {
                string name;

                if (childFont != null)
                {
                    LoadSaveCustomInfoEventArgs evt = new LoadSaveCustomInfoEventArgs(null);
                    childFont(this, evt);
                    // With several subscribers, all run on the same args object, and the last
                    // value of optionsHandle decides whether storage is skipped.
                    if (evt.optionsHandle)
                    {
                        return evt.namesSet;
                    }
                }

                name = MenuSerializer.NavigateNetwork(userDataPosition + "Custom");
                name = name.Trim(new char[] { '{', '}' });

                try
                {
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(name, FileMode.Open, isoFile))
                        {
                            byte[] info = new byte[isoStream.Length];
                            isoStream.Read(info, 0, info.Length);
                            return info;
                        }
                    }
                }
                catch
                {
                }

                return null;
            }

            public event LoadSaveCustomInfoEventHandler OnSaveCustomInfo
            {
                add { queryLength += value; }
                remove { queryLength -= value; }
            }
            /// <summary>
            /// A handler that sets optionsHandle takes over saving completely. Otherwise the bytes
            /// overwrite the same file LoadCustomInfo reads, and all errors, including a null info,
            /// are silently swallowed.
            /// </summary>
            protected internal virtual void SaveCustomInfo(byte[] info)
            {
                string name;

                if (queryLength != null)
                {
                    LoadSaveCustomInfoEventArgs evt = new LoadSaveCustomInfoEventArgs(info);
                    queryLength(this, evt);
                    if (evt.optionsHandle)
                    {
                        return;
                    }
                }

                name = MenuSerializer.NavigateNetwork(userDataPosition + "Custom");
                name = name.Trim(new char[] { '{', '}' });

                try
                {
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(name, FileMode.Create, isoFile))
                        {
                            isoStream.Write(info, 0, info.Length);
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Subscribers are kept in colorLength, which LoadEvaluationInfo consults before
            /// isolated storage.
            /// </summary>
            public event LoadSaveEvaluationInfoEventHandler OnLoadEvaluationInfo
            {
                add { colorLength += value; }
                remove { colorLength -= value; }
            }
            /// <summary>
            /// Same handler-then-storage order as LoadCustomInfo, but the file name comes from
            /// userDataPosition alone, without the "Custom" suffix.
            /// </summary>
            protected internal virtual byte[] LoadEvaluationInfo()
            {
                string name;

                if (colorLength != null)
                {
                    LoadSaveEvaluationInfoEventArgs evt = new LoadSaveEvaluationInfoEventArgs(null);
                    colorLength(this, evt);
                    if (evt.optionsHandle)
                    {
                        return evt.namesSet;
                    }
                }

                name = MenuSerializer.NavigateNetwork(userDataPosition);
                name = name.Trim(new char[] { '{', '}' });

                try
                {
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(name, FileMode.Open, isoFile))
                        {
                            byte[] info = new byte[isoStream.Length];
                            isoStream.Read(info, 0, info.Length);
                            return info;
                        }
                    }
                }
                catch
                {
                }

                return null;
            }

            public event LoadSaveEvaluationInfoEventHandler OnSaveEvaluationInfo
            {
                add { cancelCache += value; }
                remove { cancelCache -= value; }
            }
            /// <summary>
            /// Writes to the file LoadEvaluationInfo reads unless a handler sets optionsHandle.
            /// FileMode.Create truncates earlier data, and errors are discarded.
            /// </summary>
            protected internal virtual void SaveEvaluationInfo(byte[] info)
            {
                string name;

                if (cancelCache != null)
                {
                    LoadSaveEvaluationInfoEventArgs evt = new LoadSaveEvaluationInfoEventArgs(info);
                    cancelCache(this, evt);
                    if (evt.optionsHandle)
                    {
                        return;
                    }
                }

                name = MenuSerializer.NavigateNetwork(userDataPosition);
                name = name.Trim(new char[] { '{', '}' });

                try
                {
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(name, FileMode.Create, isoFile))
                        {
                            isoStream.Write(info, 0, info.Length);
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// The getter runs SortComponent and ignores its result before returning namesInstance.
            /// The setter throws InvalidOperationException with windowList unless queryAvailable is
            /// true.
            /// </summary>
            public string AllowedDomains
            {
                get
                {
                    bool tmp = SortComponent();
                    return namesInstance;
                }
                set
                {
                    if (!queryAvailable)
                        throw new InvalidOperationException(windowList);
                    namesInstance = value;
                    // Keeps the captionAvailable bit in step with the value: "a.com" sets it,
                    // while null or "" clears it. HasAllowedDomains reads only this bit.
                    if (namesInstance != null && namesInstance.Length > 0)
                    {
                        namesHandle |= ProjectStack.captionAvailable;
                    }
                    else
                    {
                        // Clear any existing flag, but preserve any others we don't know
                        // about for the sake of forward-compatability
                        namesHandle &= ~ProjectStack.captionAvailable;
                    }
                }
            }

            /// <summary>
            /// Reads the flag set by the AllowedDomains setter after calling SortComponent, so it
            /// may reflect state loaded there rather than a value set here.
            /// </summary>
            public bool HasAllowedDomains
            {
                get
                {
                    bool tmp = SortComponent();
                    return ((namesHandle & ProjectStack.captionAvailable) != 0);
                }
            }

            public string ProfileName
            {
                get
                {
                    bool tmp = SortComponent();
                    return lastVersion;
                }
            }

            /// <summary>
            /// Tracks a separate XmlFileTable.dataHeader bit in handlerSet, independent of
            /// ProfileName. The setter needs queryAvailable like AllowedDomains and changes only
            /// that bit.
            /// </summary>
            public bool HasProfileName
            {
                get
                {
                    bool tmp = SortComponent();
                    return ((handlerSet & XmlFileTable.dataHeader) != 0);
                }
                set
                {
                    if (!queryAvailable)
                        throw new InvalidOperationException(windowList);
                    if (value)
                    {
                        handlerSet |= XmlFileTable.dataHeader;
                    }
                    else
                    {
                        handlerSet &= ~XmlFileTable.dataHeader;
                    }
                }
            }
        }
    }
}
