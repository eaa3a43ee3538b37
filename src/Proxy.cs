/*
 * Wraps MIDI output calls in a native helper library through P/Invoke, with one binding per
 * process bitness. Core.Init must run first: it creates the lock, a table of 64 slot flags and the
 * bitness value that the Proxy dispatchers use to pick a DLL. Each Proxy claims a free slot on
 * construction and passes that slot index as the port argument of every native call. The native
 * calls return pointers to NUL-terminated ASCII text; ByteArray_to_String copies that text and
 * each method maps known status names to typed exceptions. Device capabilities come back as
 * key/value text that MidiOutCaps parses. A typical order is Init, new Proxy, midiOutOpen,
 * midiOutShortMsg, midiOutClose, DeRegister.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SharpMidi.Exceptions;

namespace SharpMidi
{
    /// <summary>
    /// Bindings to the 32-bit helper DLL; each pointer-returning entry yields ASCII text that
    /// ByteArray_to_String reads.
    /// </summary>
    class Proxy32
    {
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP32.dll")]
        extern internal static uint midiOutGetNumDevsCPP();
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP32.dll")]
        unsafe extern internal static byte* midiOutGetDevCapsCPP(int device_id, uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP32.dll")]
        unsafe extern internal static byte* midiOutOpenCPP(int device_id, uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP32.dll")]
        unsafe extern internal static byte* midiOutCloseCPP(uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP32.dll")]
        unsafe extern internal static byte* midiOutShortMsgCPP(uint port, uint msg);
    }
    /// <summary>
    /// Same entry points in the 64-bit helper DLL; a process can load only native DLLs of its own
    /// bitness, and the dispatchers call into one class only, so only the matching DLL is bound.
    /// </summary>
    class Proxy64
    {
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP64.dll")]
        extern internal static uint midiOutGetNumDevsCPP();
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP64.dll")]
        unsafe extern internal static byte* midiOutGetDevCapsCPP(int device_id, uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP64.dll")]
        unsafe extern internal static byte* midiOutOpenCPP(int device_id, uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP64.dll")]
        unsafe extern internal static byte* midiOutCloseCPP(uint port);
        [System.Runtime.InteropServices.DllImport("SharpMidiCPP64.dll")]
        unsafe extern internal static byte* midiOutShortMsgCPP(uint port, uint msg);
    }

    /// <summary>
    /// Process-wide state shared by every Proxy instance.
    /// </summary>
    public class Core
    {
        /// <summary>
        /// Serves both as the initialized flag (null until Init) and as the monitor guarding
        /// PortStatus.
        /// </summary>
        internal static object LockObject = null;
        /// <summary>
        /// Indexed by slot number, which is the same value each Proxy passes as its port.
        /// </summary>
        internal static bool[] PortStatus;
        /// <summary>
        /// Stays 0 until Init; the dispatchers test only for 32, so any other value routes calls to
        /// the 64-bit DLL.
        /// </summary>
        internal static int BitNess
        {
            get { return bitNess; }
        }
        static int bitNess;

        /// <summary>
        /// Must be called once before any Proxy is constructed; a second call throws
        /// DoubleInitException and leaves the existing state untouched.
        /// </summary>
        public static void Init()
        {
            if (LockObject == null)
            {
                LockObject = new object();
                PortStatus = new bool[64];//64 is the upper limit of proxy objects
                for (int i = 0; i < 64; i++)
                {
                    PortStatus[i] = false;//true==in use, false==not used
                }

                // IntPtr.Size is the pointer size of the running process, so this picks the helper
                // DLL whose bitness matches the process.
                if (System.IntPtr.Size == 4)//32bit process
                    bitNess = 32;
                else//64bit process
                    bitNess = 64;
            }
            else
                throw new DoubleInitException();
        }
    }

    /// <summary>
    /// Owns one slot in Core.PortStatus for its lifetime and at most one open output device at a
    /// time.
    /// </summary>
    public class Proxy
    {
        /// <summary>
        /// Tracks whether the last native open succeeded; midiOutShortMsg refuses to run unless
        /// this is DeviceOpened.
        /// </summary>
        public enum StatusEnum
        {
            /// <summary>
            /// the state when any device is not open.
            /// </summary>
            Free = 0,
            /// <summary>
            /// the state when a device is open.
            /// </summary>
            DeviceOpened = 1
        }
        public StatusEnum Status
        {
            get { return status; }
        }
        StatusEnum status;

        /// <summary>
        /// True while this object holds a slot; port is meaningful only while this is set.
        /// </summary>
        bool registered;
        /// <summary>
        /// Slot index from 0 to 63, passed to every native call so that calls from different Proxy
        /// objects are told apart.
        /// </summary>
        uint port;

        #region Plugin

        /// <summary>
        /// Each dispatcher below forwards unchanged to the Proxy32 or Proxy64 entry point chosen by
        /// Core.BitNess.
        /// </summary>
        static uint midiOutGetNumDevsCPP()
        {
            if (Core.BitNess == 32)
                return Proxy32.midiOutGetNumDevsCPP();
            else
                return Proxy64.midiOutGetNumDevsCPP();
        }
        unsafe static byte* midiOutGetDevCapsCPP(int device_id, uint port)
        {
            if (Core.BitNess == 32)
                return Proxy32.midiOutGetDevCapsCPP(device_id, port);
            else
                return Proxy64.midiOutGetDevCapsCPP(device_id, port);
        }
        unsafe static byte* midiOutOpenCPP(int device_id, uint port)
        {
            if (Core.BitNess == 32)
                return Proxy32.midiOutOpenCPP(device_id, port);
            else
                return Proxy64.midiOutOpenCPP(device_id, port);
        }
        unsafe static byte* midiOutCloseCPP(uint port)
        {
            if (Core.BitNess == 32)
                return Proxy32.midiOutCloseCPP(port);
            else
                return Proxy64.midiOutCloseCPP(port);
        }
        unsafe static byte* midiOutShortMsgCPP(uint port, uint msg)
        {
            if (Core.BitNess == 32)
                return Proxy32.midiOutShortMsgCPP(port, msg);
            else
                return Proxy64.midiOutShortMsgCPP(port, msg);
        }
        #endregion

        #region NonRawCPP

        /// <summary>
        /// Construction fails with NoInitException or ProxyLimitException when Register cannot
        /// claim a slot; a new object starts with no device open.
        /// </summary>
        public Proxy()
        {
            Register();
            this.status = StatusEnum.Free;
        }
        /// <summary>
        /// The finalizer frees the slot and closes any open device, so unreachable proxies give
        /// their slots back when a collection runs. A failed close must not escape the finalizer,
        /// where it would end the process; the slot then stays taken, as after DeRegister throws.
        /// </summary>
        ~Proxy()
        {
            try
            {
                DeRegister();
            }
            catch (midiOutCloseException)
            {
            }
        }
        /// <summary>
        /// Calling it again while registered does nothing, so an object never holds two slots.
        /// </summary>
        public void Register()
        {
            if (registered)
                return;

            if (Core.LockObject == null)
                throw new NoInitException();

            // Forcing a collection and waiting for finalizers lets unreachable Proxy objects run
            // ~Proxy and return their slots before the scan, so a table that looks full may still
            // yield a slot.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            uint i;
            lock (Core.LockObject)
            {
                // Takes the lowest free index; with slots 0 and 1 in use and 2 free, this object
                // gets port 2.
                for (i = 0; i < 64; i++)
                {
                    if (Core.PortStatus[i] == false)
                        break;
                }
                // i reaches 64 only when the loop never broke, meaning every slot is taken.
                if (i == 64)
                    throw new ProxyLimitException();
                this.port = i;

                Core.PortStatus[i] = true;
            }
            registered = true;
        }
        /// <summary>
        /// An open device is closed before the slot is freed; if that close throws, the slot stays
        /// taken and registered stays true.
        /// </summary>
        public void DeRegister()
        {
            if (!registered)
                return;

            if (Core.LockObject == null)
                throw new NoInitException();

            if (this.status == StatusEnum.DeviceOpened)
                midiOutClose();

            lock (Core.LockObject)
            {
                Core.PortStatus[this.port] = false;
            }
            registered = false;
        }

        /// <summary>
        /// Copies bytes up to the first NUL, at most 1024, so longer text is cut at 1024
        /// characters; the bytes "OK" followed by NUL give "OK". A NUL in the first byte gives an
        /// empty string.
        /// </summary>
        unsafe static string ByteArray_to_String(byte* b)
        {
            byte[] s = new byte[1024];
            int i = 0;
            for (i = 0; i < 1024; i++)
            {
                if (*b == '\0')
                    break;
                s[i] = *b;
                b++;
            }
            if (i > 0)
                return System.Text.Encoding.ASCII.GetString(s, 0, i);
            else
                return "";
        }

        /// <summary>
        /// Needs no slot or registration; Convert.ToInt32 throws OverflowException if the native
        /// count exceeds int.MaxValue.
        /// </summary>
        public int midiOutGetNumDevs()
        {
            return Convert.ToInt32(midiOutGetNumDevsCPP());
        }

        /// <summary>
        /// The native text is handed to MidiOutCaps, whose constructor turns a non-success status
        /// into a getcaps exception.
        /// </summary>
        unsafe public MidiOutCaps midiOutGetDevCaps(int device_id)
        {
            if (!registered)
                throw new NotRegisteredException();

            return new MidiOutCaps(ByteArray_to_String(
                midiOutGetDevCapsCPP(device_id, this.port)), device_id);
        }

        /// <summary>
        /// Closing an open device first lets the same Proxy switch devices; the loop repeats only
        /// on MMSYSERR_ALLOCATED, and every other result returns or throws.
        /// </summary>
        unsafe public void midiOutOpen(int device_id)
        {
            if (!registered)
                throw new NotRegisteredException();

            if (status == StatusEnum.DeviceOpened)
                midiOutClose();//close first!

            int i = 0;
            while (true)
            {
                string s = ByteArray_to_String(midiOutOpenCPP(device_id, this.port));
                switch (s)
                {
                    case "MMSYSERR_BADDEVICEID":
                        throw new openBADDEVICEIDException();
                    case "MMSYSERR_INVALPARAM":
                        throw new openINVALPARAMException();
                    case "MMSYSERR_NOMEM":
                        throw new openNOMEMException();
                    case "ERROR":
                        throw new midiOutOpenException("unknown error");
                    case "MMSYSERR_ALLOCATED":
                        // The collection lets finalizers of abandoned Proxy objects close their
                        // devices, which may free the one this open is waiting for.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        // The counter is checked before the increment, so the open is tried four
                        // times in all before it gives up.
                        if (i++ >= 3)
                            throw new openALLOCATEDException();
                        break;
                    // Any text not listed above, including an empty string, is treated as a
                    // successful open.
                    default://:) success
                        status = StatusEnum.DeviceOpened;
                        return;
                }
            }
        }

        /// <summary>
        /// Returns quietly when no device is open; on any error status stays DeviceOpened, so a
        /// later call can retry the close.
        /// </summary>
        unsafe public void midiOutClose()
        {
            if (!registered)
                throw new NotRegisteredException();

            if (status == StatusEnum.Free)
                return;

            string s = ByteArray_to_String(midiOutCloseCPP(this.port));
            switch (s)
            {
                case "MMSYSERR_INVALHANDLE":
                    throw new closeINVALHANDLEException();
                case "MIDIERR_STILLPLAYING":
                    throw new closeSTILLPLAYINGException();
                case "MMSYSERR_NOMEM":
                    throw new closeNOMEMException();
                case "ERROR":
                    throw new midiOutCloseException("unknown error");
                default://:) success
                    status = StatusEnum.Free;
                    return;
            }
        }

        /// <summary>
        /// msg is passed unchanged to the native call; only this method trims the returned text
        /// before matching it.
        /// </summary>
        unsafe public void midiOutShortMsg(uint msg)
        {
            if (!registered)
                throw new NotRegisteredException();

            if (status != StatusEnum.DeviceOpened)
                throw new msgNoDeviceOpenException();

            switch (ByteArray_to_String(midiOutShortMsgCPP(this.port, msg)).Trim())
            {
                case "MIDIERR_BADOPENMODE":
                    throw new msgBADOPENMODEException();
                case "MIDIERR_NOTREADY":
                    throw new msgNOTREADYException();
                case "MMSYSERR_INVALHANDLE":
                    throw new msgINVALHANDLEException();
                case "ERROR":
                    throw new midiOutShortMsgException("unknown error");
                default://:) success
                    return;
            }
        }
        #endregion

        #region classMidiOutCaps
        /// <summary>
        /// Snapshot of one device's capabilities, built once from the native key/value text and
        /// read only through properties.
        /// </summary>
        public class MidiOutCaps
        {
            public int Device_ID
            {
                get { return device_ID; }
            }
            int device_ID;

            public string Name
            {
                get { return name; }
            }
            string name;

            public string ManufacturerCode
            {
                get { return manufacturerCode; }
            }
            string manufacturerCode;

            public string ProductCode
            {
                get { return productCode; }
            }
            string productCode;

            public string DriverVersion
            {
                get { return driverVersion; }
            }
            string driverVersion;

            public TechnologyEnum Technology
            {
                get { return technology; }
            }
            TechnologyEnum technology;

            public int Voices
            {
                get { return voices; }
            }
            int voices;

            public int MaxNotes
            {
                get { return maxNotes; }
            }
            int maxNotes;

            public ushort ChannelMask
            {
                get { return channelMask; }
            }
            ushort channelMask;

            public SupportEnum Support
            {
                get { return support; }
            }
            SupportEnum support;

            #region MoreInfo

            public string TechnologyInEnglish
            {
                get
                {
                    switch (technology)
                    {
                        case TechnologyEnum.FMSYNTH:
                            return "FM synthesizer";
                        case TechnologyEnum.MAPPER:
                            return "Microsoft MIDI mapper";
                        case TechnologyEnum.MIDIPORT:
                            return "MIDI hardware port";
                        case TechnologyEnum.SQSYNTH:
                            return "Square wave synthesizer";
                        case TechnologyEnum.SWSYNTH:
                            return "Software synthesizer";
                        case TechnologyEnum.SYNTH:
                            return "Synthesizer";
                        case TechnologyEnum.WAVETABLE:
                            return "Hardware wavetable synthesizer";
                        default:
                            return "Unknown technology";
                    }
                }
            }

            /// <summary>
            /// Hex without padding: a mask of 0xFFFF gives "0xFFFF" and a mask of 1 gives "0x1".
            /// </summary>
            public string ChannelMaskHEX
            {
                get { return @"0x" + channelMask.ToString("X"); }
            }

            /// <summary>
            /// Joins the description of each set flag with "; " in a fixed order; plus is set only
            /// after the first match, so CACHE|VOLUME gives "Supports patch caching; Supports
            /// volume control" and no flags give an empty string.
            /// </summary>
            public string SupportInEnglish
            {
                get
                {
                    string result = "";
                    string plus = "";

                    if ((support & SupportEnum.CACHE) != 0)
                    {
                        result += "Supports patch caching";
                        plus = "; ";
                    }
                    if ((support & SupportEnum.LRVOLUME) != 0)
                    {
                        result += plus + "Supports separate left and right volume control";
                        plus = "; ";
                    }
                    if ((support & SupportEnum.STREAM) != 0)
                    {
                        result += plus + "Provides direct support for the midiStreamOut function";
                        plus = "; ";
                    }
                    if ((support & SupportEnum.VOLUME) != 0)
                    {
                        result += plus + "Supports volume control";
                    }

                    return result;
                }
            }
            #endregion

            #region Enum

            /// <summary>
            /// Bit values let several capabilities combine into one value, as the constructor does
            /// with |=.
            /// </summary>
            [Flags]
            public enum SupportEnum
            {
                CACHE = 0x0001,
                LRVOLUME = 0x0002,
                STREAM = 0x0004,
                VOLUME = 0x0008
            };
            public enum TechnologyEnum
            {
                MIDIPORT = 0,//Output port (MIDI_PORT)  
                SYNTH = 1,//Generic internal synth (MIDI_SYNTH)  
                SQSYNTH = 2,//Square wave internal synth (MIDI_SQSYNTH) 
                FMSYNTH = 3,//FM internal synth (MIDI_FMSYNTH) 
                MAPPER = 4,//MIDI mapper (MIDI_MAPPER) 
                WAVETABLE = 5,//Hardware wavetable synth (MIDI_WAVETABLE) 
                SWSYNTH = 6//Software synth (MIDI_SWSYNTH)  
            };
            #endregion

            /// <summary>
            /// Expects pairs like "key=:=value" separated by "|:|"; a later duplicate key
            /// overwrites the earlier one. A pair without "=:=" throws IndexOutOfRangeException,
            /// and a missing key throws KeyNotFoundException.
            /// </summary>
            public MidiOutCaps(string s, int device_id)
            {
                string[] pairs, keyAndValue;
                pairs = s.Split(
                    new string[] { "|:|" },
                    StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string e in pairs)
                {
                    keyAndValue = e.Split(new string[] { "=:=" }, StringSplitOptions.None);
                    fields[keyAndValue[0].Trim()] = keyAndValue[1].Trim();
                }

                // Status is checked before any other field is read, so a failed query never tries
                // to parse the remaining values.
                if (fields["status"] != "MMSYSERR_NOERROR")
                    switch (fields["status"].Trim())
                    {
                        case "MMSYSERR_BADDEVICEID":
                            throw new getcapsBADDEVICEIDException();
                        case "MMSYSERR_INVALPARAM":
                            throw new getcapsINVALPARAMException();
                        case "MMSYSERR_NODRIVER":
                            throw new getcapsNODRIVERException();
                        case "MMSYSERR_NOMEM":
                            throw new getcapsNOMEMException();
                        default:
                            throw new midiOutGetDevCapsException("unknown error");
                    }

                device_ID = device_id;

                name = fields["productname"];
                // The manufacturer and product codes are kept as text with a "0x" prefix, not
                // parsed as numbers.
                manufacturerCode = @"0x" + fields["manufacturer_code"];
                productCode = @"0x" + fields["product_code"];
                driverVersion = fields["driverversion"];
                // Convert.ToInt32 throws FormatException on non-numeric text for voices or
                // maxnotes.
                voices = Convert.ToInt32(fields["voices"]);
                maxNotes = Convert.ToInt32(fields["maxnotes"]);
                // Parsed as base 16, so "ffff" gives 65535; a value above FFFF throws
                // OverflowException.
                channelMask = Convert.ToUInt16(fields["channelmask"], 16);
                support = (SupportEnum)0;
                // Names are comma-separated and unknown names are skipped; "CACHE, VOLUME" gives
                // CACHE|VOLUME, value 9.
                foreach (string e in fields["support"].Split(
                    new string[] { "," },
                    StringSplitOptions.RemoveEmptyEntries))
                {
                    switch (e.Trim())
                    {
                        case "CACHE":
                            support |= SupportEnum.CACHE;
                            break;
                        case "LRVOLUME":
                            support |= SupportEnum.LRVOLUME;
                            break;
                        case "STREAM":
                            support |= SupportEnum.STREAM;
                            break;
                        case "VOLUME":
                            support |= SupportEnum.VOLUME;
                            break;
                    }
                }
                // MIDIPORT is kept when the technology text matches no case below.
                technology = TechnologyEnum.MIDIPORT;
                switch (fields["technology"].Trim())
                {
                    case "MIDIPORT":
                        technology = TechnologyEnum.MIDIPORT;
                        break;
                    case "SYNTH":
                        technology = TechnologyEnum.SYNTH;
                        break;
                    case "SQSYNTH":
                        technology = TechnologyEnum.SQSYNTH;
                        break;
                    case "FMSYNTH":
                        technology = TechnologyEnum.FMSYNTH;
                        break;
                    case "MAPPER":
                        technology = TechnologyEnum.MAPPER;
                        break;
                    case "WAVETABLE":
                        technology = TechnologyEnum.WAVETABLE;
                        break;
                    case "SWSYNTH":
                        technology = TechnologyEnum.SWSYNTH;
                        break;
                }
            }

            /// <summary>
            /// Returning the product name lets list controls and string formatting show the device
            /// by name.
            /// </summary>
            public override string ToString()
            {
                return name;
            }
        };
        #endregion
    }
}
