/*
 * Tests that open, query and play devices through the shared "Core" collection fixture, which
 * calls Core.Init once. The tests assume two devices, ids 0 and 1. Each test deregisters every
 * proxy it creates so that no slot or device stays held.
 */
using SharpMidi;
using SharpMidi.Exceptions;
using Xunit;
using static SharpMidi.Proxy.MidiOutCaps;

namespace SharpMidi.Tests
{
    /// <summary>
    /// Through the native helper, on the stand-in devices: 0 a MIDI port, 1 a software synthesizer.
    /// </summary>
    [Collection("Core")]
    public class DeviceTests
    {
        [Fact]
        public void CountsTwoDevices()
        {
            Proxy proxy = new Proxy();
            Assert.Equal(2, proxy.midiOutGetNumDevs());
            proxy.DeRegister();
        }

        [Fact]
        public void ReadsCapabilities()
        {
            Proxy proxy = new Proxy();
            Proxy.MidiOutCaps caps = proxy.midiOutGetDevCaps(1);

            Assert.Equal("Stand-in software synthesizer", caps.Name);
            Assert.Equal(TechnologyEnum.SWSYNTH, caps.Technology);
            Assert.Equal(32, caps.Voices);
            Assert.Equal(0xFFFF, caps.ChannelMask);
            Assert.Equal(SupportEnum.VOLUME | SupportEnum.LRVOLUME, caps.Support);
            // With two devices the valid ids are 0 and 1, so id 2 is rejected with the getcaps
            // form of the bad-id error.
            Assert.Throws<getcapsBADDEVICEIDException>(() => proxy.midiOutGetDevCaps(2));
            proxy.DeRegister();
        }

        [Fact]
        public void OpensPlaysAndCloses()
        {
            Proxy proxy = new Proxy();
            proxy.midiOutOpen(1);
            Assert.Equal(Proxy.StatusEnum.DeviceOpened, proxy.Status);

            // This packs note 0x3C with velocity 0x7F on status 0x90, and the next line is the
            // matching note-off.
            proxy.midiOutShortMsg(0x007F3C90);
            proxy.midiOutShortMsg(0x00003C80);
            proxy.midiOutClose();
            Assert.Equal(Proxy.StatusEnum.Free, proxy.Status);
            // Closing a proxy whose status is already Free does not throw.
            proxy.midiOutClose();
            proxy.DeRegister();
        }

        [Fact]
        public void DeviceHeldByAnotherProxyIsAllocatedUntilDeRegister()
        {
            Proxy first = new Proxy();
            Proxy second = new Proxy();
            first.midiOutOpen(0);

            Assert.Throws<openALLOCATEDException>(() => second.midiOutOpen(0));
            // DeRegister releases the device the proxy had open, so the second proxy's open of
            // device 0 now succeeds.
            first.DeRegister();
            second.midiOutOpen(0);
            second.DeRegister();
        }

        [Fact]
        public void OpenFailureIsCaughtAsOpenException()
        {
            Proxy proxy = new Proxy();
            // ThrowsAny accepts subclasses, so this checks that the bad-id open error can be
            // caught as the base midiOutOpenException.
            midiOutOpenException e = Assert.ThrowsAny<midiOutOpenException>(() => proxy.midiOutOpen(99));
            Assert.IsType<openBADDEVICEIDException>(e);
            proxy.DeRegister();
        }
    }
}
