/*
 * Tests the MidiOutCaps constructor, which parses a reply string and a device id. The tests check
 * the parsed properties, their text forms, fallbacks for unknown values, and the exception each
 * error status maps to. These tests need no Core setup and no device.
 */
using System;
using SharpMidi;
using SharpMidi.Exceptions;
using Xunit;
using static SharpMidi.Proxy.MidiOutCaps;

namespace SharpMidi.Tests
{
    public class MidiOutCapsTests
    {
        /// <summary>
        /// A reply is made of key=:=value pairs joined by |:|. Status comes first, and support
        /// lists its flags separated by commas.
        /// </summary>
        const string Reply = "status=:=MMSYSERR_NOERROR|:|productname=:=Synth A|:|manufacturer_code=:=1|:|" +
            "product_code=:=66|:|driverversion=:=5.10|:|technology=:=SWSYNTH|:|voices=:=32|:|" +
            "maxnotes=:=16|:|channelmask=:=FFFF|:|support=:=VOLUME,CACHE";

        [Fact]
        public void FullReplyGivesEachProperty()
        {
            Proxy.MidiOutCaps caps = new Proxy.MidiOutCaps(Reply, 3);

            Assert.Equal(3, caps.Device_ID);
            Assert.Equal("Synth A", caps.Name);
            Assert.Equal("Synth A", caps.ToString());
            // The code text is given a 0x prefix unchanged, so "66" becomes "0x66" and is not
            // converted from decimal.
            Assert.Equal("0x1", caps.ManufacturerCode);
            Assert.Equal("0x66", caps.ProductCode);
            Assert.Equal("5.10", caps.DriverVersion);
            Assert.Equal(TechnologyEnum.SWSYNTH, caps.Technology);
            Assert.Equal("Software synthesizer", caps.TechnologyInEnglish);
            Assert.Equal(32, caps.Voices);
            Assert.Equal(16, caps.MaxNotes);
            Assert.Equal(0xFFFF, caps.ChannelMask);
            Assert.Equal("0xFFFF", caps.ChannelMaskHEX);
            Assert.Equal(SupportEnum.VOLUME | SupportEnum.CACHE, caps.Support);
            // The English text lists caching before volume even though the reply lists VOLUME
            // first.
            Assert.Equal("Supports patch caching; Supports volume control", caps.SupportInEnglish);
        }

        [Fact]
        public void UnknownNamesFallBack()
        {
            Proxy.MidiOutCaps caps = new Proxy.MidiOutCaps(
                Reply.Replace("SWSYNTH", "HOLOGRAM").Replace("VOLUME,CACHE", "TELEPATHY,STREAM"), 0);

            // An unknown technology name falls back to MIDIPORT, and an unknown support name is
            // dropped while the known STREAM flag is kept.
            Assert.Equal(TechnologyEnum.MIDIPORT, caps.Technology);
            Assert.Equal(SupportEnum.STREAM, caps.Support);
        }

        [Theory]
        [InlineData("MMSYSERR_BADDEVICEID", typeof(getcapsBADDEVICEIDException))]
        [InlineData("MMSYSERR_INVALPARAM", typeof(getcapsINVALPARAMException))]
        [InlineData("MMSYSERR_NODRIVER", typeof(getcapsNODRIVERException))]
        [InlineData("MMSYSERR_NOMEM", typeof(getcapsNOMEMException))]
        [InlineData("ERROR", typeof(midiOutGetDevCapsException))]
        public void ErrorStatusThrows(string status, Type exception)
        {
            // The reply here holds only a status key. A status with no specific mapping, such as
            // "ERROR", gives the base midiOutGetDevCapsException.
            Assert.Throws(exception, () => new Proxy.MidiOutCaps("status=:=" + status, 0));
        }
    }
}
