using Microsoft.Win32;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Media.Effects;
using Xceed.Wpf.Toolkit;

public enum MessageText
{
    SureOfAction,
    EraseCard,
    ChangeLanguage,
    DefaultAction,
    EmptyFile,
    ApplyLanguage,
    AudioError,
    Exception,
    TOCardiomax,
    ChangeLanguageCM,
    Error,
    CloseFile,
    ExportFiles,
    ProgressBar,
    EmptyDirectory,

    /// <summary>
    /// This text message should be used on errors that are a result of a communication error with the QuateRel.
    /// The description should indicate that the user should remove the USB cable from the QuateRel and connect it
    /// again to the computer.
    /// </summary>
    CommunicationFail,
    SendingVoicesFail,
    DownloadingEventsFail,
    DownloadingEventsSuccess,
    DownloadingRecordingsSuccess,
    NoRecordingsFound,
    DownloadingRecordingsFail,
    DoNotSupportRecord,
    ErasingSdCardSuccess,
    ErasingSdCardFail,
    SendingBootloaderSuccess,
    ErasingMemory,
    ErasingMemorySuccess,
    SendingFirmware,
    SendingFirmwareSuccess,
    SendingFirmwareFail,
    ErasingMemoryFail,
    SendingBootloaderFail,
    UpdatingClockSuccess,
    UpdatingClockFail,
    UpdatingVoicesVolumeSuccess,
    UpdatingVoicesVolumeFail,
    ShocksFail,
    ShocksSuccess,
    DownloadingRecordsSuccess,
    UpdateRecommended,
    OpeningEventsFail,
    ErrorExportFiles,
    ErrorOpenFile,
    DataSentSuccessfully,
    UsbError,
    ReceiveError,
    WrongHourFormat,
    UpdateClockDevice,
    RebootDevice
}


public enum MessageButtons
{
    OK,
    OKCancel,
    /// <summary>
    /// Value 2 is skipped, so YesNoCancel is 3, YesNo 4 and Nothing 5, while OK and OKCancel stay 0
    /// and 1.
    /// </summary>
    YesNoCancel = 3,
    YesNo,
    Nothing,
}

namespace QuateRel
{
    enum AutoTestType
    {
        /// <summary>
        /// Explicit values start at 1, so a zero AutoTestType names no member.
        /// </summary>
        Diary = 0x01,
        Weekly = 0x02,
        Monthly = 0x03
    }

    public enum SelectedDevice
    {
        Isis,
        CardioMax,
        DualMax,
        Ion,
        InMax,
    }

    public static class Version
    {
        /// <summary>
        /// Minor and revision are zero-padded to two digits, so 1, 2, 3 gives "v1.02.03".
        /// </summary>
        public const string MajorAndRevision = "v{0}.{1:00}.{2:00}";
        /// <summary>
        /// Same padding with a beta number, so 1, 2, 3 gives "v1.02 Beta 03".
        /// </summary>
        public const string MajorRevisionAndBeta = "v{0}.{1:00} Beta {2:00}";
    }
}
