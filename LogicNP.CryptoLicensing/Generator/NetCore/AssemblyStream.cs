using System;
using System.Collections.Generic;
using System.Text;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal class AssemblyStream
    {
        #region Internal members

        internal CryptoLicense cryptoLicense;

        internal Dictionary<string, string> customInfo = new Dictionary<string, string>();

        private bool loaded;

        #endregion

        #region Constructor

        public AssemblyStream(CryptoLicense license)
        {
            cryptoLicense = license;
        }

        #endregion

        #region Private methods

        private void EnsureLoaded()
        {
            if (!loaded)
            {
                CopyToolbox();
                loaded = true;
            }
        }

        #endregion

        #region Public methods

        public void Save()
        {
            AddStore();
        }

        internal virtual bool AddStore()
        {
            byte[] buffer = Serialize();

            if (buffer == null)
            {
                buffer = new byte[0];
            }

            if (buffer != null)
            {
                cryptoLicense.SaveCustomInfo(buffer);
            }

            return false;
        }

        internal virtual void CopyToolbox()
        {
            loaded = true;

            byte[] buffer = cryptoLicense.LoadCustomInfo();

            if (buffer != null)
            {
                if (buffer.Length > 0)
                {
                    Deserialize(buffer);
                }
            }
        }

        internal void PublishDirectory()
        {
            AddStore();
        }

        internal void Load()
        {
            EnsureLoaded();
        }

        internal void NavigateDialog()
        {
            AddStore();
        }

        private byte[] Serialize()
        {
            CustomInfoWriter writer = new CustomInfoWriter();

            foreach (string name in customInfo.Keys)
            {
                writer.Write(name);
                writer.Write(customInfo[name]);
            }

            return writer.ToArray();
        }

        private void Deserialize(byte[] buffer)
        {
            customInfo.Clear();

            if (buffer != null)
            {
                List<string> data = SplitValues(Encoding.UTF8.GetString(buffer, 0, buffer.Length));
                for (int q = 0; q < data.Count; q += 2)
                {
                    customInfo[data[q]] = data[q + 1];
                }
            }
        }

        internal static List<string> SplitValues(string data)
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
                    value = MenuSerializer.UnescapeSeparator(value);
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
                    value = MenuSerializer.UnescapeSeparator(value);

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

    sealed class CustomInfoWriter
    {
        internal System.IO.MemoryStream stream;
        internal byte[] bytes;
        static readonly byte[] separatorBytes = Encoding.UTF8.GetBytes(MenuSerializer.CustomInfoSeparator);
        static readonly byte[] emptyMarkerBytes = Encoding.UTF8.GetBytes("!");
        internal byte[] buffer = new byte[200];

        internal CustomInfoWriter()
        {
            stream = new System.IO.MemoryStream();
        }

        internal void Write(string data)
        {
            if (data == null)
            {
                stream.Write(separatorBytes, 0, separatorBytes.Length);
                return;
            }
            if (data.Length == 0)
            {
                stream.Write(emptyMarkerBytes, 0, emptyMarkerBytes.Length);
                stream.Write(separatorBytes, 0, separatorBytes.Length);

                return;
            }
            if (data.Length == 1)
            {
                if (data == "!")
                {
                    data = "~!";
                }
            }

            data = MenuSerializer.EscapeSeparator(data);
            int count = Encoding.UTF8.GetByteCount(data);

            if (count > buffer.Length)
            {
                buffer = new byte[Math.Max(count, buffer.Length * 2)];
            }

            int byteCount = Encoding.UTF8.GetBytes(data, 0, data.Length, buffer, 0);

            stream.Write(buffer, 0, byteCount);
            stream.Write(separatorBytes, 0, separatorBytes.Length);
        }


        internal byte[] ToArray()
        {
            if (bytes != null)
            {
                return bytes;
            }

            if (stream.Position == 0)
            {
                return null;
            }

            bytes = stream.ToArray();

            return bytes;
        }

        internal void SetBytes(byte[] data)
        {
            bytes = data;
        }
    }
}
