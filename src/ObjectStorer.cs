using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Keeps one XmlBase object in its own file, under an ALLARIAData root element. The file is read
    /// on first use of Map; a missing or unreadable file gives a new T.
    /// </summary>
    public class ObjectStorer<T> where T : XmlBase, new()
    {
        private const string RootElementName = "ALLARIAData";

        private readonly string _file_name;
        private readonly object _lock = new object();
        private T _map;

        public ObjectStorer(string file_name)
        {
            _file_name = file_name;
        }

        public T Map
        {
            get
            {
                lock (_lock)
                {
                    if (_map == null)
                    {
                        _map = Load();
                    }
                    return _map;
                }
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement(RootElementName));
                Map.SaveToXml(doc, doc.DocumentElement);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file_name)));
                doc.Save(_file_name);
            }
        }

        private T Load()
        {
            T map = new T();
            try
            {
                if (File.Exists(_file_name))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(_file_name);
                    map.LoadFromXml(doc.DocumentElement);
                }
            }
            catch
            {
                map = new T();
            }
            return map;
        }
    }
}
