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
			DateTime due = outputHandle;
			while (true)
			{
				if (timerInstance > 0) due = DateTime.Now.AddMinutes(timerInstance);
				// WaitOne takes at most Int32.MaxValue milliseconds (about 24.8 days): a longer wait is made in pieces
				TimeSpan wait;
				do
				{
					wait = due - DateTime.Now;
					if (heartBeatTerminated.WaitOne((int)Math.Min(Math.Max(wait.TotalMilliseconds, 0), int.MaxValue), false)) return;
				}
				while (wait.TotalMilliseconds > int.MaxValue);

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
				// the service renews the activation, not the lease end: the next renewal is one lease period on
				due = DateTime.Now + FloatingLeasePeriod;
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
