// Stand-in for the Windows multimedia API's MIDI output and its devices, for building and testing
// the native helper where Windows is not. Two devices: 0 a MIDI port, 1 a software synthesizer.
// Each short message that reaches an open device is written to standard error as one line.
#include <cstdio>
#include <windows.h>
#include <mmsystem.h>

struct HMIDIOUT__
{
    MIDIOUTCAPS caps;
    bool open;
};

static HMIDIOUT__ devices[] =
{
    { { 0xFF, 1, 0x0100, "Stand-in MIDI port", MOD_MIDIPORT, 0, 0, 0xFFFF, 0 }, false },
    { { 0xFF, 2, 0x0100, "Stand-in software synthesizer", MOD_SWSYNTH, 32, 32, 0xFFFF,
        MIDICAPS_VOLUME | MIDICAPS_LRVOLUME }, false }
};
static const UINT deviceCount = sizeof(devices) / sizeof(devices[0]);

static bool IsOpen(HMIDIOUT hmo)
{
    for (HMIDIOUT__& device : devices)
    {
        if (&device == hmo)
            return device.open;
    }
    return false;
}

UINT WINAPI midiOutGetNumDevs()
{
    return deviceCount;
}

MMRESULT WINAPI midiOutGetDevCaps(UINT_PTR uDeviceID, MIDIOUTCAPS* pmoc, UINT cbmoc)
{
    if (uDeviceID >= deviceCount)
        return MMSYSERR_BADDEVICEID;
    if (pmoc == nullptr || cbmoc < sizeof(MIDIOUTCAPS))
        return MMSYSERR_INVALPARAM;
    *pmoc = devices[uDeviceID].caps;
    return MMSYSERR_NOERROR;
}

MMRESULT WINAPI midiOutOpen(HMIDIOUT* phmo, UINT uDeviceID, DWORD_PTR dwCallback,
    DWORD_PTR dwInstance, DWORD fdwOpen)
{
    if (uDeviceID >= deviceCount)
        return MMSYSERR_BADDEVICEID;
    if (devices[uDeviceID].open)
        return MMSYSERR_ALLOCATED;
    devices[uDeviceID].open = true;
    *phmo = &devices[uDeviceID];
    return MMSYSERR_NOERROR;
}

MMRESULT WINAPI midiOutClose(HMIDIOUT hmo)
{
    if (!IsOpen(hmo))
        return MMSYSERR_INVALHANDLE;
    hmo->open = false;
    return MMSYSERR_NOERROR;
}

MMRESULT WINAPI midiOutShortMsg(HMIDIOUT hmo, DWORD dwMsg)
{
    if (!IsOpen(hmo))
        return MMSYSERR_INVALHANDLE;
    fprintf(stderr, "%s: %02X %02X %02X\n", hmo->caps.szPname,
        dwMsg & 0xFF, (dwMsg >> 8) & 0xFF, (dwMsg >> 16) & 0xFF);
    return MMSYSERR_NOERROR;
}
