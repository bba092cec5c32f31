/*
 * Drives a USB device through LibUsbDotNet bulk transfers. OpenConnection opens the device by
 * vendor and product ID and stores it in usbDevice, which every other method then uses without a
 * null check. Commands go out as 8-byte frames that start with HEADER, and replies are read in a
 * polling loop until a buffer with HEADER in byte 0 arrives. The vendor ID of the open device
 * chooses the endpoint: endpoint 2 for IsisChipInfo.VendorID and endpoint 1 for
 * DualmaxChipInfo.VendorID, and any other vendor makes sending and polling fail. OpenUsbEp06Buffer
 * must run before WriteUsbEp06Buffer, and library USB errors are appended to a log file while a
 * connection is open.
 */
using System;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System.Threading;
using System.IO;

namespace QuateRel
{
    class Communication
    {
        // CS95 - INICIO
        public const int DEA_NUM_PACKAGES = 1440;
        /// <summary>
        /// Sizes used by callers to size packet buffers; CS95 names begin with DEA_ and CS200 names
        /// with ORD_.
        /// </summary>
        public const int DEA_ISIS_PACKAGES_SIZE = 1792;
        public const int DEA_PACK_POINTS_SIZE = 625;
        public const int DEA_DUALMAX_PACKAGES_SIZE = 2547;
        // CS95 - FIM
        // CS200 - INICIO
        public const int ORD_EV_PACK_HEADER_SIZE = 3 * 60;
        public const int ORD_EV_PACK_POINTS_SIZE = 5200;
        public const int ORD_PACK_POINTS_SIZE = 1733;
        // CS200 - FIM
        public const byte HEADER = 0x55;
        public const byte RECORDINGS = 0x56;
        public const byte NO_DATA = 0x57;

        /// <summary>
        /// Shares its value 0x0A with DEA_EVENTS_INFO. GetBufferUSB and ProccessAnswer send it
        /// after reading a reply from the first vendor's device, and ProccessAnswerIon sends it
        /// after every reply.
        /// </summary>
        public const byte RESET_HEADER = 0x0A;

        // CMD Eventos
        // CS95 - INICIO
        public const byte DEA_EVENTS_INFO = 0x0A;

        /// <summary>
        /// These names are paired with the same byte values (READ_FLASH and ORD_EVENTS_INFO are
        /// both 0x0B), so a received code alone does not show which name was meant.
        /// </summary>
        public const byte READ_FLASH = 0x0B;
        public const byte ORD_EVENTS_INFO = 0x0B;

        public const byte READ_ADDR = 0x0C;
        public const byte DEA_EVENTS_PACK = 0x0C;

        public const byte WRITE_AUDIO_SD = 0x0D;
        public const byte ORD_EVENTS_PACK = 0x0D;

        public const byte NUM_SAMPLES = 0x0E;
        public const byte PATIENTS_LIST_INFO = 0x0E;
        // CS95 - FIM

        public const byte UPDATE_DATE_HOUR = 0x0F;

        public const byte ERASE_SD_CARD = 0x10;

        public const byte SD_CARD_ERASED = 0x11;

        public const byte READ_EVENTS = 0x12;

        public const byte SET_LANGUAGE = 0x13;

        public const byte SET_VOLUME = 0x14;

        public const byte REQUEST_RECORDINGS = 0x15;

        public const byte REQUEST_SHOCK = 0x18;
        public const byte SEND_SHOCK = 0x19;

        public const byte UPDATE_AUTOTEST_INFO = 0x1A;
        public const byte UPDATE_OPEN_MESSAGE = 0x1B;

        public const byte VALUE_SHOCK_360 = 170;
        public const byte VALUE_SHOCK_200 = 204;
        public const byte VALUE_SHOCK_ERROR = 0;

        public const byte FLASH_END = 0x64;

        /// <summary>
        /// END_EVENTS equals FLASH_END, and the codes below also reuse values from above:
        /// WRITE_FLASH equals SD_CARD_ERASED, ERASE_FLASH equals READ_EVENTS and RESET_ENDPT_IN
        /// equals SET_VOLUME.
        /// </summary>
        public const byte END_EVENTS = 0x64;
        public const byte NEW_VOICE_DATA = 0x65;
        public const byte ORD_EVENTS_PACK_HEADER = 0x65;
        public const byte FIRST_VOICE_DATA = 0x66;
        public const byte ORD_EVENTS_PACK_PTS_HEAD = 0x66;
        public const byte FLASH_START = 0x67;
        public const byte ORD_EVENTS_PACK_PTS_TAIL = 0x67;
        public const byte AUDIO_MICROFONE = 0x68;
        public const byte AUDIO_HEADER = 0x69;

        public const byte WRITE_FLASH = 0x11;

        public const byte ERASE_FLASH = 0x12;

        public const byte RESET_ENDPT_IN = 0x14;

        public const byte RESET_PTR_FLASH = 0x16;

        public const byte END_OF_WRITE = 0x17;

        public const byte FLASH_READY = 0x40;

        public const byte ERASED_SECTOR = 0x04;

        public const byte ERASED_FLASH = 0x08;

        /// <summary>
        /// Null until OpenConnection finds a device and null again after CloseConnection. The
        /// transfer methods dereference it directly, so calling them without an open connection
        /// throws NullReferenceException.
        /// </summary>
        private UsbDevice usbDevice;
        /// <summary>
        /// Endpoint 6 keeps a single cached writer. The endpoint 1 and 2 writers are opened again
        /// on every call.
        /// </summary>
        private UsbEndpointWriter usbEpWr;

        public bool OpenConnection(int PID, int VID)
        {
            // UsbDeviceFinder takes the vendor ID first, but this method takes the product ID
            // first, so callers must pass (PID, VID).
            UsbDeviceFinder deviceFinder = new UsbDeviceFinder(VID, PID);

            usbDevice = UsbDevice.OpenUsbDevice(deviceFinder);

            if (usbDevice != null)
            {
                // With a whole-device driver, configuration 1 must be selected and interface 0
                // claimed before bulk transfers. With other drivers the cast yields null and these
                // steps are skipped.
                IUsbDevice wholeUsbDevice = usbDevice as IUsbDevice;

                if (!ReferenceEquals(wholeUsbDevice, null))
                {
                    wholeUsbDevice.SetConfiguration(1);
                    wholeUsbDevice.ClaimInterface(0);
                }

                // UsbErrorEvent is static on UsbDevice, so CloseConnection removes this
                // subscription again.
                UsbDevice.UsbErrorEvent += UsbErrorEvent;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Does nothing if no device was opened. Otherwise the interfaces are released, the
        /// endpoints are disposed and the device is closed, and only then is the shared field
        /// cleared and the library shut down with UsbDevice.Exit.
        /// </summary>
        public void CloseConnection()
        {
            if (usbDevice != null)
            {
                if (usbDevice.IsOpen)
                {
                    IUsbDevice wholeUsbDevice = usbDevice as IUsbDevice;

                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        wholeUsbDevice.ReleaseInterface(0);
                        wholeUsbDevice.ReleaseInterface(1);
                        wholeUsbDevice.Close();
                    }

                    // The loop always disposes entry 0, so it ends only because disposing an
                    // endpoint removes it from ActiveEndpoints.
                    while (usbDevice.ActiveEndpoints.Count > 0)
                        usbDevice.ActiveEndpoints[0].Dispose();

                    usbDevice.ActiveEndpoints.Clear();
                    usbDevice.Close();
                }
                usbDevice = null;
                UsbDevice.UsbErrorEvent -= UsbErrorEvent;

                UsbDevice.Exit();
            }
        }

        public bool OpenUsbEp06Buffer()
        {
            // Returns false when the device reports no endpoint 6 information. In that case
            // usbEpWr is still assigned, so a later WriteUsbEp06Buffer uses that writer anyway.
            usbEpWr = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep06, EndpointType.Bulk);

            if (usbEpWr.EndpointInfo == null)
            {
                return false;
            }
            return true;
        }

        // escreve no barramento de endereco como acontece, tem que fazer para cada identificador
        public bool WriteUsbEp01Buffer(byte[] buffer)
        {
            ErrorCode ec = ErrorCode.None;
            int comprimento;
            // A new writer is opened on each call and the write has a 5000 ms timeout. The count
            // of bytes written is discarded, so only the error code decides the result.
            UsbEndpointWriter writer = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep01, EndpointType.Bulk);

            ec = writer.Write(buffer, 5000, out comprimento);

            if (ec != ErrorCode.None)
                return false;

            return true;
        }

        public bool WriteUsbEp02Buffer(byte[] buffer)
        {
            try
            {
                ErrorCode ec = ErrorCode.None;
                int comprimento;
                // Same as the endpoint 1 write, but on endpoint 2, and any exception is passed on
                // to the caller.
                UsbEndpointWriter writer = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep02, EndpointType.Bulk);

                ec = writer.Write(buffer, 5000, out comprimento);
                if (ec != ErrorCode.None)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool WriteUsbEp06Buffer(byte[] buffer)
        {
            ErrorCode ec = ErrorCode.None;
            int comprimento;

            // Uses the writer cached by OpenUsbEp06Buffer, with a 6000 ms timeout.
            ec = usbEpWr.Write(buffer, 6000, out comprimento);
            if (ec != ErrorCode.None)
                return false;

            return true;
        }

        public bool ReadUsbEp01Buffer(out byte[] buffer, int bufferSize)
        {
            ErrorCode ec;
            int comprimento;
            // The caller always receives a fresh zeroed array of bufferSize bytes. The byte count
            // from the read is ignored, so after a short read the tail of the array stays zero.
            buffer = new byte[bufferSize];

            UsbEndpointReader reader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep01, buffer.Length, EndpointType.Bulk);

            ec = reader.Read(buffer, 6000, out comprimento);
            if (ec != ErrorCode.None)
                return false;
            else
                return true;
        }


        public bool ReadUsbEp02Buffer(out byte[] buffer, int bufferSize)
        {
            ErrorCode ec;
            int comprimento;
            buffer = new byte[bufferSize];

            UsbEndpointReader reader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep02, buffer.Length, EndpointType.Bulk);

            // Endpoint 2 reads wait up to 30000 ms, five times the endpoint 1 timeout, so each
            // polling attempt on the first vendor's device can block much longer.
            ec = reader.Read(buffer, 30000, out comprimento);
            if (ec != ErrorCode.None)
                return false;
            else
                return true;
        }


        public bool SendUsbCommand(byte code)
        {
            // Expands to SendUsbCommand(code, 0, 0, 0).
            return SendUsbCommand(code, 0);
        }

        public bool SendUsbCommand(byte Cod1USB, byte Cod2USB)
        {
            return SendUsbCommand(Cod1USB, Cod2USB, 0, 0);
        }
        // aqui manda o dado para o firmware
        public bool SendUsbCommand(byte Cod1USB, byte Cod2USB, byte value1, byte value2)
        {
            // Frame layout: byte 0 is HEADER, bytes 1 to 3 are zero, byte 4 is Cod1USB, byte 5 is
            // Cod2USB, and bytes 6 and 7 are the two values. For example,
            // SendUsbCommand(RESET_HEADER) sends 55 00 00 00 0A 00 00 00.
            byte[] parametros = new byte[8];
            Array.Clear(parametros, 0, parametros.Length);

            parametros[0] = HEADER;
            parametros[4] = Cod1USB;
            parametros[5] = Cod2USB;
            parametros[6] = value1;
            parametros[7] = value2;

            //escreve no barramento  de endereco o Channel que foi passado em code 
            switch (usbDevice.UsbRegistryInfo.Vid)
            {
                case IsisChipInfo.VendorID:
                    return WriteUsbEp02Buffer(parametros);
                case DualmaxChipInfo.VendorID:
                    return WriteUsbEp01Buffer(parametros);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sleeps for time ms before each read and stops after at most 10 reads or as soon as byte
        /// 0 is HEADER. The result reports only transfer success, not whether HEADER was seen, so
        /// callers must check buffer[0] themselves.
        /// </summary>
        public bool GetBufferUSB(out byte[] buffer, int bufferSize, int time)
        {
            buffer = new byte[bufferSize];

            try
            {
                // The new buffer is zeroed, so at least one read always happens. If bufferSize is
                // 0, the index throws and the catch returns false.
                for (int tentativas = 0; tentativas < 10 && buffer[0] != HEADER; tentativas++)
                {
                    Thread.Sleep(time);
                    switch (usbDevice.UsbRegistryInfo.Vid)
                    {
                        case IsisChipInfo.VendorID:
                            if (!ReadUsbEp02Buffer(out buffer, buffer.Length))
                                return false;
                            break;
                        case DualmaxChipInfo.VendorID:
                            if (!ReadUsbEp01Buffer(out buffer, buffer.Length))
                                return false;
                            break;
                        default:
                            return false;
                    }
                }
                switch (usbDevice.UsbRegistryInfo.Vid)
                {
                    case IsisChipInfo.VendorID:
                        return this.SendUsbCommand(RESET_HEADER);
                    default:
                        return true;
                }
            }
            catch
            {
                // Any exception, including one from a null usbDevice, is reported as false.
                return false;
            }
        }

        /// <summary>
        /// Reads 2048-byte buffers until one has HEADER at byte 0 and expectedValue at byte 4, for
        /// at most tries reads. With tries of 0 no read happens, and the untouched zero buffer
        /// makes the check below return false.
        /// </summary>
        public bool ProccessAnswer(byte expectedValue, int tries)
        {
            byte[] buffer = new byte[2048];

            int tentativas = 0;
            

            // tenta 'tentativas' vezes funcionar
            for (tentativas = 0; tentativas < tries && (buffer[0] != HEADER || buffer[4] != expectedValue); tentativas++)
            {
                // zerando
                Array.Clear(buffer, 0, buffer.Length);
                
                // leitura
                switch (usbDevice.UsbRegistryInfo.Vid)
                {
                    case IsisChipInfo.VendorID:
                        if (!ReadUsbEp02Buffer(out buffer, buffer.Length))
                            return false;
                        break;
                    case DualmaxChipInfo.VendorID:
                        if (!ReadUsbEp01Buffer(out buffer, buffer.Length))
                            return false;
                        break;
                    default:
                        return false;
                }
            }

            // Running out of tries and matching on the last try both leave tentativas equal to
            // tries, so the buffer is checked again. For example, with tries 3 and a match on the
            // third read, the method goes on to the reset and succeeds.
            if(tentativas == tries)
            {
                if (buffer[0] != HEADER || buffer[4] != expectedValue)
                    return false;
            }

            // fecha canais
            switch (usbDevice.UsbRegistryInfo.Vid)
            {
                case IsisChipInfo.VendorID:
                    return this.SendUsbCommand(RESET_HEADER);
                default:
                    return true;
            }
        }
        

        /// <summary>
        /// Returns the 2048-byte reply on success or a 2-byte zero array on failure, so callers can
        /// tell the outcomes apart by length.
        /// </summary>
        public byte[] ProccessAnswerIon(byte expectedValue, byte expectedValue2, int tries)
        {
            byte[] buffer = new byte[2048];
            byte[] noAnswer = new byte[2];
            int tentativas = 0;

            // Because && binds tighter than ||, a read ends the loop when byte 6 matches either
            // expected value and byte 0 is HEADER or byte 4 is 0x0B. For example, HEADER at byte
            // 0, 0x0A at byte 4 and expectedValue at byte 6 ends the loop. Each attempt first
            // waits 100 ms.
            for (tentativas = 0; tentativas < tries && (buffer[0] != HEADER && buffer[4] != 0x0B || (buffer[6] != expectedValue && buffer[6] != expectedValue2)); tentativas++)
            {
                Array.Clear(buffer, 0, buffer.Length);
                Thread.Sleep(100);
                switch (usbDevice.UsbRegistryInfo.Vid)
                {
                    case IsisChipInfo.VendorID:
                        // Three reads are made per attempt on endpoint 2, and only the last buffer
                        // is tested by the loop condition.
                        if (!ReadUsbEp02Buffer(out buffer, buffer.Length))
                        {
                            return noAnswer;
                        }
                        if (!ReadUsbEp02Buffer(out buffer, buffer.Length))
                        {
                            return noAnswer;
                        }
                        if (!ReadUsbEp02Buffer(out buffer, buffer.Length))
                        {
                            noAnswer[0] = 0;
                            return noAnswer;
                        }
                        break;
                    case DualmaxChipInfo.VendorID:
                        if (!ReadUsbEp01Buffer(out buffer, buffer.Length))
                        {
                            noAnswer[0] = 0;
                            return noAnswer;
                        }
                        break;
                    default:
                        {
                            noAnswer[0] = 0;
                            return noAnswer;
                        }
                }
            }

            // This check looks only at bytes 0 and 6, not at byte 4.
            if (tentativas == tries)
            {
                if (buffer[0] != HEADER || (buffer[6] != expectedValue && buffer[6] != expectedValue2))
                {
                    noAnswer[0] = 0;
                    return noAnswer;
                }
            }

            // Sent for every vendor and its result is ignored, so a failed reset still returns the
            // buffer.
            this.SendUsbCommand(RESET_HEADER);

            return buffer;
        }

        /**********************************************
            

            Name:           UsbError Event

            Description:    Error information messages are sent through this event.

        **********************************************/
        private void UsbErrorEvent(object sender, UsbError e)
        {
            // The handler is static-subscribed, so it logs errors from any UsbDevice while
            // subscribed. The file "log" in Operation.ExecutableFolder is created if it is
            // missing. Each entry holds the date, time, Win32 error number and text, and the
            // current stack trace, followed by an extra Environment.NewLine line that separates
            // entries.
            string strfilepath = Operation.ExecutableFolder + @"\log";
            string strFormat = "{0} {1} - Error Code: {2} {3} {4}";

            if (!System.IO.File.Exists(strfilepath))
                System.IO.File.Create(strfilepath).Dispose();
            System.IO.File.AppendAllLines(strfilepath, new[] { string.Format(strFormat, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), e.Win32ErrorNumber, e.Win32ErrorString, Environment.StackTrace), Environment.NewLine });

        }
    }
}
