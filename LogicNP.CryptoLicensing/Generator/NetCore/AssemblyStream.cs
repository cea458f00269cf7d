using System;
using System.Collections.Generic;
using System.Text;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal class AssemblyStream
    {
        #region Internal members

        internal CryptoLicense namesSet;

        internal Dictionary<string, string> optionsHandle = new Dictionary<string, string>();

        private bool userDataPosition;

        #endregion

        #region Constructor

        public AssemblyStream(CryptoLicense license)
        {
            namesSet = license;
        }

        #endregion

        #region Private methods

        private void BuildStore()
        {
            if (!userDataPosition)
            {
                CopyToolbox();
                userDataPosition = true;
            }
        }

        #endregion

        #region Public methods

        public void IncreaseResource()
        {
            AddStore();
        }

        internal virtual bool AddStore()
        {
            byte[] buffer = AddDialog();

            if (buffer == null)
            {
                buffer = new byte[0];
            }

            if (buffer != null)
            {
                namesSet.SaveCustomInfo(buffer);
            }

            return false;
        }

        internal virtual void CopyToolbox()
        {
            userDataPosition = true;

            byte[] buffer = namesSet.LoadCustomInfo();

            if (buffer != null)
            {
                if (buffer.Length > 0)
                {
                    EditPane(buffer);
                }
            }
        }

        internal void PublishDirectory()
        {
            AddStore();
        }

        internal void DetachOptions()
        {
            BuildStore();
        }

        internal void NavigateDialog()
        {
            AddStore();
        }

        private byte[] AddDialog()
        {
            SymbolToken symbolToken = new SymbolToken();

            foreach (string name in optionsHandle.Keys)
            {
                symbolToken.BuildStore(name.ToString());
                symbolToken.BuildStore(optionsHandle[name]?.ToString());
            }

            return symbolToken.IncreaseResource();
        }

        private void EditPane(byte[] buffer)
        {
            optionsHandle.Clear();

            if (buffer != null)
            {
                List<string> data = IncreaseToolbox(Encoding.UTF8.GetString(buffer, 0, buffer.Length));
                for (int q = 0; q < data.Count; q += 2)
                {
                    optionsHandle[data[q]] = data[q + 1];
                }
            }
        }

        internal static List<string> IncreaseToolbox(string data)
        {
            List<string> list = new List<string>();

            if (data == null || data.Length == 0)
            {
                return list;
            }

            int index = 0;
            int start = index;

            while (index < data.Length)
            {
                int i = data.IndexOf('`', index);

                if (i == -1)
                {
                    string value = data.Substring(index, data.Length - index);
                    value = MenuSerializer.CloseAddin(value);
                    list.Add(value);
                    break;
                }

                if (i > 0)
                {
                    if (data[i - 1] == '~')
                    {
                        index = i + 1;
                        continue;
                    }
                }

                if (i == start)
                {
                    list.Add(null);
                }
                else
                {
                    string value = data.Substring(start, i - start);
                    value = MenuSerializer.CloseAddin(value);

                    if (value == "!")
                    {
                        value = string.Empty;
                    }
                    else if (value == "~!")
                    {
                        value = "!";
                    }

                    list.Add(value);
                }

                index = i + 1;
                start = index;
            }

            return list;
        }

        #endregion
    }

    sealed class SymbolToken
    {
        internal System.IO.MemoryStream namesSet;
        internal byte[] optionsHandle;
        static readonly byte[] lastQuery = Encoding.UTF8.GetBytes(MenuSerializer.optionsSet);
        static readonly byte[] dataHeader = Encoding.UTF8.GetBytes("!");
        internal byte[] userDataPosition = new byte[200];

        internal SymbolToken()
        {
            namesSet = new System.IO.MemoryStream();
        }

        internal void BuildStore(string data)
        {
            if (data == null)
            {
                namesSet.Write(lastQuery, 0, lastQuery.Length);
                return;
            }
            if (data.Length == 0)
            {
                namesSet.Write(dataHeader, 0, dataHeader.Length);
                namesSet.Write(lastQuery, 0, lastQuery.Length);

                return;
            }
            if (data.Length == 1)
            {
                if (data == "!")
                {
                    data = "~!";
                }
            }

            data = MenuSerializer.NavigateDatabase(data);
            int count = Encoding.UTF8.GetByteCount(data);

            if (count > userDataPosition.Length)
            {
                userDataPosition = new byte[Math.Max(count, userDataPosition.Length * 2)];
            }

            int date = Encoding.UTF8.GetBytes(data, 0, data.Length, userDataPosition, 0);

            namesSet.Write(userDataPosition, 0, date);
            namesSet.Write(lastQuery, 0, lastQuery.Length);
        }


        internal byte[] IncreaseResource()
        {
            if (optionsHandle != null)
            {
                return optionsHandle;
            }

            if (namesSet.Position == 0)
            {
                return null;
            }

            optionsHandle = namesSet.ToArray();

            return optionsHandle;
        }

        internal void PublishDirectory(byte[] data)
        {
            optionsHandle = data;
        }
    }
}
