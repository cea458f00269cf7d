using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace LogicNP.CryptoLicensing
{
	public partial class CryptoLicense
	{
		internal virtual CryptoLicenseShadow CreateShadow()
		{
			return new CryptoLicenseShadow(this);
		}

		internal LicenseHelper Helper
		{
			get
			{
				if (cc16e5f30545f362b54248c80baceedad == null) cc16e5f30545f362b54248c80baceedad = CreateHelper();
				return cc16e5f30545f362b54248c80baceedad;
			}
		}

		internal virtual LicenseHelper CreateHelper()
		{
			return new LicenseHelper(this);
		}

		/// <summary>
		/// Gets the maximum number of activations for the given activation context, as stored in the license's user data.
		/// </summary>
		public virtual int GetActivationContextLimit(string activationContext)
		{
			try
			{

				IDictionary ud = ParseUserData(";");

				if (ud != null)
				{
					object max = ud[activationContext];

					if (max != null) try { return int.Parse(max as string); }
						catch (Exception ex) { throw new Exception("Unable to parse context maximum for context " + activationContext + ": " + ex.Message); }
				}

			}
			catch { }

			throw new Exception("Unable to read context maximum for context " + activationContext);
		}

		/// <summary>
		/// The activation context sent to the license service along with the product signature.
		/// </summary>
		public string ActivationContext
		{
			set { cb17d49dde1932ca41c2efd835ba2967e = value; }
			get { return cb17d49dde1932ca41c2efd835ba2967e; }
		}

		/// <summary>
		/// Asks the license service for the activation of this machine and, if a valid license is returned, takes over its settings.
		/// </summary>
		private void QueryActivationStatus()
		{
			cd5227e9522a5e73102bd4f4f7691ea9e |= LicenseStatus.ActivationFailed;

			try
			{
					string[] paramNames = { "productCode", "licenseCode", "protocol" };

				string[] paramValues = { EncryptString(ca47a42cf73227596faea4868d3b92637 + ";" + cb17d49dde1932ca41c2efd835ba2967e), Convert.ToBase64String(GetLocalMachineCode()), c7b07b1315f427afdd292c184cdd284b4 };

				string response = QueryWebService("activationQuery", paramNames, paramValues);

					if (!LicenseUtils.IsNullOrEmpty(response))
					{

						response = DecryptString(response);

						if (!LicenseUtils.IsNullOrEmpty(response))
						{

							if (response == LicenseStatus.LicenseServerMachineCodeInvalid.ToString()) cd5227e9522a5e73102bd4f4f7691ea9e |= LicenseStatus.LicenseServerMachineCodeInvalid;

							else
							{

								CryptoLicense license = new CryptoLicense(response, c20e167182ef4cf69dd8f285e0465d5be);

								if (license != null && license.IsValidPackage())
								{

									ce996f889c75325f9ddfb3b3bc4d6a3fd = true;

									CopySettingsFrom(license);

									ce996f889c75325f9ddfb3b3bc4d6a3fd = false;

									cd5227e9522a5e73102bd4f4f7691ea9e = LicenseStatus.Valid;

									if (ActivationsAreFloating) { if (HasFloatingLeasePeriod) Save(); } else Save();

									DeleteDeactivationRecord();

								}
							}

						}
					}
				}
			catch (System.Exception ex)
			{
				c9f21e3fc2029a3208031a12726de7dfb[LicenseStatus.ActivationFailed] = ex;
			}
		}

		/// <summary>
		/// Asks the license service whether a valid activation exists for this machine.
		/// </summary>
		/// <returns>True if the service returned a valid license, otherwise false.</returns>
		private bool TestForLatestActivation()
		{
			string[] paramNames = { "productCode", "licenseCode", "protocol" };

			string[] paramValues = { EncryptString(ca47a42cf73227596faea4868d3b92637 + ";" + cb17d49dde1932ca41c2efd835ba2967e), Convert.ToBase64String(GetLocalMachineCode()), c7b07b1315f427afdd292c184cdd284b4 };

			string response = QueryWebService("activationQuery", paramNames, paramValues);

			if (!LicenseUtils.IsNullOrEmpty(response))
			{
				response = DecryptString(response);

				if (!LicenseUtils.IsNullOrEmpty(response))
				{
					CryptoLicense license = new CryptoLicense(response, c20e167182ef4cf69dd8f285e0465d5be);
					if (license != null && license.IsValidPackage()) return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Notifies the license service that the application is still running.
		/// </summary>
		private void NotifyActivationService()
		{
			cd5227e9522a5e73102bd4f4f7691ea9e |= LicenseStatus.ServiceNotificationFailed;

			try
			{
				string[] paramNames = { "productCode", "licenseCode", "protocol" };

				string[] paramValues = { EncryptString(ca47a42cf73227596faea4868d3b92637), Convert.ToBase64String(GetLocalMachineCode()), c7b07b1315f427afdd292c184cdd284b4 };

				string response = QueryWebService("serviceNotification", paramNames, paramValues);

				if (!LicenseUtils.IsNullOrEmpty(response))
				{

					response = DecryptString(response);

					if (!LicenseUtils.IsNullOrEmpty(response))
					{
						if (bool.Parse(response)) // clear notification failed if notified
							cd5227e9522a5e73102bd4f4f7691ea9e &= ~LicenseStatus.ServiceNotificationFailed;
					}

				}
			}
			catch (System.Exception ex)
			{
				c9f21e3fc2029a3208031a12726de7dfb[LicenseStatus.ServiceNotificationFailed] = ex;
			}
		}

		internal void OnIsValidTrue()
		{

			if (ce996f889c75325f9ddfb3b3bc4d6a3fd) return;

			try
			{

				if ((ca11cfb5d29306c411d62f8c6e629f8ae & (ActivationOptions.UseServiceForActivationQuery | ActivationOptions.UseActivation)) != (ActivationOptions.UseServiceForActivationQuery | ActivationOptions.UseActivation)) return;
				if ((ca11cfb5d29306c411d62f8c6e629f8ae & (ActivationOptions.DoNotDelayVerification | ActivationOptions.DoNotRequireVerificationBeforeTrialExpires)) != 0) return;

				string[] paramNames = { "productCode", "licenseCode", "protocol" };

				string[] paramValues = { EncryptString(ca47a42cf73227596faea4868d3b92637 + ";" + cb17d49dde1932ca41c2efd835ba2967e), Convert.ToBase64String(GetLocalMachineCode()), c7b07b1315f427afdd292c184cdd284b4 };

				string resp = QueryWebService("serviceLastValidTrue", paramNames, paramValues);

			}
			catch { }
		}

		/// <summary>
		/// Requests a license code for the given serial from the license service.
		/// </summary>
		/// <param name="serial">The purchase code delivered with the product</param>
		/// <returns>A friendly return code associated with the operation</returns>
		public SerialValidationResult GetLicenseFromSerial(string serial)
		{
			return GetLicenseFromSerial(serial, string.Empty);
		}

		/// <summary>
		/// Requests a license code for the given serial from the license service and stores it in LicenseCode.
		/// </summary>
		/// <param name="serial">The purchase code delivered with the product</param>
		/// <param name="userData">The user data sent along with the request</param>
		/// <returns>A friendly return code associated with the operation</returns>
		public SerialValidationResult GetLicenseFromSerial(string serial, string userData)
		{
			try
			{
				if (!IsSerial(serial)) return SerialValidationResult.NotASerial;

				string[] paramNames = { "serialCode", "licenseCode", "userData", "protocol" };

				string[] paramValues = { EncryptString(serial), Convert.ToBase64String(GetLocalMachineCode()), EncryptString(userData), c7b07b1315f427afdd292c184cdd284b4 };

				string response = QueryWebService("serialQuery", paramNames, paramValues);

				response = DecryptString(response);

				if (response != null && response.Length > 0) { LicenseCode = response; return SerialValidationResult.Success; }
			}
			catch (Exception ex)
			{
				c9f21e3fc2029a3208031a12726de7dfb[LicenseStatus.SerialCodeInvalid] = ex;
			}

			return SerialValidationResult.Failed;
		}

		public virtual void InitWebRequest(HttpWebRequest request)
		{
		}

		/// <summary>
		/// Posts the given parameters to the named method of the license service and returns the response text.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		public string QueryWebService(string methodName, string[] paramNames, string[] paramValues)
		{
			if (ca9fb431d95055b598b422d0420830bf0 == null || ca9fb431d95055b598b422d0420830bf0.Length == 0) throw new InvalidOperationException("The serviceUrl is required. It is contained deep in your CryptoLicense project. Refer to your build (LogicNP-CryptoLicensing-Stamped) to find the correct URL.");

			string url = LicenseUtils.UrlCombine(ca9fb431d95055b598b422d0420830bf0, methodName);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			InitWebRequest(request);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			string content = LicenseUtils.UrlEncodeParams(paramNames, paramValues);

			byte[] requestBytes = Encoding.ASCII.GetBytes(content);
			request.ContentLength = requestBytes.Length;

			if (requestBytes.Length > 0)
			{
				using (Stream sw = request.GetRequestStream())
				{
					sw.Write(requestBytes, 0, requestBytes.Length);
					sw.Close();
				}
			}

			WebResponse resp = request.GetResponse();

			StreamReader sr = new StreamReader(resp.GetResponseStream());

			string r = sr.ReadToEnd();

			if (r.Length > 0)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(r);
					r = doc.DocumentElement.InnerText;
				}
				catch { throw new Exception("Invalid response was received from service."); }
			}

			if (r.StartsWith(security006)) throw new LicenseServiceException(r.Substring(security006.Length));

			return r;
		}

		/// <summary>
		/// Call this property to determine if the run time license described will be different than the design time license.
		/// </summary>
		public bool HasSeparateRuntimeLicense
		{
			get
			{
				IsValidPackage();

				return ((ca11cfb5d29306c411d62f8c6e629f8ae & ActivationOptions.HasSeparateRuntimeLicense) != 0);
			}
			set
			{
				if (!cb673b8d4aaf005e3116797e40a7d460b) throw new System.InvalidOperationException("This error only occures when attempting to write this value from the parent class.");

				if (value)
					ca11cfb5d29306c411d62f8c6e629f8ae |= ActivationOptions.HasSeparateRuntimeLicense;
				else
					ca11cfb5d29306c411d62f8c6e629f8ae &= ~ActivationOptions.HasSeparateRuntimeLicense;
			}
		}
	}
}
