using System;
using System.IO;
using System.Windows.Forms;

namespace QuateRel
{
    public static class Operation
    {
        public const string TechnicianMode = "TECH";
        public const string ClientMode = "CLIENT";

        /// <summary>
        /// Kept in the process environment variable QUATERELMODE. It is null until set, is inherited
        /// by processes started afterwards and does not outlive this process.
        /// </summary>
        public static string CurrentMode
        {
            get { return Environment.GetEnvironmentVariable("QUATERELMODE"); }
            set { Environment.SetEnvironmentVariable("QUATERELMODE", value); }
        }

        // Cria uma string com a localização do executável QuateRel para uso em outras classes
        public static string ExecutableFolder = Path.GetDirectoryName(Application.ExecutablePath);
    }
    
    public class IsisChipInfo
    {
        public const int VendorID = 0x451;
        public const int ProductID = 0x9001;
    }

    public class DualmaxChipInfo
    {
        public const int VendorID = 0x1CBE;
        public const int ProductID = 0x3;
    }

    public class FileExtensions
    {
        public const string Hex = ".hex";
        public const string Out = ".out";
        public const string Dea = ".dea";
        public const string Jpg = ".jpg";
        public const string Png = ".png";
        public const string Bmp = ".bmp";
        public const string Pdf = ".pdf";
        public const string Wav = ".wav";
        public const string OrdEv = ".ev";
    }

    internal  class ChosenLanguage
    {
        public string Language  { get; set; }
        public byte   Code      { get; set; }
    }
}
