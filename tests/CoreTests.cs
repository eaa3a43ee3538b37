using System.Collections.Generic;
using SharpMidi;
using SharpMidi.Exceptions;
using Xunit;

namespace SharpMidi.Tests
{
    /// <summary>
    /// Core is process-wide, so every test that needs it shares one Init and runs one at a time.
    /// </summary>
    public class CoreFixture
    {
        public CoreFixture()
        {
            Core.Init();
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }

    [Collection("Core")]
    public class CoreTests
    {
        [Fact]
        public void SecondInitThrows()
        {
            Assert.Throws<DoubleInitException>(() => Core.Init());
        }

        [Fact]
        public void SixtyFourSlotsThenLimit()
        {
            List<Proxy> proxies = new List<Proxy>();
            for (int i = 0; i < 64; i++)
                proxies.Add(new Proxy());

            // All slots are taken, so a second slot for a registered proxy would hit the limit.
            proxies[0].Register();
            Assert.Throws<ProxyLimitException>(() => new Proxy());

            proxies[5].DeRegister();
            proxies.Add(new Proxy());

            foreach (Proxy p in proxies)
                p.DeRegister();
        }

        [Fact]
        public void DeviceCallsCheckedBeforeNativeCall()
        {
            Proxy proxy = new Proxy();
            Assert.Throws<msgNoDeviceOpenException>(() => proxy.midiOutShortMsg(0x90));

            proxy.DeRegister();
            Assert.Throws<NotRegisteredException>(() => proxy.midiOutGetDevCaps(0));
            Assert.Throws<NotRegisteredException>(() => proxy.midiOutOpen(0));
            Assert.Throws<NotRegisteredException>(() => proxy.midiOutClose());
            Assert.Throws<NotRegisteredException>(() => proxy.midiOutShortMsg(0x90));
        }
    }
}
