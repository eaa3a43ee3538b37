/*
 * A console program that prints the capabilities of each MIDI output device and then plays three
 * notes on one device. It sets up Core before creating the Proxy that all device calls go through.
 * It opens the chosen device, sends note-on and note-off messages, then closes the device and
 * deregisters the proxy. Any SharpMidiException ends the program with exit code 1.
 */
using System;
using System.Threading;
using SharpMidi;
using SharpMidi.Exceptions;

namespace Play
{
    /// <summary>
    /// Lists the MIDI output devices, then plays C, E and G on channel 1 of the device whose id is
    /// the first argument (0 without one).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // Core.Init comes before any Proxy is created, and a second call throws
                // DoubleInitException.
                Core.Init();
                Proxy proxy = new Proxy();

                int count = proxy.midiOutGetNumDevs();
                Console.WriteLine(count + " MIDI output device(s)");
                for (int i = 0; i < count; i++)
                {
                    Proxy.MidiOutCaps caps = proxy.midiOutGetDevCaps(i);
                    Console.WriteLine(caps.Device_ID + ": " + caps.Name + " (" + caps.TechnologyInEnglish + ")");
                    Console.WriteLine("   voices " + caps.Voices + ", notes " + caps.MaxNotes +
                        ", channels " + caps.ChannelMaskHEX + ", support: " + caps.SupportInEnglish);
                    Console.WriteLine("   manufacturer " + caps.ManufacturerCode + ", product " +
                        caps.ProductCode + ", driver " + caps.DriverVersion);
                }

                int device_id = args.Length > 0 ? int.Parse(args[0]) : 0;
                proxy.midiOutOpen(device_id);
                Console.WriteLine("Playing C, E and G on device " + device_id);
                foreach (uint note in new uint[] { 60, 64, 67 })
                {
                    // The short message packs the status byte low, the note next and the velocity
                    // above it; for note 60 this is 0x90 | 0x3C00 | 0x640000 = 0x643C90.
                    proxy.midiOutShortMsg(0x90 | note << 8 | 100 << 16);//note on, velocity 100
                    Thread.Sleep(300);
                    // With no velocity byte, note 60 gives 0x3C80.
                    proxy.midiOutShortMsg(0x80 | note << 8);//note off
                }
                proxy.midiOutClose();
                // DeRegister frees the proxy's slot, and later device calls on it throw
                // NotRegisteredException.
                proxy.DeRegister();
                return 0;
            }
            catch (SharpMidiException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
