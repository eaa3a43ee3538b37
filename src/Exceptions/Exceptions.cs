/*
 * Defines the exception hierarchy that the MIDI output wrapper throws, rooted in
 * SharpMidiException so a caller can catch every library failure with one clause. Setup errors
 * (DoubleInitException, NoInitException) sit beside ProxyException, which covers slot handling and
 * the native calls. Each native call has its own family base: the parameterless subclasses each
 * stand for one status string the call's text result can carry, and the base's string constructor
 * carries "unknown error" when that text is "ERROR" (for device capabilities, when the status is
 * any code not listed). Catching a family base therefore catches every specific code for that
 * call.
 */
using System;

namespace SharpMidi.Exceptions
{
    public class SharpMidiException : Exception
    {
        /// <summary>
        /// The message is passed unchanged to Exception, so Message shows it as given.
        /// </summary>
        public SharpMidiException(string msg) :
            base(msg)
        {
        }
    }
    /// <summary>
    /// Core.Init throws this when LockObject is already set, so Init succeeds only once per
    /// process.
    /// </summary>
    public class DoubleInitException : SharpMidiException
    {
        public DoubleInitException() :
            base("SharpMidi has already been initialized.")
        {
        }
    }
    /// <summary>
    /// Register and DeRegister throw this when Core.LockObject is still null, meaning Core.Init has
    /// not run.
    /// </summary>
    public class NoInitException : SharpMidiException
    {
        public NoInitException() :
            base("You must initialize SharpMidi before any work.")
        {
        }
    }
    /// <summary>
    /// Parent of every failure tied to a Proxy object, from slot allocation to each native device
    /// call.
    /// </summary>
    public class ProxyException : SharpMidiException
    {
        public ProxyException(string msg) :
            base(msg)
        {
        }
    }
    /// <summary>
    /// Register throws this when its scan finds no free entry among the 64 in Core.PortStatus, even
    /// after forcing a collection.
    /// </summary>
    public class ProxyLimitException : ProxyException
    {
        public ProxyLimitException() :
            base("Upper limit(64) of proxy objects has been reached.")
        {
        }
    }
    /// <summary>
    /// Thrown by the device-capability, open, close and short-message methods when the Proxy holds
    /// no slot, for example after DeRegister.
    /// </summary>
    public class NotRegisteredException : ProxyException
    {
        public NotRegisteredException() :
            base("Proxy object is not registered.")
        {
        }
    }
    /// <summary>
    /// Base for failures reported while reading device capabilities.
    /// </summary>
    public class midiOutGetDevCapsException : ProxyException
    {
        /// <summary>
        /// Used directly with "unknown error" when the status field matches none of the known
        /// codes.
        /// </summary>
        public midiOutGetDevCapsException(string msg) :
            base(msg)
        {
        }
    }
    /// <summary>
    /// Thrown from the MidiOutCaps constructor when the parsed status field reads
    /// MMSYSERR_BADDEVICEID.
    /// </summary>
    public class getcapsBADDEVICEIDException :
        midiOutGetDevCapsException
    {
        public getcapsBADDEVICEIDException() :
            base("midiOutGetDevCaps: The specified device identifier is out of range.")
        {
        }
    }
    public class getcapsINVALPARAMException :
        midiOutGetDevCapsException
    {
        public getcapsINVALPARAMException() :
            base("midiOutGetDevCaps: The specified pointer or structure is invalid.")
        {
        }
    }
    public class getcapsNODRIVERException :
        midiOutGetDevCapsException
    {
        public getcapsNODRIVERException() :
            base("midiOutGetDevCaps: The driver is not installed.")
        {
        }
    }
    public class getcapsNOMEMException :
        midiOutGetDevCapsException
    {
        public getcapsNOMEMException() :
            base("midiOutGetDevCaps: The system is unable to load mapper string description.")
        {
        }
    }
    /// <summary>
    /// Base for open failures; its string constructor carries "unknown error" when the native open
    /// returns "ERROR".
    /// </summary>
    public class midiOutOpenException : ProxyException
    {
        public midiOutOpenException(string msg) :
            base(msg)
        {
        }
    }
    public class openBADDEVICEIDException :
        midiOutOpenException
    {
        public openBADDEVICEIDException() :
            base("midiOutOpen: The specified device identifier is out of range.")
        {
        }
    }
    public class openINVALPARAMException :
        midiOutOpenException
    {
        public openINVALPARAMException() :
            base("midiOutOpen: The specified pointer or structure is invalid.")
        {
        }
    }
    /// <summary>
    /// Thrown only after the open has been retried, with a forced collection between attempts, and
    /// the device still reports MMSYSERR_ALLOCATED.
    /// </summary>
    public class openALLOCATEDException :
        midiOutOpenException
    {
        public openALLOCATEDException() :
            base("midiOutOpen: The specified resource is already allocated.")
        {
        }
    }
    public class openNOMEMException :
        midiOutOpenException
    {
        public openNOMEMException() :
            base("midiOutOpen: The system is unable to allocate or lock memory.")
        {
        }
    }
    /// <summary>
    /// Base for close failures; when one is thrown the Proxy keeps its DeviceOpened status.
    /// </summary>
    public class midiOutCloseException : ProxyException
    {
        public midiOutCloseException(string msg) :
            base(msg)
        {
        }
    }
    /// <summary>
    /// Thrown when the native close returns the text MMSYSERR_NOMEM.
    /// </summary>
    public class closeNOMEMException :
        midiOutCloseException
    {
        public closeNOMEMException() :
            base("midiOutClose: The system is unable to load mapper string description.")
        {
        }
    }
    public class closeINVALHANDLEException :
        midiOutCloseException
    {
        public closeINVALHANDLEException() :
            base("midiOutClose: The specified device handle is invalid.")
        {
        }
    }
    public class closeSTILLPLAYINGException :
        midiOutCloseException
    {
        public closeSTILLPLAYINGException() :
            base("midiOutClose: Buffers are still in the queue.")
        {
        }
    }
    /// <summary>
    /// Base for short-message failures; its string constructor carries "unknown error" for the
    /// "ERROR" result.
    /// </summary>
    public class midiOutShortMsgException : ProxyException
    {
        public midiOutShortMsgException(string msg) :
            base(msg)
        {
        }
    }
    /// <summary>
    /// Thrown by the managed status check before any native call, when the Proxy has no open
    /// device.
    /// </summary>
    public class msgNoDeviceOpenException :
        midiOutShortMsgException
    {
        public msgNoDeviceOpenException() :
            base("midiOutShortMsg: No device open.")
        {
        }
    }
    public class msgBADOPENMODEException :
        midiOutShortMsgException
    {
        public msgBADOPENMODEException() :
            base("midiOutShortMsg: The application sent a message without a status byte to a stream handle.")
        {
        }
    }
    public class msgNOTREADYException :
        midiOutShortMsgException
    {
        public msgNOTREADYException() :
            base("midiOutShortMsg: The hardware is busy with other data.")
        {
        }
    }
    public class msgINVALHANDLEException :
        midiOutShortMsgException
    {
        public msgINVALHANDLEException() :
            base("midiOutShortMsg: The specified device handle is invalid.")
        {
        }
    }
}
