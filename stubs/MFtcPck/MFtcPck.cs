// Stand-in for the MFtcPck package library, which no registry serves: only the members that
// TalleLio calls. A package is XML (HwPackage > Header, Page > Block); a .b2p holds the same XML
// in windows-1251.
using MFtcPck.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace MFtcPck.Interfaces
{
    /// <summary>
    /// Блок пакета: имя и значение
    /// </summary>
    public interface IBlock
    {
        string BlockName { get; }
        string Value { get; }
    }

    /// <summary>
    /// Страница пакета
    /// </summary>
    public interface IPage
    {
        IEnumerable<IBlock> Blocks { get; }
    }

    /// <summary>
    /// Заголовок пакета
    /// </summary>
    public interface IHeader
    {
        IEnumerable<Version> SupportedVersions { get; }
    }
}

namespace MFtcPck.FtcXml
{
    /// <summary>
    /// Блок: имя в атрибуте, значение в тексте элемента
    /// </summary>
    public class FtcBlock : IBlock
    {
        [XmlAttribute("Name")]
        public string BlockName { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Страница с CRC (guid пакета) и блоками
    /// </summary>
    public class FtcPage : IPage
    {
        [XmlAttribute]
        public string CRC { get; set; }

        [XmlElement("Block")]
        public List<FtcBlock> blocks = new List<FtcBlock>();

        [XmlIgnore]
        public IEnumerable<IBlock> Blocks => blocks;
    }

    /// <summary>
    /// Заголовок с поддерживаемыми версиями
    /// </summary>
    public class FtcHeader : IHeader
    {
        [XmlElement("SupportedVersion")]
        public List<string> versions = new List<string>();

        [XmlIgnore]
        public IEnumerable<Version> SupportedVersions => versions.Select(System.Version.Parse);
    }

    /// <summary>
    /// Пакет
    /// </summary>
    public class HwPackage
    {
        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public int Condition { get; set; }

        [XmlAttribute]
        public string CRC { get; set; }

        public FtcHeader Header { get; set; }

        [XmlElement("Page")]
        public List<FtcPage> pages = new List<FtcPage>();

        [XmlIgnore]
        public IEnumerable<IPage> Pages => pages;

        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Записывает пакет как XML в FileName
        /// </summary>
        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(FileName))
            {
                new XmlSerializer(typeof(HwPackage)).Serialize(writer, this);
            }
        }
    }
}

namespace MFtcPck
{
    /// <summary>
    /// Чтение и запись бинарного пакета (.b2p)
    /// </summary>
    public static class Packager<T>
    {
        /// <summary>
        /// Читает пакет в заданной кодировке; при ошибке заполняет errorMessage и возвращает default(T)
        /// </summary>
        public static T FromFile(string fileName, Encoding encoding, ref string errorMessage)
        {
            try
            {
                using (StreamReader reader = new StreamReader(fileName, encoding))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return default(T);
            }
        }

        /// <summary>
        /// Записывает пакет в поток в windows-1251
        /// </summary>
        public static void Write(T package, Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream, CodePagesEncodingProvider.Instance.GetEncoding(1251));
            new XmlSerializer(typeof(T)).Serialize(writer, package);
            writer.Flush();
        }
    }
}
