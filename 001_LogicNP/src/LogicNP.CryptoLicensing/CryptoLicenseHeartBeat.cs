using System;
using System.Threading;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// Floating licenses: the lease a license service returns with an activated license, and the
	/// heartbeat thread that renews the activation every FloatingHeartBeatInterval minutes.
	/// </summary>
	public partial class CryptoLicense
	{
		public event FloatingHeartBeatHandler FloatingHeartBeat
		{
			add { floatingHeartBeatHandler += value; }
			remove { floatingHeartBeatHandler -= value; }
		}

		// the license carries the date its lease expires
		internal bool HasLeaseExpires
		{
			get { return (handlerSet & XmlFileTable.userDataPosition) != 0; }
		}

		internal bool IsFloatingLeaseExpired()
		{
			return DateTime.Now > outputHandle;
		}

		// the license is an activation already locked to this machine
		internal bool ObtainActivation()
		{
			return HasMachineCode && IsMachineCodeValid();
		}

		// the lease of the local activation has run out and no heartbeat renews it
		internal bool IsLocalLeaseDue()
		{
			return HasLeaseExpires && IsFloatingLeaseExpired();
		}

		private void CryptoLicensingHeartBeatThreadRoutine()
		{
			while (true)
			{
				TimeSpan wait = timerInstance > 0 ? TimeSpan.FromMinutes(timerInstance) : outputHandle - DateTime.Now;
				if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
				if (heartBeatTerminated.WaitOne(wait, false)) return;

				FloatingHeartBeatResult result;
				try
				{
					result = ValidateActivation() ? FloatingHeartBeatResult.Valid : FloatingHeartBeatResult.ReturnedInvalid;
				}
				catch (Exception e)
				{
					lockCollection[LicenseStatus.ActivationFailed] = e;
					result = FloatingHeartBeatResult.LeaseNotRenewed;
				}
				floatingHeartBeatResult = result;
				OnFloatingHeartBeat(result);
				if (result != FloatingHeartBeatResult.Valid) return;
			}
		}

		private void CheckCryptoLicensingHeartBeatThreadRoutine()
		{
			if (!checkCryptoLicensingHeartBeatTerminated.WaitOne(0, false))
			{
				OnFloatingHeartBeat(floatingHeartBeatResult);
			}
		}

		private void OnFloatingHeartBeat(FloatingHeartBeatResult result)
		{
			FloatingHeartBeatHandler handler = floatingHeartBeatHandler;
			if (handler != null) handler(this, new FloatingHeartBeatEventArgs(result));
		}

		// stops the heartbeat thread
		internal void ReduceEditor(bool wait)
		{
			if (heartBeatThread == null) return;
			heartBeatTerminated.Set();
			if (wait) heartBeatThread.Join();
			heartBeatThread = null;
		}

		// stops the thread that reports an expired lease
		private void DeployStub()
		{
			if (checkCryptoLicensingHeartBeatThread == null) return;
			checkCryptoLicensingHeartBeatTerminated.Set();
			checkCryptoLicensingHeartBeatThread.Join();
			checkCryptoLicensingHeartBeatThread = null;
		}
	}
}
