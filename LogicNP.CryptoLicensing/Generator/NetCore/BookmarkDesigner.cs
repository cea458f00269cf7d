using System;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal class BookmarkDesigner
    {
        #region Private members

        private int lastQuery;
        private int dataHeader;
        private int optionsSet;

        internal CryptoLicense namesHandle;

        private DateTime optionsHandle = DateTime.Now;
        private DateTime userDataPosition = namesSet;

        internal int queryAvailable = -1;

        private static DateTime namesSet = new DateTime(1900, 1, 1);

        private bool valuesMap;

        #endregion

        #region Properties

        internal DateTime ResolveToolbar
        {
            get
            {
                FreePackage();

                return optionsHandle;
            }
        }

        internal DateTime ToggleAction
        {
            get
            {
                FreePackage();

                return userDataPosition;
            }
        }

        internal int DisposeLine
        {
            get
            {
                FreePackage();

                return lastQuery;
            }
            set
            {
                FreePackage();
                lastQuery = value;
                IncreaseToolbox();
            }
        }

        internal int SortActivator
        {
            get
            {
                FreePackage();

                return dataHeader;
            }
            set
            {
                FreePackage();
                dataHeader = value;
                IncreaseToolbox();
            }
        }

        internal int HideBuilder
        {
            get
            {
                FreePackage();

                TimeSpan timeSpan = DateTime.Now.Date - ResolveToolbar.Date;

                int result = 0;

                if (timeSpan.Days < 0 || timeSpan.Days > 0x7fff)
                {
                    result = 0x7fff;
                }
                else
                {
                    result = timeSpan.Days + 1;
                }

                return result;
            }
            set
            {
                FreePackage();
                optionsHandle = DateTime.Now.AddDays(-value);
                IncreaseToolbox();
            }
        }

        internal int ExtractQueue
        {
            get
            {
                FreePackage();

                return optionsSet;
            }
            set
            {
                FreePackage();
                optionsSet = value;
                IncreaseToolbox();
            }
        }

        internal bool SortSelection
        {
            get
            {
                FreePackage();
                if (queryAvailable == -1)
                {
                    queryAvailable = NavigateNetwork() ? 1 : 0;
                }

                return queryAvailable == 1;
            }
        }

        #endregion

        #region Constructor

        public BookmarkDesigner(CryptoLicense license)
        {
            namesHandle = license;
        }

        #endregion

        #region Private methods

        private void FreePackage()
        {
            if (!valuesMap)
            {
                EditPane();
                this.valuesMap = true;
            }
        }

        #endregion

        #region Public methods

        public void RemoveTemplate()
        {
            optionsHandle = DateTime.Now;
            userDataPosition = namesSet;

            lastQuery = 0;
            dataHeader = 0;
            optionsSet = 0;

            IncreaseToolbox();
        }

        internal virtual bool IncreaseToolbox()
        {
            byte[] buffer = UpdateProcess();

            if (buffer != null)
            {
                namesHandle.SaveEvaluationInfo(buffer);
            }

            return false;
        }

        private void DetachMemory()
        {
            dataHeader = 0x7fff;
            lastQuery = 0x7fff;
            optionsSet = 0x7fff;
            optionsHandle = namesSet;
        }

        internal virtual void EditPane()
        {
            this.valuesMap = true;

            byte[] buffer = null;

            try
            {
                buffer = namesHandle.LoadEvaluationInfo();
            }
            catch
            {
                DetachMemory();

                throw;
            }

            if (buffer != null)
            {
                DeleteDevice(buffer);
            }
            else
            {
                IncreaseToolbox();
            }

            if (SortSelection)
            {
                DetachMemory();
            }
        }

        internal void RemoveResource()
        {
            if (handlerSet)
            {
                handlerSet = false;
                lastQuery--;
                userDataPosition = optionsHandle.AddDays(-1);
            }

            if (childVariable)
            {
                childVariable = false;
                dataHeader--;
            }

            IncreaseToolbox();
        }

        internal void GenerateXmlFile()
        {
            if (!SortSelection)
            {
                DateTime now = DateTime.Now;

                if (dataHeader < 0x7fff)
                {
                    dataHeader++;
                    childVariable = true;
                }

                if (now.Date != userDataPosition.Date)
                {
                    if (lastQuery < 0x7fff)
                    {
                        handlerSet = true;
                        lastQuery++;
                    }

                    userDataPosition = now;
                }

                IncreaseToolbox();
            }
        }

        internal bool NavigateNetwork()
        {
            FreePackage();

            if (!namesHandle.EnableTamperChecking)
            {
                return false;
            }

            DateTime now = DateTime.Now;

            if (optionsHandle > now || userDataPosition > now)
            {
                return true;
            }

            return false;
        }

        private byte[] UpdateProcess()
        {
            byte[] buffer = new byte[28];
            int startIndex = 0;

            BitConverter.GetBytes(optionsHandle.ToFileTime()).CopyTo(buffer, startIndex);
            startIndex += 8;

            BitConverter.GetBytes(userDataPosition.ToFileTime()).CopyTo(buffer, startIndex);
            startIndex += 8;

            BitConverter.GetBytes(lastQuery).CopyTo(buffer, startIndex);
            startIndex += 4;

            BitConverter.GetBytes(dataHeader).CopyTo(buffer, startIndex);
            startIndex += 4;

            BitConverter.GetBytes(optionsSet).CopyTo(buffer, startIndex);
            startIndex += 4;

            return buffer;
        }

        private void DeleteDevice(byte[] buffer)
        {
            int startIndex = 0;
            long fileTime;

            fileTime = BitConverter.ToInt64(buffer, startIndex);
            optionsHandle = DateTime.FromFileTime(fileTime);
            startIndex += 8;

            fileTime = BitConverter.ToInt64(buffer, startIndex);
            userDataPosition = DateTime.FromFileTime(fileTime);
            startIndex += 8;

            lastQuery = BitConverter.ToInt32(buffer, startIndex);
            startIndex += 4;

            dataHeader = BitConverter.ToInt32(buffer, startIndex);
            startIndex += 4;

            optionsSet = BitConverter.ToInt32(buffer, startIndex);
            startIndex += 4;
        }

        #endregion

        #region Internal flags

        internal bool handlerSet, childVariable;

        #endregion
    }
}
